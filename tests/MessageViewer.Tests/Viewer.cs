/*
 * Builds the viewer's main window for UI tests the way Context does at startup, and exposes the
 * mail view, its WebView2 and every toolbar and menu item. The constructor rewrites Context's
 * static fields through reflection, so each Viewer starts with no opened file and with
 * Context.MainForm set to its own window. Click finds an item by caption, clicks it and pumps
 * messages so its handlers finish before the test asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using MessageViewer;
using MessageViewer.GUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageViewer.Tests
{
    /// <summary>
    /// The viewer set up as Context sets it up, behind the licence check: settings, the main window
    /// shown, and Context.MainForm pointing at it.
    /// </summary>
    public sealed class Viewer : IDisposable
    {
        public readonly MainForm Form;

        public Viewer()
        {
            // As in a new process: no file opened yet.
            typeof(Context).GetField("_lastFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
            Context.InitSettings();
            Form = new MainForm();
            typeof(Context).GetField("_main_form", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Form);
            Form.WindowState = FormWindowState.Normal;
            Form.Show();
            // Without pumping, the messages queued by Show would not be handled before the test
            // goes on.
            Pump();
        }

        public static void Pump()
        {
            for (int i = 0; i < 20; i++)
                Application.DoEvents();
        }

        public ucMailViewer View
        {
            // Single throws if the form holds no ucMailViewer or more than one.
            get { return Form.Controls.OfType<ucMailViewer>().Single(); }
        }

        public Microsoft.Web.WebView2.WinForms.WebView2 Web
        {
            get { return View.WebView2; }
        }

        /// <summary>Every item the bars show, the menus' items included.</summary>
        public IEnumerable<ToolStripItem> Items
        {
            get
            {
                foreach (ToolStrip strip in Form.Controls.OfType<BarDockControl>().SelectMany(d => d.Controls.OfType<ToolStrip>()))
                    foreach (ToolStripItem item in _All(strip.Items))
                        yield return item;
            }
        }

        private static IEnumerable<ToolStripItem> _All(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                // Each item is yielded before its drop-down children, depth first, so a menu comes
                // ahead of its own entries.
                yield return item;
                ToolStripMenuItem menu = item as ToolStripMenuItem;
                if (menu != null)
                    foreach (ToolStripItem child in _All(menu.DropDownItems))
                        yield return child;
            }
        }

        public ToolStripItem Item(string caption)
        {
            // With duplicate captions the first item in that order wins, and a caption that
            // matches nothing throws InvalidOperationException.
            return Items.First(i => i.Text == caption);
        }

        public void Click(string caption)
        {
            Item(caption).PerformClick();
            Pump();
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
                Form.Close();
            Form.Dispose();
            // Pumps so the messages from closing the window are handled before the next test
            // builds a new Viewer.
            Pump();
        }
    }
}
