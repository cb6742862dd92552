/*
 * Hosts a WebView2 browser, docked inside a panel, that shows one mail item at a time. ShowMessage
 * stores the item and turns it into a URL. Null gives a blank page; otherwise the formatter
 * renders either the transport header or the message body, depending on a global setting. Messages
 * posted from the page go to a WebViewActionsHandler built with this control. After each completed
 * navigation, any temporary folder path recorded in _tmpPath is deleted. InitWebView hands the
 * control to WebViewSettingsProvider for setup.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Zaltenor.Toys;
using Zaltenor.Mail;
using DevExpress.XtraEditors;
using MessageViewer.GUI;
using Zaltenor.MV.Ribbon;
using Zaltenor.MV.Mail;
using Zaltenor.MV.Detail;

namespace MessageViewer.GUI
{
    public partial class ucMailViewer : UserControl, Zaltenor.MV.Ribbon.IMailDisplayForm
    {
        #region Variables

        /// <summary>
        /// Month-first date with a 12-hour clock and AM/PM marker, shared by the message formatter
        /// and the printing manager.
        /// </summary>
        private const string dateFormat = "MM/dd/yyyy hh:mm:ss tt";
        private readonly MailHTMLFormatter _mailHTMLFormatter;
        private IMailItem _mailItem;
        private readonly WebViewActionsHandler _webViewActionsHandler;
        /// <summary>
        /// Temporary folder that is deleted, and reset to null, when the next navigation completes.
        /// </summary>
        private string _tmpPath = null;


        #endregion

        #region Properties
        public bool PlainTextBody { get; internal set; }

        public IMailItem MailItem
        {
            get { return _mailItem; }
        }

        public IContainer Components
        {
            get { return components; }
        }

        public bool TransportHeader { get; internal set; }

        public WebView2 WebView2
        {
            get { return webViewDisplayMessage; }
        }
        public bool ShowLocalTime { get; internal set; }


        #endregion

        #region Constructors
        public ucMailViewer()
        {
            InitializeComponent();
            _mailHTMLFormatter = new MailHTMLFormatter();
            // Subscribed right after InitializeComponent, so page messages and navigation
            // completions are handled from the first navigation onward.
            webViewDisplayMessage.WebMessageReceived += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(WebViewDisplayMessage_WebMessageReceived);
            webViewDisplayMessage.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(WebViewDisplayMessage_NavigationCompleted);
            // Built last, after webViewDisplayMessage exists, because the handler receives this
            // control.
            _webViewActionsHandler = new WebViewActionsHandler(this);
        }

        /// <summary>
        /// Returns as soon as the await starts, so callers cannot wait for settings initialization
        /// to finish.
        /// </summary>
        public async void InitWebView()
        {
            await WebViewSettingsProvider.Initialize(this.webViewDisplayMessage);
        }

        private void WebViewDisplayMessage_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                _webViewActionsHandler.HandleMessage(sender, e);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private void WebViewDisplayMessage_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // Cleanup runs only when a path is recorded. Clearing it afterwards keeps later
            // navigations from deleting the same folder again.
            if (!String.IsNullOrEmpty(_tmpPath))
            {
                TempFolder.CleanUp(_tmpPath);
                _tmpPath = null;
            }
        }

#endregion

    #region Methods

    /// <summary>
    /// ShowMessage(null) both forgets the stored mail item and navigates to about:blank.
    /// </summary>
    internal void Clear()
        {
            ShowMessage(null);
        }

        /// <summary>
        /// Prints the stored mail through a PrintingManager, running Begin, AddMail, PrintPreview
        /// and End in that order.
        /// </summary>
        internal void Print(bool dialog)
        {
            PrintingManager pm = new PrintingManager(dateFormat, this.ShowLocalTime);
            pm.Begin();
            pm.AddMail(this._mailItem);
            pm.PrintPreview();
            pm.End();
        }

        public double ZoomFactor
        {
            get { return webViewDisplayMessage.ZoomFactor; }
            set { 
                webViewDisplayMessage.ZoomFactor = value;
            }
        }

        /// <summary>
        /// The item is stored before navigation, so MailItem and Print refer to it even while the
        /// page is still loading.
        /// </summary>
        internal void ShowMessage(IMailItem mail)
        {
            this._mailItem = mail;
            string strLog = "";
            string url = "";

            if (mail == null)
            {
                url = "about:blank";
            }
            else
            {
                // The choice follows the global Context.Settings.TransportHeader value, not this
                // control's TransportHeader property.
                if (Context.Settings.TransportHeader)
                {
                    url = Zaltenor.MV.Mail.MailHTMLFormatter.FormatTransportHeader(mail);
                }
                else
                {
                    url = Zaltenor.MV.Mail.MailHTMLFormatter.FormatMessage(mail, this.PlainTextBody, dateFormat, strLog, this.ShowLocalTime);
                }
            }

            // CoreWebView2 stays null until the control's core is created. Until then, setting
            // Source is the way to navigate; afterwards Navigate is called on the core directly.
            if (webViewDisplayMessage.CoreWebView2 == null)
            {
                webViewDisplayMessage.Source= new Uri(url);
            }
            else
            {
                webViewDisplayMessage.CoreWebView2.Navigate(url);
            }

    }

        protected override void Dispose(bool disposing)
        {
            // Hides the browser before the component container and the base control are disposed.
            this.webViewDisplayMessage.Visible = false;
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            panelControl1 = new PanelControl();
            webViewDisplayMessage = new WebView2();
            ((ISupportInitialize)(panelControl1)).BeginInit();
            panelControl1.SuspendLayout();
            ((ISupportInitialize)(webViewDisplayMessage)).BeginInit();
            SuspendLayout();
            // 
            // panelControl1
            // 
            panelControl1.Controls.Add(webViewDisplayMessage);
            panelControl1.Location = new System.Drawing.Point(0, 0);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(200, 100);
            panelControl1.TabIndex = 1;
            panelControl1.Dock = DockStyle.Fill;
            // 
            // webViewDisplayMessage
            // 
            webViewDisplayMessage.CreationProperties = null;
            webViewDisplayMessage.Dock = DockStyle.Fill;
            webViewDisplayMessage.Location = new System.Drawing.Point(2, 2);
            webViewDisplayMessage.Name = "webViewDisplayMessage";
            webViewDisplayMessage.TabIndex = 0;
            webViewDisplayMessage.ZoomFactor = 1D;
            // 
            // ucMailViewer
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(this.panelControl1);
            Name = "ucMailViewer";
            Size = new System.Drawing.Size(373, 187);
            ((ISupportInitialize)(panelControl1)).EndInit();
            panelControl1.ResumeLayout(false);
            ((ISupportInitialize)(webViewDisplayMessage)).EndInit();
            ResumeLayout(false);

        }

        #endregion

        #region Attributes
        /// <summary>
        /// Designer container, disposed in Dispose only when it was created.
        /// </summary>
        private IContainer components = null;
        private PanelControl panelControl1;
        private WebView2 webViewDisplayMessage;

        #endregion
    }
}
