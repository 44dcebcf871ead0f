/*
 * Shows a browser window whose loaded pages are scanned for a <code> element; its inner text is
 * kept, the dialog closes as accepted, and callers read the text through result.
 */
using System;
using System.Linq;
using System.Windows;

namespace Scoreboard_Assistant
{
    public partial class TwitterBrowser : Window
    {
        private string code = "";

        public TwitterBrowser(Uri url)
        {
            this.InitializeComponent();
            webBrowser.Navigate(url);
        }

        private void webBrowser_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            if (webBrowser.DocumentText.Contains("<code>"))
            {
                // A split limit of 2 keeps everything after the first <code> tag as one piece,
                // later tags included.
                code = webBrowser.DocumentText.Split(new string[] { "<code>" }, 2, StringSplitOptions.None)[1];
                // Cutting at the first </code> leaves only the element text, so
                // '<code>1234</code>' gives 1234.
                code = code.Split(new string[] { "</code>" }, 2, StringSplitOptions.None)[0];
                this.DialogResult = true;
            }
        }

        public string result
        {
            // Stays empty until a page with a code element has loaded.
            get { return code; }
        }
    }
}
