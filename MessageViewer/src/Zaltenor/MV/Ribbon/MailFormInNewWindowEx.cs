/*
 * Shows one mail item per window in a WebView2 control, and keeps a static map so the same item is
 * not opened twice. DisplayEmail looks up the item by its ToString text, then either brings the
 * existing window forward or creates a form and shows it through DisplayMailItem. On load the
 * browser settings are initialized. When the form is shown, the message is rendered to an HTML
 * file and the browser navigates to it. Closing the form removes its map entry, and messages from
 * the page go to WebViewActionsHandler.
 */
using Zaltenor.Forms;
using Zaltenor.MV.Mail;
using Zaltenor.Toys;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zaltenor.MV.Ribbon
{
    public class MailFormInNewWindowEx : BaseForm, IMailDisplayForm
    {


        /// <summary>
        /// Open windows keyed by the mail item's ToString text. DisplayEmail creates the map on
        /// first use.
        /// </summary>
        public static Dictionary<string, MailFormInNewWindowEx> _forms;

        private Zaltenor.Mail.IMailItem _mailItem;

        /// <summary>
        /// Folder of the rendered page. It is set in OnShown and set back to null after cleanup, so
        /// the folder is cleaned up only once.
        /// </summary>
        private string _tmpPath;

        private readonly WebViewActionsHandler _webViewActionsHandler;
        private WebView2 webViewMsg;

        /// <summary>
        /// get the IMailItem
        /// </summary>
        public Zaltenor.Mail.IMailItem MailItem
        {
            get => _mailItem;
            set => _mailItem = value;
        }

        public WebView2 WebView2 => webViewMsg;

        public IContainer Components { get => components; set => components = value; }

        public void DisplayMailItem(Zaltenor.Mail.IMailItem mail, Form owner)
        {
            _mailItem = mail;
            Text = mail.Header.Subject;
            Show(owner);

        }

        private IContainer components = null;

        public MailFormInNewWindowEx()
        {
            InitializeComponent();
            components = new System.ComponentModel.Container();
            _webViewActionsHandler = new WebViewActionsHandler(this);
        }

        /// <summary>
        /// Because the method awaits first, base.OnLoad and so the Load event run only after the
        /// WebView2 settings have been applied.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            await WebViewSettingsProvider.Initialize(webViewMsg);
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            //basically we need to send the viewer the appropriate parameters.
            bool showLocal = false;
            bool showPlainText = false;
            string timeFmt = "MM/dd/yyyy hh:mm:ss tt";
            string css = "";
            showPlainText = MessageViewer.Context.Settings.UsePlainTextBody;
            showLocal = MessageViewer.Context.Settings.ShowLocalTime;

            // Returns the path of the rendered HTML file. The time format and empty CSS are fixed
            // here, while plain-text and local-time choices come from the settings.
            string filename = MailHTMLFormatter.FormatMessage(_mailItem,
                showPlainText, timeFmt, css, showLocal);
            // The page's folder is removed once the page has loaded.
            _tmpPath = System.IO.Path.GetDirectoryName(filename);

            // Display the rendered HTML page on the underlying web browser

            if (webViewMsg.CoreWebView2 == null)
            {
                webViewMsg.Source = new Uri(filename);
            }
            else
            {
                webViewMsg.CoreWebView2.Navigate(filename);
            }
        }

        public static void DisplayEmail(Zaltenor.Mail.IMailItem item, Form owner)
        {
            if (_forms == null) _forms = new Dictionary<string, MailFormInNewWindowEx>();
            // For an item that is already open, the window is brought forward and the new owner is
            // ignored.
            if (_forms.ContainsKey(item.ToString()))
            {
                _forms[item.ToString()].BringToFront();
                return;
            }
            MailFormInNewWindowEx form = new MailFormInNewWindowEx();
            form.DisplayMailItem(item, owner);
            _forms.Add(item.ToString(), form);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The key must match the one DisplayEmail used, so it depends on the same ToString
            // text of _mailItem.
            if (_forms.ContainsKey(_mailItem.ToString()))
            {
                _forms.Remove(_mailItem.ToString());
            }
            base.OnClosed(e);
        }


        private void WebViewMsg_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            _webViewActionsHandler.HandleMessage(sender, e);
        }



        private void WebViewMsg_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // NavigationCompleted can fire more than once, and the null check limits cleanup to
            // the first time.
            if (!string.IsNullOrEmpty(_tmpPath))
            {
                TempFolder.CleanUp(_tmpPath);
                _tmpPath = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            webViewMsg = new WebView2();
            ((System.ComponentModel.ISupportInitialize)webViewMsg).BeginInit();
            SuspendLayout();
            // 
            // webViewMsg
            // 
            webViewMsg.CreationProperties = null;
            webViewMsg.DefaultBackgroundColor = Color.White;
            webViewMsg.Dock = DockStyle.Fill;
            webViewMsg.Location = new Point(0, 0);
            webViewMsg.Name = "webViewMsg";
            webViewMsg.Size = new Size(800, 450);
            webViewMsg.TabIndex = 0;
            webViewMsg.ZoomFactor = 1D;
            webViewMsg.NavigationCompleted += WebViewMsg_NavigationCompleted;
            webViewMsg.WebMessageReceived += WebViewMsg_WebMessageReceived;
            // 
            // MailFormInNewWindowEx
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 450);
            Controls.Add(webViewMsg);
            Name = "MailFormInNewWindowEx";
            Text = "MailFormInNewWindowEx";
            ((System.ComponentModel.ISupportInitialize)webViewMsg).EndInit();
            ResumeLayout(false);

        }

        #endregion
    }
}
