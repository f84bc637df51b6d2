/*
 * Hosts a browser for a provider login and closes itself with a true dialog result once navigation
 * lands on a page whose address starts with the redirect URL. It saves that address and, when
 * present, the bracketed JSON array from the page.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts
{
    /// <summary>
    /// Interaction logic for ImportContactLoginWindow.xaml
    /// </summary>
    public partial class ImportContactLoginWindow : Window
    {
        public Response ResponseData { get; set; }
        private string _redirectUrl = string.Empty;

        public ImportContactLoginWindow(string url, string redirectUrl)
        {
            InitializeComponent();
            ResponseData = new Response();
            _redirectUrl = redirectUrl;
            if (url!= null)
                LoginWebBrowser.Navigate(url);
        }

        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            // Any error while reading the page is swallowed and the window simply stays open.
            try
            {
                if (LoginWebBrowser.Source.AbsoluteUri.StartsWith(_redirectUrl))
                {
                    ResponseData.VerifiedUrl = LoginWebBrowser.Source.AbsoluteUri;
                    dynamic doc = LoginWebBrowser.Document;
                    string html = doc.documentElement.InnerHtml.ToString();
                    int s = html.IndexOf('[');
                    int l = html.LastIndexOf(']');
                    // Example: for HTML <pre>[{..}]</pre>, '[' is at 5 and the substring runs from
                    // there through the last ']'; a '[' at index 0 is rejected, and Data stays
                    // null when no pair is found.
                    if (s > 0 && l > 0 && l > s)
                    {
                        ResponseData.Data = html.Substring(s, l - s + 1);
                    }
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // true.
                    DialogResult = true;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
