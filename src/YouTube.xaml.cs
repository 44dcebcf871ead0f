/*
 * Runs one YouTube tab. It signs in to Google with OAuth, either through a consent page in a
 * Browser dialog or with a stored refresh token. updateChannel then loads the channel and its
 * persistent live broadcast and starts a one-second timer. On each tick, updateTimer counts down
 * to the next viewer poll (updateStream, which also pushes getList rows to Generic.OutputXml and
 * OutputWss), tracks the advert cooldown and renews the access token. The fields token, video and
 * channelID are set at login and read by every API call. The password box holds the refresh token,
 * which data_Export saves beside the channel name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Scoreboard_Assistant
{
    public partial class YouTube : UserControl, IGetList
    {
        private MainWindow parent;
        /// <summary>
        /// Tab descriptor: index 2 is the tab id, used as the name prefix and as the folder under
        /// input; index 3 holds the auto-backup flag as "true" or "false".
        /// </summary>
        private string[] tabData;
        /// <summary>
        /// Highest concurrent viewer count seen this session. It starts at 0, so the first positive
        /// reading becomes the record.
        /// </summary>
        private int session;
        /// <summary>
        /// Seconds left until the next poll. updateStream resets it to update, and updateTimer
        /// polls when it divides evenly by update.
        /// </summary>
        private int counter;
        /// <summary>
        /// Advert clock in seconds. A successful runAdvert sets it to -600, and it then counts up;
        /// on reaching 0 it jumps to 600, so after the cooldown it reads as seconds since the ad
        /// started. The value -9999 stops it advancing.
        /// </summary>
        private int counterA;
        /// <summary>
        /// Sent in the authorization URL and in both token requests.
        /// </summary>
        string clientID = "YOUR_CLIENT_ID.apps.googleusercontent.com";
        string clientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Out-of-band redirect. It goes in both the authorization URL and the code exchange, and
        /// OAuth requires the two to match.
        /// </summary>
        string redirectURI = "urn:ietf:wg:oauth:2.0:oob";
        /// <summary>
        /// Code copied from the Browser dialog's result; only getToken consumes it.
        /// </summary>
        string authCode = "";
        /// <summary>
        /// Access token appended as a query parameter to every API call. Login and the periodic
        /// refresh in updateTimer replace it.
        /// </summary>
        string token = "";
        /// <summary>
        /// Broadcast id from getBroadcast. updateStream, runAdvert, save_Click and the statusX text
        /// all use it.
        /// </summary>
        string video = "";
        /// <summary>
        /// Taken from the broadcast snippet; only runAdvert uses it.
        /// </summary>
        string channelID = "";
        /// <summary>
        /// Ad duration in seconds, set from the selected radio button's Tag.
        /// </summary>
        int adLength = 30;
        /// <summary>
        /// Poll period in ticks; with the one-second interval, 30 means a poll every 30 seconds.
        /// </summary>
        private int update = 30;
        /// <summary>
        /// Ticks until the access token is renewed: 3000 ticks, about 50 minutes. refreshToken
        /// resets it.
        /// </summary>
        int refresh = 3000;
        /// <summary>
        /// Not started until updateChannel succeeds. Logout and a failed update stop it, and
        /// remove_Click stops it and drops it.
        /// </summary>
        private DispatcherTimer dispatch = new DispatcherTimer();

        /// <summary>
        /// Per-field output settings for the five published values. The keys must match the menu
        /// Tags that defaults_Click uses to pick an entry to edit.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fields
            = new Dictionary<string, Dictionary<string, string>>() {
            { "status", new Dictionary<string, string>() },
            { "desc", new Dictionary<string, string>() },
            { "follows", new Dictionary<string, string>() },
            { "viewers", new Dictionary<string, string>() },
            { "record", new Dictionary<string, string>() }
        };

        /// <summary>
        /// Builds the tab, registers it so other tabs can find it, loads the saved field settings
        /// and login, and prepares the timer without starting it.
        /// </summary>
        public YouTube(MainWindow mainWindow, string[] tabInfo)
        {
            // Must run first so the named XAML elements used below exist.
            InitializeComponent();
            parent = mainWindow;
            tabData = tabInfo;

            // Registered as id plus "_control". status_Copy and text_Click find tabs through this
            // same pattern.
            parent.RegisterName(tabData[2] + "_control", this);
            autoBackup.IsChecked = tabData[3] == "true";

            // Loads each field's stored settings for this tab into its dictionary, together with
            // its matching label.
            Generic.ImportField(tabData[2], "status", fields["status"], null, label_ss);
            Generic.ImportField(tabData[2], "desc", fields["desc"], null, label_gg);
            Generic.ImportField(tabData[2], "follows", fields["follows"], null, label_ff);
            Generic.ImportField(tabData[2], "viewers", fields["viewers"], null, label_vv);
            Generic.ImportField(tabData[2], "record", fields["record"], null, label_rr);

            dispatch.Interval = TimeSpan.FromSeconds(1d);
            dispatch.Tick += updateTimer;
            // Any failure here, such as a missing youtube.xml on first use, is swallowed and
            // leaves the login boxes empty.
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the file are not fetched.
                doc.XmlResolver = null;
                doc.Load("input\\" + tabData[2] + "\\youtube.xml");
                username.Text = Generic.getNodeText(doc, "youtube/channel", "");
                // A non-empty value here makes login_Click take the refresh-token path rather than
                // opening the consent page.
                password.Password = Generic.getNodeText(doc, "youtube/refresh", "");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the output rows, one set per field via OutputData, and ends with a "visible" row
        /// holding "true" or "false". updateTimer calls it on every poll.
        /// </summary>
        public List<string[]> getList()
        {
            var ret = new List<string[]>();
            Generic.OutputData(ret, tabData[2], "status", status.Text, fields["status"]);
            Generic.OutputData(ret, tabData[2], "desc", desc.Text, fields["desc"]);
            Generic.OutputData(ret, tabData[2], "follows", follows.Content.ToString(), fields["follows"]);
            Generic.OutputData(ret, tabData[2], "viewers", viewers.Content.ToString(), fields["viewers"]);
            Generic.OutputData(ret, tabData[2], "record", record.Content.ToString(), fields["record"]);
            ret.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });
            return ret;
        }

        /// <summary>
        /// With no stored refresh token, it opens the consent page, exchanges the returned code,
        /// and stores both tokens. Otherwise it trades the stored refresh token for a new access
        /// token. Both paths end in updateChannel on success. On failure they clear and disable the
        /// refresh-token box.
        /// </summary>
        void login_Click(object sender, RoutedEventArgs e)
        {
            if (password.Password == "")
            {
                Browser browser = new Browser(new Uri("https://accounts.google.com/o/oauth2/auth?" +
                "&client_id=" + clientID +
                "&redirect_uri=" + redirectURI +
                "&response_type=code" +
                "&scope=https://www.googleapis.com/auth/youtube https://www.googleapis.com/auth/youtubepartner"),
                500, 920);
                // The box is enabled before the dialog opens, whatever the dialog's outcome.
                password.IsEnabled = true;
                if (browser.ShowDialog() == true)
                {
                    authCode = browser.result;
                    dynamic grant = this.getToken();
                    if (grant != null)
                    {
                        password.IsEnabled = true;
                        // The refresh token is kept in the password box; data_Export later writes
                        // it to the refresh element of youtube.xml.
                        password.Password = grant.refresh_token;
                        token = grant.access_token;
                        this.updateChannel();
                    }
                    else
                    {
                        password.Password = "";
                        password.IsEnabled = false;
                    }
                }
            }
            else
            {
                dynamic grant = this.refreshToken();
                if (grant != null)
                {
                    token = grant.access_token;
                    this.updateChannel();
                }
                else
                {
                    password.Password = "";
                    password.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Deletes the saved login, clears the viewer count shown by the tab's "_extra" text,
        /// returns to the login grid and stops polling.
        /// </summary>
        void logout_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists("input\\" + tabData[2] + "\\youtube.xml"))
            {
                File.Delete("input\\" + tabData[2] + "\\youtube.xml");
            }
            username.Text = "";
            password.Password = "";
            password.IsEnabled = false;
            object obj = parent.FindName(tabData[2] + "_extra");
            if (obj is TextBlock)
            {
                ((TextBlock)obj).Text = "";
            }
            grid_login.Visibility = Visibility.Visible;
            grid_logout.Visibility = Visibility.Hidden;
            dispatch.Stop();
        }

        /// <summary>
        /// RemoveClick returns true when the tab is actually removed. Only then is the timer
        /// stopped and released, so its ticks stop reaching this control.
        /// </summary>
        void remove_Click(object sender, RoutedEventArgs e)
        {
            if (Generic.RemoveClick(parent.tabControl))
            {
                this.dispatch.Stop();
                this.dispatch = null;
            }
        }

        /// <summary>
        /// While checked, data_Export runs when the main window closes. The flag is also written
        /// into tabData, and tabData is re-stored as the TabItem's Tag.
        /// </summary>
        void auto_Checked(object sender, RoutedEventArgs e)
        {
            if (autoBackup.IsChecked)
            {
                parent.Closing += data_Closing;
                tabData[3] = "true";
            }
            else
            {
                parent.Closing -= data_Closing;
                tabData[3] = "false";
            }
            object obj = parent.FindName(tabData[2]);
            if (obj is TabItem)
            {
                ((TabItem)obj).Tag = tabData;
            }
        }

        void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Closing handler attached by auto_Checked, so settings are saved on exit.
        /// </summary>
        void data_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Saves the field settings with ExportField. It then writes youtube.xml with a youtube
        /// root holding channel and refresh elements, the same paths the constructor reads back.
        /// The tab folder is created first if needed. A write failure only shows a message.
        /// </summary>
        void data_Export()
        {
            Generic.ExportField(tabData[2], "status", fields["status"]);
            Generic.ExportField(tabData[2], "desc", fields["desc"]);
            Generic.ExportField(tabData[2], "follows", fields["follows"]);
            Generic.ExportField(tabData[2], "viewers", fields["viewers"]);
            Generic.ExportField(tabData[2], "record", fields["record"]);

            try
            {
                if (!Directory.Exists("input\\" + tabData[2]))
                {
                    Directory.CreateDirectory("input\\" + tabData[2]);
                }
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\youtube.xml", settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("youtube");

                    writer.WriteElementString("channel", username.Text);
                    writer.WriteElementString("refresh", password.Password);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to write config. Check file/directory permissions.");
            }
        }

        /// <summary>
        /// Runs once a second while logged in. It drives polling, the advert clock and token
        /// renewal.
        /// </summary>
        private void updateTimer(object sender, EventArgs e)
        {
            // Shows the value before decrementing it, so with update 30 the display runs 30, 29,
            // and so on down to 0.
            timer.Text = "- " + counter.ToString() + " -";
            counter--;
            refresh--;
            // When counter hits 0, 0 % 30 == 0 triggers a poll. updateStream resets counter to 30
            // before it awaits, so the next tick continues from 30.
            if (counter % update == 0)
            {
                this.updateStream();
                var data = this.getList();
                Generic.OutputXml(data, tabData[2], null);
                Generic.OutputWss(data, tabData[2]);
            }
            // Auto advert fires on whole minutes once the clock reaches the chosen minutes. For
            // example, advert_Time 15 fires at counterA 900. During a cooldown the clock is
            // negative, so it stays below that threshold until the cooldown ends.
            if (counterA % 60 == 0 && counterA >= advert_Time.Value * 60 && advert_Auto.IsChecked)
            {
                this.runAdvert();
            }
            if (counterA != -9999)
            {
                counterA++;
                // Skips 0 so the clock goes straight from the end of the cooldown to 600, which is
                // the seconds elapsed since the ad started.
                if (counterA == 0) { counterA = 600; }
                TimeSpan t = TimeSpan.FromSeconds(counterA);
                // Manual adverts are allowed only once the cooldown has ended.
                adButton.IsEnabled = counterA >= 0;
                // At one hour or more the hours are shown; below that only minutes and seconds are
                // shown, between dashes.
                if (counterA >= 3600)
                {
                    timerA.Text = t.ToString("h\\:mm\\:ss");
                }
                else
                {
                    timerA.Text = "- " + t.ToString("mm\\:ss") + " -";
                }
            }
            // Nothing here resets refresh. refreshToken resets it to 3000 at its start, so a
            // failed renewal is retried after another 3000 ticks.
            if (refresh <= 0)
            {
                dynamic grant = this.refreshToken();
                // On failure the old access token is kept, and refreshToken has already shown a
                // message.
                if (grant != null) { token = grant.access_token; }
            }
        }

        /// <summary>
        /// Marks the title or description as unsaved by painting the save button; a successful
        /// save_Click clears it. It also rebuilds the statusX text as the title followed by a watch
        /// link for the current broadcast id.
        /// </summary>
        void textBox_Changed(object sender, RoutedEventArgs e)
        {
            this.saveButton.Background = Generic.gradient;
            this.statusX.Text = status.Text.ToString() + " https://gaming.youtube.com/v/" + video;
        }

        /// <summary>
        /// Posts an ad cuepoint for the current broadcast. With video "abc" and adLength 30 the
        /// body is {"broadcastId":"abc","settings":{"cueType":"ad","duration":30}}; the duration is
        /// written as a number. Only WebException is caught.
        /// </summary>
        void runAdvert()
        {
            string apiURI = "https://www.googleapis.com/youtube/partner/v1/liveCuepoints?" +
                "channelId=" + channelID +
                "&access_token=" + token;
            // JsonConvert.ToString quotes and escapes each string, so an id containing quotes
            // still produces valid JSON.
            string myParameters = "{" +
            JsonConvert.ToString("broadcastId") + ":" + JsonConvert.ToString(video) + "," +
            JsonConvert.ToString("settings") + ":{" +
            JsonConvert.ToString("cueType") + ":" + JsonConvert.ToString("ad") + "," +
            JsonConvert.ToString("duration") + ":" + JsonConvert.ToString(adLength) + "}}";
            byte[] data = UTF8Encoding.UTF8.GetBytes(myParameters);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiURI);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            request.Timeout = 5000;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // GetResponse throws a WebException on an error status, so reaching this
                        // line means the server accepted the cuepoint, which starts the 600-second
                        // cooldown.
                        counterA = -600;
                    }
                }
            }
            catch (WebException e)
            {
                MessageBox.Show("Unable to run commercial at this time:\n" + e.Message);
            }
        }

        /// <summary>
        /// Fetches the channel and broadcast synchronously on the UI thread, each with a 5-second
        /// timeout. Both must return at least one item. It fills the channel name, logo, subscriber
        /// count, broadcast id, title and description, then polls once and starts the timer.
        /// Otherwise it clears the login and returns to the login grid.
        /// </summary>
        private void updateChannel()
        {
            var channel = this.getChannel();
            var broadcast = this.getBroadcast();
            if (channel != null && broadcast != null && channel.items.Count > 0 && broadcast.items.Count > 0)
            {
                this.username.Text = channel.items[0].snippet.title;
                this.logoutText.Header = "Logout (" + username.Text + ")";
                // Uses the "default" entry of the channel's thumbnails.
                this.logo.Source = new BitmapImage(new Uri(channel.items[0].snippet.thumbnails["default"]
                    .url.ToString()));
                // The subscriber count arrives as a string. It is parsed and formatted with group
                // separators, so "12345" is shown as 12,345 under an English culture.
                this.follows.Content = String.Format("{0:n0}",
                Convert.ToInt32(channel.items[0].statistics.subscriberCount));
                this.video = broadcast.items[0].id;
                this.channelID = broadcast.items[0].snippet.channelId;
                this.status.Text = broadcast.items[0].snippet.title;
                this.desc.Text = broadcast.items[0].snippet.description;
                // Runs before Start so that counter is already set to update when the first tick
                // reads it.
                this.updateStream();
                this.dispatch.Start();
                this.grid_login.Visibility = Visibility.Hidden;
                this.grid_logout.Visibility = Visibility.Visible;
            }
            else
            {
                this.username.Text = "";
                this.password.Password = "";
                object obj = parent.FindName(tabData[2] + "_extra");
                if (obj is TextBlock)
                {
                    ((TextBlock)obj).Text = "";
                }
                this.dispatch.Stop();
                this.grid_login.Visibility = Visibility.Visible;
                this.grid_logout.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Polls the broadcast's live details and updates the viewer count, the session record and
        /// the tab's "_extra" text. It is async void, so callers do not wait for it. In WPF the
        /// code after the await resumes on the UI thread, which is why it can set controls
        /// directly.
        /// </summary>
        private async void updateStream()
        {
            // Reset before the request, so the ticks that arrive while the response is pending
            // count down from update and do not poll again.
            this.counter = this.update;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                "https://www.googleapis.com/youtube/v3/videos?" +
                "part=snippet%2CliveStreamingDetails" +
                "&id=" + this.video +
                "&access_token=" + this.token);
            request.Timeout = 5000;
            try
            {
                using (WebResponse response = await request.GetResponseAsync())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        dynamic data = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                        // concurrentViewers is absent when the broadcast is not live, so its
                        // absence is shown as "Offline".
                        if (((JObject)data.items[0].liveStreamingDetails).Property("concurrentViewers") != null)
                        {
                            int current = Convert.ToInt32(data.items[0].liveStreamingDetails.concurrentViewers);
                            this.viewers.Content = String.Format("{0:n0}", current);
                            // For example, readings of 120, 150 and 140 leave the record at 150.
                            if (current > this.session)
                            {
                                this.session = current;
                                this.record.Content = this.viewers.Content;
                            }
                            object obj = parent.FindName(tabData[2] + "_extra");
                            if (obj is TextBlock)
                            {
                                ((TextBlock)obj).Text = " (" + viewers.Content + ")";
                            }
                        }
                        else
                        {
                            this.viewers.Content = "Offline";
                            object obj = parent.FindName(tabData[2] + "_extra");
                            if (obj is TextBlock)
                            {
                                ((TextBlock)obj).Text = "";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                this.viewers.Content = "ERROR";
                object obj = parent.FindName(tabData[2] + "_extra");
                if (obj is TextBlock)
                {
                    ((TextBlock)obj).Text = "";
                }
            }
        }

        /// <summary>
        /// Exchanges authCode for tokens with a form-encoded POST and returns the parsed JSON.
        /// login_Click reads access_token and refresh_token from the result. On an HTTP or network
        /// error it shows a message and returns null.
        /// </summary>
        private dynamic getToken()
        {
            string apiURI = "https://accounts.google.com/o/oauth2/token";
            string myParameters = "code=" + authCode +
                "&client_id=" + clientID +
                "&client_secret=" + clientSecret +
                "&redirect_uri=" + redirectURI +
                "&grant_type=authorization_code";
            byte[] data = UTF8Encoding.UTF8.GetBytes(myParameters);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiURI);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.Timeout = 5000;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            return JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (WebException e)
            {
                MessageBox.Show("Unable to verify access token:\n" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Trades the refresh token held in the password box for a new access token. The 3000-tick
        /// countdown is reset first, so it is reset even when the request fails. Callers read only
        /// access_token from the result; on error it shows a message and returns null.
        /// </summary>
        private dynamic refreshToken()
        {
            this.refresh = 3000;
            string apiURI = "https://accounts.google.com/o/oauth2/token";
            string myParameters = "refresh_token=" + password.Password +
                "&client_id=" + clientID +
                "&client_secret=" + clientSecret +
                "&grant_type=refresh_token";
            byte[] data = UTF8Encoding.UTF8.GetBytes(myParameters);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiURI);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.Timeout = 5000;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            return JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (WebException e)
            {
                MessageBox.Show("Unable to verify access token:\n" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists the signed-in user's own channels, with id, snippet and statistics. updateChannel
        /// reads the first item.
        /// </summary>
        private dynamic getChannel()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                "https://www.googleapis.com/youtube/v3/channels?" +
                "part=id%2Csnippet%2Cstatistics&" +
                "mine=true&access_token=" + this.token);
            request.Timeout = 5000;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        return JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    }
                }
            }
            catch (WebException e)
            {
                MessageBox.Show("Could not retrieve channel information:\n" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists the user's persistent broadcast, with id and snippet. Its id becomes the video
        /// that the polling, adverts and saves act on.
        /// </summary>
        private dynamic getBroadcast()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                "https://www.googleapis.com/youtube/v3/liveBroadcasts?" +
                "part=id%2Csnippet&" +
                "broadcastType=persistent&mine=true&" +
                "access_token=" + this.token);
            request.Timeout = 5000;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        return JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                    }
                }
            }
            catch (WebException e)
            {
                MessageBox.Show("Could not retrieve broadcast information:\n" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Re-runs updateChannel with the current access token; it does not renew the token.
        /// </summary>
        void refresh_Click(object sender, RoutedEventArgs e)
        {
            this.updateChannel();
        }

        /// <summary>
        /// Sends the edited title and description to the current broadcast with a JSON PUT built
        /// the same way as in runAdvert.
        /// </summary>
        void save_Click(object sender, RoutedEventArgs e)
        {
            string apiURI = "https://www.googleapis.com/youtube/v3/liveBroadcasts?" +
                "part=snippet" +
                "&access_token=" + this.token;
            string myParameters = "{" +
            JsonConvert.ToString("id") + ":" + JsonConvert.ToString(video) + "," +
            JsonConvert.ToString("snippet") + ":{" +
            JsonConvert.ToString("title") + ":" + JsonConvert.ToString(status.Text) + "," +
            JsonConvert.ToString("description") + ":" + JsonConvert.ToString(desc.Text) + "}}";
            byte[] data = UTF8Encoding.UTF8.GetBytes(myParameters);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(apiURI);
            request.Method = "PUT";
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            request.Timeout = 5000;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                    }
                    saveButton.ClearValue(BackgroundProperty);
                }
            }
            catch (WebException ex)
            {
                MessageBox.Show("Unable to update channel information:\n" + ex.Message);
            }
        }

        /// <summary>
        /// The clicked menu item's Tag names the fields entry to edit. A confirmed dialog replaces
        /// the whole dictionary; a cancelled one leaves it unchanged.
        /// </summary>
        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItem)sender;
            var editor = new FieldEdit(menu.Header.ToString(), fields[menu.Tag.ToString()]);
            editor.Owner = parent;
            if (editor.ShowDialog() == true)
            {
                fields[menu.Tag.ToString()] = editor.field;
            }
        }

        private void advert_Click(object sender, RoutedEventArgs e)
        {
            this.runAdvert();
        }

        /// <summary>
        /// Each ad-length radio button's Tag holds a duration in seconds; Int32.Parse throws if it
        /// is not an integer.
        /// </summary>
        private void adLength_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            this.adLength = Int32.Parse(rb.Tag.ToString());
        }

        /// <summary>
        /// Appends the current text of another tab's text box or combo box to the title. A single
        /// space separates the two parts only when both are non-empty, so "Finals" plus "Game 3"
        /// gives "Finals Game 3". Any other kind of element is ignored.
        /// </summary>
        private void status_Copy(string name, string field)
        {
            object obj = ((Control)parent.FindName(name + "_control")).FindName(field);
            string text = "";
            if (obj is TextBox || obj is ComboBox)
            {
                if (obj is TextBox)
                {
                    text = ((TextBox)obj).Text.ToString();
                }
                else
                {
                    text = ((ComboBox)obj).Text.ToString();
                }
                if (status.Text.Length > 0 && text.Length > 0)
                {
                    status.Text += " ";
                }
                status.Text += text;
            }
        }

        /// <summary>
        /// Builds a context menu with one submenu per tab whose type is "text". Each submenu has
        /// four items, labelled with that tab's text1 to text4 values at the time the menu opens.
        /// Clicking an item appends that field's current value through status_Copy.
        /// </summary>
        private void text_Click(object sender, RoutedEventArgs e)
        {
            ItemCollection tabs = parent.tabControl.Items;
            ContextMenu context = new ContextMenu();
            int count = 0;
            foreach (TabItem tab in tabs)
            {
                // tag is declared inside the loop, so each click handler captures its own tab's
                // id.
                string[] tag = tab.Tag as string[];
                if (tag[1] == "text")
                {
                    count++;
                    Control control = ((Control)parent.FindName(tag[2] + "_control"));
                    var text1 = ((ComboBox)control.FindName("text1"));
                    var text2 = ((ComboBox)control.FindName("text2"));
                    var text3 = ((ComboBox)control.FindName("text3"));
                    var text4 = ((ComboBox)control.FindName("text4"));
                    MenuItem menu1 = new MenuItem();
                    MenuItem menu2 = new MenuItem();
                    MenuItem menu3 = new MenuItem();
                    MenuItem menu4 = new MenuItem();
                    MenuItem menu5 = new MenuItem();
                    menu1.Header = tag[0];
                    menu2.Header = text1.Text.ToString();
                    menu3.Header = text2.Text.ToString();
                    menu4.Header = text3.Text.ToString();
                    menu5.Header = text4.Text.ToString();
                    menu2.Click += delegate (Object o, RoutedEventArgs i)
                    {
                        this.status_Copy(tag[2], "text1");
                    };
                    menu3.Click += delegate (Object o, RoutedEventArgs i)
                    {
                        this.status_Copy(tag[2], "text2");
                    };
                    menu4.Click += delegate (Object o, RoutedEventArgs i)
                    {
                        this.status_Copy(tag[2], "text3");
                    };
                    menu5.Click += delegate (Object o, RoutedEventArgs i)
                    {
                        this.status_Copy(tag[2], "text4");
                    };
                    menu1.Items.Add(menu2);
                    menu1.Items.Add(menu3);
                    menu1.Items.Add(menu4);
                    menu1.Items.Add(menu5);
                    context.Items.Add(menu1);
                }
            }
            // If no text tabs exist, a single entry says so and nothing is appended.
            if (count == 0)
            {
                MenuItem menu = new MenuItem();
                menu.Header = "No tabs found.";
                context.Items.Add(menu);
            }
            // The menu is opened at this control and then kept as the button's context menu.
            context.PlacementTarget = this;
            context.IsOpen = true;
            textButton.ContextMenu = context;
        }
    }
}
