// Stand-in for Microsoft.Web.WebView2 (WinForms control and Core types). The Edge WebView2 runtime is a Windows-only
// renderer, so this control shows a page's text (markup removed, line breaks kept) with its links, raises the
// navigation and resource-request events as a browser does, and lets a test or a try deliver the page's web messages
// (the page's script cannot run here) through WebView2.ReceiveWebMessage.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All, Document, Image }

    /// <summary>
    /// Both flags start false in this stub and nothing reads them; in WebView2 both default to true
    /// and govern the page's context menu and developer tools.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; }
        public bool AreDevToolsEnabled { get; set; }
    }

    public class CoreWebView2EnvironmentOptions { }

    public class CoreWebView2WebResourceResponse
    {
        internal CoreWebView2WebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
        {
            Content = content;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            Headers = headers;
        }

        public Stream Content { get; private set; }
        public int StatusCode { get; private set; }
        public string ReasonPhrase { get; private set; }
        public string Headers { get; private set; }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment(string userDataFolder) { UserDataFolder = userDataFolder; }

        public string UserDataFolder { get; private set; }

        /// <summary>
        /// The folders and options are ignored and no browser process starts, so this never fails
        /// here; the real CreateAsync needs the installed WebView2 runtime and throws without it.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromResult(new CoreWebView2Environment(userDataFolder));
        }

        public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers)
        {
            return new CoreWebView2WebResourceResponse(content, statusCode, reasonPhrase, headers);
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(bool isSuccess) { IsSuccess = isSuccess; }
        public bool IsSuccess { get; private set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) { IsSuccess = isSuccess; }
        public bool IsSuccess { get; private set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; private set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2ProcessFailedEventArgs : EventArgs { }

    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri) { Uri = uri; }
        public string Uri { get; private set; }
    }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(string uri, CoreWebView2WebResourceContext context)
        {
            Request = new CoreWebView2WebResourceRequest(uri);
            ResourceContext = context;
        }

        public CoreWebView2WebResourceRequest Request { get; private set; }
        public CoreWebView2WebResourceContext ResourceContext { get; private set; }
        public CoreWebView2WebResourceResponse Response { get; set; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) { WebMessageAsJson = json; }
        public string WebMessageAsJson { get; private set; }
    }

    /// <summary>The browser core of one control: navigation, resource filters and document scripts.</summary>
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 _owner;
        private readonly CoreWebView2Settings _settings = new CoreWebView2Settings();
        private readonly List<KeyValuePair<Regex, CoreWebView2WebResourceContext>> _filters = new List<KeyValuePair<Regex, CoreWebView2WebResourceContext>>();
        private readonly List<string> _scripts = new List<string>();

        internal CoreWebView2(WinForms.WebView2 owner) { _owner = owner; }

        public CoreWebView2Settings Settings { get { return _settings; } }
        public string Source { get; private set; }
        public IList<string> DocumentScripts { get { return _scripts; } }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;
        /// <summary>
        /// Handlers are dropped, so ProcessFailed is never raised in this stub; WebView2 raises it
        /// when one of its browser processes fails.
        /// </summary>
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed
        {
            add { }
            remove { }
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context)
        {
            Regex pattern = new Regex("^" + Regex.Escape(uri).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            _filters.Add(new KeyValuePair<Regex, CoreWebView2WebResourceContext>(pattern, context));
        }

        /// <summary>
        /// The script is only stored and its count returned as the id; WebView2 runs it in every
        /// new document before the page's own scripts.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            _scripts.Add(javaScript);
            return Task.FromResult(_scripts.Count.ToString());
        }

        /// <summary>
        /// Asks the handlers first, with the address as a browser writes it (a file path becomes a file: URI); a
        /// cancelled navigation leaves the page as it is.
        /// </summary>
        public void Navigate(string uri)
        {
            Uri canonical;
            if (Uri.TryCreate(uri, UriKind.Absolute, out canonical))
                uri = canonical.AbsoluteUri;
            // NavigationStarting and NavigationCompleted are both raised before Navigate returns
            // here, whereas WebView2 raises them later, asynchronously.
            CoreWebView2NavigationStartingEventArgs starting = new CoreWebView2NavigationStartingEventArgs(uri);
            if (NavigationStarting != null)
                NavigationStarting(_owner, starting);
            if (starting.Cancel)
                return;

            // Only file: addresses are read; any other scheme shows an empty page that still
            // reports success, unlike WebView2, which loads it from the network.
            Source = uri;
            bool success = true;
            string html = string.Empty;
            try
            {
                Uri parsed = new Uri(uri);
                if (parsed.IsFile)
                    html = File.ReadAllText(parsed.LocalPath);
            }
            catch (Exception)
            {
                success = false;
            }
            _owner.ShowPage(html);
            // Only img sources with http or https addresses reach WebResourceRequested here;
            // WebView2 raises it for every matching request the page makes, the document included.
            foreach (Match image in Regex.Matches(html, "<img\\b[^>]*?\\bsrc\\s*=\\s*[\"']?(?<src>[^\"' >]+)", RegexOptions.IgnoreCase))
                _RequestResource(WebUtility.HtmlDecode(image.Groups["src"].Value), CoreWebView2WebResourceContext.Image);
            _owner.RaiseNavigationCompleted(success);
        }

        private void _RequestResource(string uri, CoreWebView2WebResourceContext context)
        {
            if (!uri.StartsWith("http:", StringComparison.OrdinalIgnoreCase) && !uri.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                return;
            foreach (KeyValuePair<Regex, CoreWebView2WebResourceContext> filter in _filters)
            {
                if (filter.Key.IsMatch(uri) && (filter.Value == context || filter.Value == CoreWebView2WebResourceContext.All))
                {
                    CoreWebView2WebResourceRequestedEventArgs e = new CoreWebView2WebResourceRequestedEventArgs(uri, context);
                    if (WebResourceRequested != null)
                        WebResourceRequested(_owner, e);
                    _owner.ResourceResponses[uri] = e.Response;
                    return;
                }
            }
        }

        /// <summary>A click on a link: a link for a new window asks NewWindowRequested first, then it is navigated to.</summary>
        internal void FollowLink(string href, bool newWindow)
        {
            // A new-window link that no handler marks Handled is navigated in this same control;
            // WebView2 opens it in a new window instead.
            if (newWindow)
            {
                CoreWebView2NewWindowRequestedEventArgs e = new CoreWebView2NewWindowRequestedEventArgs(href);
                if (NewWindowRequested != null)
                    NewWindowRequested(_owner, e);
                if (e.Handled)
                    return;
            }
            Navigate(href);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties { }

    /// <summary>The web view control: shows the navigated page's text and links.</summary>
    public class WebView2 : Control, ISupportInitialize
    {
        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
        private readonly LinkLabel _page = new LinkLabel { AutoSize = true, Location = new Point(4, 4), LinkBehavior = LinkBehavior.HoverUnderline };
        private readonly Dictionary<string, CoreWebView2WebResourceResponse> _responses = new Dictionary<string, CoreWebView2WebResourceResponse>();
        private CoreWebView2 _core;
        private Uri _source;
        private double _zoomFactor = 1.0;
        private readonly float _baseFontSize;

        public WebView2()
        {
            _baseFontSize = _page.Font.Size;
            _page.MaximumSize = new Size(2000, 0);
            _page.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
            {
                string[] link = (string[])e.Link.LinkData;
                if (_core != null)
                    _core.FollowLink(link[0], link[1] == "_blank");
            };
            _panel.Controls.Add(_page);
            Controls.Add(_panel);
        }

        public CoreWebView2 CoreWebView2 { get { return _core; } }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get { return _panel.BackColor; } set { _panel.BackColor = value; } }

        /// <summary>The text the page shows now.</summary>
        public string PageText { get { return _page.Text; } }

        /// <summary>The response each remote resource of the page got from WebResourceRequested (null: left to load).</summary>
        public IDictionary<string, CoreWebView2WebResourceResponse> ResourceResponses { get { return _responses; } }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>Before the core exists, the page is navigated to once it is created.</summary>
        public Uri Source
        {
            get { return _core != null && _core.Source != null ? new Uri(_core.Source) : _source; }
            set
            {
                _source = value;
                if (_core != null && value != null)
                    _core.Navigate(value.AbsoluteUri);
            }
        }

        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                _zoomFactor = value;
                _page.Font = new Font(_page.Font.FontFamily, (float)Math.Max(1.0, _baseFontSize * value));
            }
        }

        /// <summary>
        /// The environment is ignored and the core is created, InitializationCompleted raised and a
        /// pending Source navigated before the already completed task returns; WebView2 uses the
        /// environment and finishes asynchronously.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (_core == null)
            {
                _core = new CoreWebView2(this);
                if (CoreWebView2InitializationCompleted != null)
                    CoreWebView2InitializationCompleted(this, new CoreWebView2InitializationCompletedEventArgs(true));
                if (_source != null)
                    _core.Navigate(_source.AbsoluteUri);
            }
            return Task.FromResult(0);
        }

        /// <summary>Delivers a message as the page's window.chrome.webview.postMessage would.</summary>
        public void ReceiveWebMessage(string json)
        {
            if (WebMessageReceived != null)
                WebMessageReceived(this, new CoreWebView2WebMessageReceivedEventArgs(json));
        }

        internal void RaiseNavigationCompleted(bool success)
        {
            if (NavigationCompleted != null)
                NavigationCompleted(this, new CoreWebView2NavigationCompletedEventArgs(success));
        }

        /// <summary>Shows the page's text: markup removed, line breaks kept, links clickable.</summary>
        internal void ShowPage(string html)
        {
            _responses.Clear();
            string body = Regex.Replace(html, @"<(script|style|head|title)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            body = Regex.Replace(body, @"<![^>]*>", "");
            body = Regex.Replace(body, @"\s*[\r\n]\s*", " ");
            StringBuilder text = new StringBuilder();
            List<LinkLabel.Link> links = new List<LinkLabel.Link>();
            string[] openLink = null;
            int linkStart = 0;
            foreach (Match token in Regex.Matches(body, @"<(?<close>/)?(?<tag>[a-zA-Z0-9]+)(?<attrs>[^>]*)>|(?<text>[^<]+)"))
            {
                if (token.Groups["text"].Success)
                {
                    string part = WebUtility.HtmlDecode(token.Groups["text"].Value);
                    text.Append(text.Length == 0 || text[text.Length - 1] == '\n' ? part.TrimStart() : part);
                    continue;
                }
                string tag = token.Groups["tag"].Value.ToLowerInvariant();
                bool close = token.Groups["close"].Success;
                if (tag == "a" && !close)
                {
                    Match href = Regex.Match(token.Groups["attrs"].Value, "href\\s*=\\s*[\"'](?<v>[^\"']*)[\"']", RegexOptions.IgnoreCase);
                    Match target = Regex.Match(token.Groups["attrs"].Value, "target\\s*=\\s*[\"']?(?<v>[^\"' ]*)", RegexOptions.IgnoreCase);
                    openLink = href.Success ? new string[] { WebUtility.HtmlDecode(href.Groups["v"].Value), target.Groups["v"].Value } : null;
                    linkStart = text.Length;
                }
                else if (tag == "a" && openLink != null)
                {
                    if (text.Length > linkStart)
                        links.Add(new LinkLabel.Link(linkStart, text.Length - linkStart, openLink));
                    openLink = null;
                }
                else if (tag == "br" || (close && (tag == "p" || tag == "div" || tag == "tr" || tag == "table" || tag == "li" || tag.StartsWith("h"))))
                {
                    while (text.Length > 0 && text[text.Length - 1] == ' ')
                        text.Length--;
                    if (text.Length > 0)
                        text.Append("\r\n");
                }
                else if (close && (tag == "td" || tag == "th"))
                    text.Append("  ");
            }
            _page.Links.Clear();
            _page.Text = text.ToString();
            foreach (LinkLabel.Link link in links)
                _page.Links.Add(link);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
