/*
 * Window whose whole content is a web browser that navigates to the given address when created.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zalmeto.Core.Plugins.Wpf.FacebookService
{
    public class FbDialog : Window
    {
        public FbDialog(string url)
        {
            var browser = new WebBrowser();
            Content = browser;
            browser.Navigate(url);
        }
    }
}
