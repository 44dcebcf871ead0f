/*
 * A WPF window hosts a browser control that opens the given address and, after each page finishes
 * loading, looks for a code in the address or page text. On the first match it stores the code and
 * sets DialogResult to true, which closes a window shown with ShowDialog. Callers then read the
 * code through result.
 */
using System;

namespace Scoreboard_Assistant {
    public partial class Browser : System.Windows.Window {
        /// <summary>
        /// Stays empty until a match, so result returns "" if the window closes without one.
        /// </summary>
        private string code = "";

        public Browser(System.Uri url, int height, int width) {
            InitializeComponent();

            webBrowser.Navigate(url);

            this.Height = height;
            this.Width = width;
        }

        private void webBrowser_Completed(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e) {
            // Checks run in order, address before page text, and the first match wins.
            if (this.webBrowser.Url.ToString().Contains("?request_token=")) {
                
                // Only the first query parameter is read, so ".../cb?request_token=abc&x=1" yields
                // "abc".
                this.code = this.webBrowser.Url.ToString().Split('?')[1].Split('&')[0].Replace("request_token=", "");
                
                DialogResult = true;
                return;
            }
            if (this.webBrowser.Url.ToString().Contains("?code=")) {

                this.code = this.webBrowser.Url.ToString().Split('?')[1].Split('&')[0].Replace("code=", "");
                
                DialogResult = true;
                return;
            }

            if (this.webBrowser.DocumentText.Contains("<title>Success code=")) {
                
                // Takes the text up to the next "</title>", so "<title>Success code=xyz</title>"
                // yields "xyz".
                this.code = this.webBrowser.DocumentText.Split(new string[] { "<title>Success code=" }, 2, StringSplitOptions.None)[1].Split(new string[] { "</title>" }, 2, StringSplitOptions.None)[0];
                
                DialogResult = true;
                return;
            }

            if (this.webBrowser.DocumentText.Contains("<CODE>")) {

                // If no "</CODE>" follows, the whole rest of the document becomes the code.
                this.code = this.webBrowser.DocumentText.Split(new string[] { "<CODE>" }, 2, StringSplitOptions.None)[1].Split(new string[] { "</CODE>" }, 2, StringSplitOptions.None)[0];
                
                DialogResult = true;
                return;
            }
        }

        public string result {
            get {
                return code;
            }
        }
    }
}
