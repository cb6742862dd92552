/*
 * Wraps a WebBrowser in a user control that shows one HTML string at a time and sizes itself to
 * its content. Deploy and Clear replace the document through _ApplyDocument, which resets two
 * flags read by webBrowser_Navigating and webBrowser_DocumentCompleted. The first flag lets only
 * the load of the given HTML through. The second makes the document handlers get hooked up again
 * once per deployed document. Document clicks, context menus and drag starts are forwarded as this
 * control's own events, and DeployCompleted fires after each completed load. PreferSize measures
 * the body and resizes both the browser and this control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using MessageViewer.Helpers;

namespace MessageViewer.GUI
{
    public class HTMLViewer : UserControl
    {
        /// <summary>
        /// The document loaded by the constructor and by Clear.
        /// </summary>
        private const string _blank_html = "";

        private WebBrowser webBrowser;

        public event HTMLViewerNavigatingHandler Navigating;
        public event EventHandler<HtmlElementEventArgs> ContextMenuShowing;
        public event EventHandler<HtmlElementEventArgs> Click;
        public event HTMLViewerDragAndDropHandler DragAndDropBegin;
        public event EventHandler DeployCompleted;

        private bool _allow_navigate = false;
        /// <summary>
        /// True while the next navigation is the one started by setting DocumentText; it starts
        /// true so the constructor's own load is let through.
        /// </summary>
        private bool _allow_cur_nav = true;
        private bool _initialized = false;

        /// <summary>
        /// PreferSize return the DefaultClearSize when WebBrowser was cleared.
        /// You can set this field by your own size.
        /// </summary>
        public Size DefaultClearSize = new Size(0, 0);

        private IContainer components = null;

        public HTMLViewer()
        {
            InitializeComponent();

            webBrowser.WebBrowserShortcutsEnabled = false;
            webBrowser.ScrollBarsEnabled = false;
            webBrowser.AllowWebBrowserDrop = false;
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);

            // Set after the Navigating hook so that this first load passes through
            // webBrowser_Navigating and uses up the initial _allow_cur_nav.
            webBrowser.DocumentText = _blank_html;
        }

        public WebBrowser WebBrowser
        {
            get { return webBrowser; }
        }

        public bool Blanked
        {
            get
            {
                // A body that holds only images is not blank, although its InnerText is empty.
                bool ret = true;
                HtmlDocument doc = webBrowser.Document;
                // A missing document or a missing body counts as blank.
                if (null != doc)
                {
                    HtmlElement body = webBrowser.Document.Body;
                    if (body != null && (!string.IsNullOrEmpty(body.InnerText) || body.GetElementsByTagName("img").Count > 0))
                    {
                        ret = false;
                    }
                }
                return ret;
            }
        }

        public bool AllowNavigate
        {
            get { return _allow_navigate; }
            set { _allow_navigate = value; }
        }

        /// <summary>
        /// Loading is asynchronous; DeployCompleted tells when the new document has finished.
        /// </summary>
        public void Deploy(string html)
        {
            _ApplyDocument(html);
        }

        public void Clear()
        {
            Deploy(_blank_html);
        }

        public Size PreferSize
        {
            get
            {
                if(webBrowser == null)
                    return DefaultClearSize;
                if (null == webBrowser.Document)
                    return DefaultClearSize;

                // Shrinks the browser before measuring so the body's scroll rectangle is not
                // stretched to the old height; if one of the early returns below follows, the
                // browser stays 30 pixels high.
                webBrowser.Height = 30;

                HtmlElement body = webBrowser.Document.Body;
                if (null == body)
                    return DefaultClearSize;

                if (Blanked)
                    return DefaultClearSize;

                Rectangle sr;
                Padding margin;

                try
                {
                    sr = body.ScrollRectangle;
                    margin = webBrowser.Margin;
                }
                catch
                {
                    return DefaultClearSize;
                }

                // Example: a 200 by 120 scroll rectangle with a margin of 3 on every side gives a
                // height of 126 and a size of 206 by 126, and both the browser and this control
                // take that height.
                int height = sr.Height + margin.Top + margin.Bottom;
                webBrowser.Height = height;
                this.Height = height;

                return new Size(sr.Width + margin.Left + margin.Right, height);
            }
        }

        public HtmlElement GetHtmlElementByPoint(Point point)
        {
            HtmlElement element = null;

            if (null != webBrowser.Document)
                element = webBrowser.Document.GetElementFromPoint(point);

            return element;
        }

        private void _ApplyDocument(string html)
        {
            // Halts any load still running before the flags are reset, so the flags apply to the
            // load of html alone.
            webBrowser.Stop();

            _allow_cur_nav = true;
            // The new document needs the handlers again.
            _initialized = false;
            // Must come after the flags, since setting it raises Navigating.
            webBrowser.DocumentText = html;
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The handlers and UI handler are hooked up on the first completed load of each
            // deployed document.
            if (!_initialized)
            {
                webBrowser.Document.ContextMenuShowing += new HtmlElementEventHandler(Document_ContextMenuShowing);
                webBrowser.Document.Click += new HtmlElementEventHandler(Document_Click);

                InterfacesCustomHTML.ICustomDoc doc =
                    webBrowser.Document.DomDocument as InterfacesCustomHTML.ICustomDoc;

                // Skipped when the DOM document does not implement ICustomDoc.
                if (doc != null)
                    doc.SetUIHandler(new ImplCustomDoc());

                _initialized = true;
            }

            if (DeployCompleted != null)
                DeployCompleted(this, new EventArgs());

            // Sends the document's drag starts to Document_DoDragAndDrop, which raises
            // DragAndDropBegin.
            webBrowser.Document.AttachEventHandler("ondragstart", Document_DoDragAndDrop);
        }

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Setting DocumentText starts one navigation, which this lets through. Unless
            // AllowNavigate is set, every navigation after it, such as a clicked link, is
            // cancelled until the next _ApplyDocument.
            if (_allow_cur_nav)
                _allow_cur_nav = false;
            else if (!_allow_navigate)
                e.Cancel = true;

            // Subscribers get only the URL, so they hear of cancelled navigations too and cannot
            // change the outcome.
            if (Navigating != null)
                Navigating(this, e.Url);
        }

        private void Document_Click(object sender, HtmlElementEventArgs e)
        {
            if(Click != null)
                Click(this, e);
        }

        private void Document_ContextMenuShowing(object sender, HtmlElementEventArgs e)
        {
            if(ContextMenuShowing != null)
                ContextMenuShowing(this, e);
        }

        private void Document_DoDragAndDrop(object sender, EventArgs e)
        {
            if (DragAndDropBegin != null)
                DragAndDropBegin(e, webBrowser.Document.ActiveElement);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docks the browser to the top so the height set by PreferSize decides how much of it
        /// shows. The browser's own context menu is off, which leaves the document's context menus
        /// to the ContextMenuShowing event.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowWebBrowserDrop = false;
            this.webBrowser.Dock = DockStyle.Top;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new Point(0, 0);
            this.webBrowser.MinimumSize = new Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new Size(454, 386);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // HTMLViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Name = "HTMLViewer";
            this.Size = new Size(454, 386);
            this.ResumeLayout(false);
        }
    }
}
