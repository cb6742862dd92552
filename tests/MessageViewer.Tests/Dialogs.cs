using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MessageViewer.Tests
{
    /// <summary>Answers the modal windows that a step opens, as a user would, and records what they said.</summary>
    public static class Dialogs
    {
        public static List<string> Answer(Action step, DialogResult answer = DialogResult.OK)
        {
            return Answer(step, form => form.DialogResult = answer);
        }

        public static List<string> Answer(Action step, Action<Form> answer)
        {
            List<string> shown = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !form.Visible || answered.Contains(form))
                        continue;
                    answered.Add(form);
                    shown.Add(Text(form));
                    // Answered after this tick, so that the timer goes on answering the windows the answer opens.
                    form.BeginInvoke(new Action(() => answer(form)));
                }
            };
            timer.Start();
            try
            {
                step();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
            return shown;
        }

        /// <summary>Answers a file dialog: types the path as the file name and presses Open or Save.</summary>
        public static void ChooseFile(Form form, string path)
        {
            List<Control> controls = form.Controls.Cast<Control>().ToList();
            controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            controls.OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        public static bool IsMessageBox(Form form)
        {
            return form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance) != null;
        }

        /// <summary>A message box's message (Mono keeps it in the box's own field), else the window's title.</summary>
        public static string Text(Form form)
        {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return message != null ? (string)message.GetValue(form) : form.Text;
        }
    }
}
