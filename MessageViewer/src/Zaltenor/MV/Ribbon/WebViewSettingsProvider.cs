/*
 * Sets up WebView2 controls for displaying mail. Initialize creates a browser environment whose
 * user data lives under the roaming application data folder; when the control finishes
 * initializing, Set turns off the default context menus and dev tools, hooks request and
 * navigation events, and injects a script that posts the pressed mouse button. Navigation is
 * limited to file, attachment and about:blank addresses, with http, https and mailto links handed
 * to the shell. When remote images are turned off in settings, remote image requests get an
 * embedded placeholder image instead.
 */
using static MessageViewer.Context;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.IO;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Environment;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Zaltenor.Toys;

namespace Zaltenor.MV.Ribbon
{
    public static class WebViewSettingsProvider
    {
        /// <summary>
        /// Set by Initialize and used by the request handler to build responses; each Initialize
        /// call replaces it.
        /// </summary>
        private static CoreWebView2Environment _coreWebView2Environment;

        public static string GetProjectsDirectoryPath()
        {
            string appDataDirPath = GetFolderPath(SpecialFolder.ApplicationData);

            return Path.Combine(appDataDirPath, "Zaltenor, LLC", "PSTViewer Pro");
        }
        public static string EdgeDataDir { get { return Path.Combine(GetProjectsDirectoryPath(), "EdgeData"); } }

        /// <summary>
        /// Declared async void, so callers cannot await it and do not see its exceptions.
        /// </summary>
        private static async void Set(WebView2 webView2)
        {
            webView2.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView2.CoreWebView2.Settings.AreDevToolsEnabled = false;

            //Set the filter for remote images, then add the event handlers.
            webView2.CoreWebView2.AddWebResourceRequestedFilter("http*", CoreWebView2WebResourceContext.Image);
            webView2.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            webView2.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            webView2.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
            webView2.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

            // Runs on every document created afterwards and posts { Key: 'mouseclick', Value: {
            // Button } }, the shape MouseClickInfo in WebViewActionsHandler reads.
            await webView2.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"document.addEventListener('mousedown', function(event) {
                    let jsonObject = {
                        Key: 'mouseclick',
                        Value: { Button: event.which } };
                window.chrome.webview.postMessage(jsonObject); });");
        }

        private static void CoreWebView2_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (!e.Uri.StartsWith("file:///") && !e.Uri.StartsWith("attachment://") && !e.Uri.StartsWith("about:blank"))
            {
                e.Cancel = true;
                if (HasScheme(e.Uri, Uri.UriSchemeHttp, Uri.UriSchemeHttps, Uri.UriSchemeMailto))
                {
                    ShellExecute.Open(e.Uri);
                }
                return;
            }
        }

        private static bool HasScheme(string uri, params string[] schemes)
        {
            Uri parsed;
            if (uri == null || !Uri.TryCreate(uri, UriKind.Absolute, out parsed))
                return false;
            return Array.IndexOf(schemes, parsed.Scheme) >= 0;
        }
        private static void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
        }

        /// <summary>
        /// The filter added in Set sends only http* image requests here. With remote images turned
        /// off, each request gets a 200 response carrying the embedded PNG; otherwise it proceeds
        /// unchanged.
        /// </summary>
        private static void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            string resourceName = "MessageViewer.Resources.dialog-disable.png";

            if (!Settings.DisplayRemoteImages &&
                (e.Request.Uri.StartsWith("http") || e.Request.Uri.StartsWith("https")))
            {
                MemoryStream responseStream = new MemoryStream();
                using (Stream resourceStream = typeof(WebViewSettingsProvider).Assembly.GetManifestResourceStream(resourceName))
                {
                    resourceStream.CopyTo(responseStream);
                    resourceStream.Flush();
                    resourceStream.Close();
                }
                e.Response = _coreWebView2Environment.CreateWebResourceResponse(responseStream, 200, "OK", "Content-Type: image/png");
            }
        }

        /// <summary>
        /// The completion handler is subscribed before the core is created, so Set runs when
        /// EnsureCoreWebView2Async finishes; failures are written to the console instead of being
        /// thrown.
        /// </summary>
        public static async Task Initialize(WebView2 webView2)
        {
            webView2.CoreWebView2InitializationCompleted += WebViewDisplayMessage_CoreWebView2InitializationCompleted;
            try
            {
                // A null browser folder and null options select the installed runtime and default
                // options; only the user data folder is set.
                _coreWebView2Environment = await CoreWebView2Environment.CreateAsync(null, EdgeDataDir, null);
                await webView2.EnsureCoreWebView2Async(_coreWebView2Environment);
                if (webView2.CoreWebView2 == null)
                {
                    Console.WriteLine("CoreWebView2 is still null");
                }
            }
            catch
            {
                Console.WriteLine("Here!");
            }
        }

        /// <summary>
        /// On success configures the control that raised the event; on failure it only writes to
        /// the console.
        /// </summary>
        private static void WebViewDisplayMessage_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                Set(sender as WebView2);
            }
            else
            {
                Console.WriteLine("Here!");
            }
        }

        /// <summary>
        /// A mailto request is marked handled and opened by the shell; any other new-window request
        /// is left to WebView2's default handling.
        /// </summary>
        private static void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            Regex mailtoLink = new Regex("mailto:(?<address>.*)");
            System.Text.RegularExpressions.Match mailtoMatch = mailtoLink.Match(e.Uri);

            if (mailtoMatch.Success && HasScheme(e.Uri, Uri.UriSchemeMailto))
            {
                e.Handled = true;
                ShellExecute.Open(e.Uri);
            }
        }
    }
}
