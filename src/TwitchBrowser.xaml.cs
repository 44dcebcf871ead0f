/*
 * Hosts a browser window that follows a sign-in page and, once a navigated address carries a code
 * query parameter, keeps that value and closes as accepted; callers read it through result.
 */
using System;
using System.Linq;
using System.Windows;

namespace Scoreboard_Assistant
{
    public partial class TwitchBrowser : Window
    {
        private string code = "";

        public TwitchBrowser(Uri url)
        {
            this.InitializeComponent();
            webBrowser.Navigate(url);
        }

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (webBrowser.Url.ToString().Contains("?code="))
            {
                // For an address ending ?code=abc&state=x, the text after the first '?' is cut at
                // the first '&' and 'code=' removed, leaving abc.
                code = webBrowser.Url.ToString().Split('?')[1].Split('&')[0].Replace("code=", "");
                // Setting DialogResult closes a window opened with ShowDialog.
                this.DialogResult = true;
            }
        }

        public string result
        {
            get { return code; }
        }
    }
}
