/*
 * Runs a Hitbox channel tab inside the main window. It signs in through the service's OAuth token
 * exchange, reads and writes the channel's title and game, tracks follower and viewer counts, and
 * can start ad breaks. Login state lives in the username and password boxes, and every API helper
 * reads those boxes directly, so the password box carries first the request token and then the
 * access token. When updateChannel succeeds it starts a one-second DispatcherTimer; each tick
 * counts toward a viewer refresh, which also pushes getList output through Generic's XML and WSS
 * writers, and toward automatic ads. Defaults, combo lists and credentials are loaded in the
 * constructor and saved by data_Export under a per-tab folder named by the tab id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace Scoreboard_Assistant
{
    public partial class Hitbox : System.Windows.Controls.UserControl, IGetList
    {
        #region
        /// <summary>
        /// Application credentials sent to the token exchange; getToken also combines the two into
        /// its hash field.
        /// </summary>
        private string clientID = "YOUR_CLIENT_ID";
        private string clientSecret = "YOUR_CLIENT_SECRET";
        private string redirectURI = "http://localhost";
        /// <summary>
        /// Ad break length, sent as the last path segment of the commercial request;
        /// adLength_Checked replaces it with a radio button's Tag value.
        /// </summary>
        private int adLength = 1;
        /// <summary>
        /// Seconds between viewer refreshes. The tick handler refreshes when counter reaches a
        /// multiple of this, and both updateChannel and updateStream reset counter to it.
        /// </summary>
        private int update = 30; // Hitbox takes longer to update
        #endregion

        #region
        /// <summary>
        /// Main window hosting the tab; used to register this control by name and to find the tab's
        /// shared console TextBlock.
        /// </summary>
        private MainWindow parent = null;
        /// <summary>
        /// Tab tag array. Index 2 is the tab id used for element names and folders, and index 3 is
        /// the auto-backup flag as "true" or "false".
        /// </summary>
        private string[] tabData = null;
        /// <summary>
        /// Created stopped; it only runs between a successful updateChannel and a logout, a failed
        /// channel load or tab removal.
        /// </summary>
        private DispatcherTimer dispatch = new DispatcherTimer();
        /// <summary>
        /// Highest viewer count updateStream has seen since this control was created, starting at
        /// zero.
        /// </summary>
        private int session = 0;
        /// <summary>
        /// Seconds left until the next refresh; this is the number shown in the timer text.
        /// </summary>
        private int counter = 0;
        /// <summary>
        /// Seconds since the last ad break, with two special states. Negative values count up
        /// through a 600-second cooldown after a break, and -9999 marks a channel that cannot run
        /// ads.
        /// </summary>
        private int counterA = 0;
        #endregion

        #region
        /// <summary>
        /// Public because database_Click finds this list by reflection, using the field name given
        /// in a menu Tag.
        /// </summary>
        public ObservableCollection<string> games = new ObservableCollection<string>();
        /// <summary>
        /// Per-output default settings keyed by output name. The keys are the names passed to
        /// ImportField, ExportField and OutputData, and defaults_Click replaces an entry with the
        /// edited copy.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            { "status", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() },
            { "follows", new Dictionary<string, string>() },
            { "viewers", new Dictionary<string, string>() },
            { "record", new Dictionary<string, string>() }
        };
        #endregion

        /// <summary>
        /// Task to execute on construction
        /// </summary>
        public Hitbox(MainWindow mainWindow, String[] tabInfo)
        {
            this.InitializeComponent();

            this.parent = mainWindow;
            this.tabData = tabInfo;

            // Registered as the id plus "_control" so other code can reach this control by name,
            // as status_Copy and text_Click do for text tabs.
            parent.RegisterName(this.tabData[2] + "_control", this);

            // Checkboxes
            autoBackup.IsChecked = this.tabData[3] == "true" ? true : false;

            // Database
            Generic.ImportCombo(tabData[2], "game", this.game, games);

            // Each output's defaults are read from the tab's stored data into its dictionary and
            // shown on its label.
            Generic.ImportField(tabData[2], "status", fields["status"], null, label_ss);
            Generic.ImportField(tabData[2], "game",     fields["game"], null, label_gg);
            Generic.ImportField(tabData[2], "follows",   fields["follows"], null, label_ff);
            Generic.ImportField(tabData[2], "viewers",   fields["viewers"], null, label_vv);
            Generic.ImportField(tabData[2], "record",   fields["record"], null, label_rr);

            // Dispatch Timer
            dispatch.Interval = TimeSpan.FromSeconds(1);
            // The handler is attached once here; starting and stopping the timer later does not
            // add handlers.
            dispatch.Tick += new EventHandler(updateTimer);

            // Login Information
            try
            {
                // Saved credentials are optional. A missing or unreadable hitbox.xml leaves the
                // boxes as they are.
                XmlDocument loginFile = new XmlDocument();
                loginFile.Load("input\\" + tabData[2] + "\\hitbox.xml");

                // Element paths match the elements data_Export writes.
                username.Text = Generic.getNodeText(loginFile, "hitbox/channel", "");
                password.Password = Generic.getNodeText(loginFile, "hitbox/token", "");
                advert_Time.Text = Generic.getNodeText(loginFile, "hitbox/adtime", "");
            }
            catch (Exception)
            {
                // Fail silently
            }
        }

        #region Interface Implementation
        /// <summary>
        /// Build List
        /// </summary>
        public List<string[]> getList()
        {
            // Collects one entry per output field plus the visible flag. The tick handler sends
            // this list to both the XML and WSS outputs on each refresh.
            List<string[]> list = new List<string[]>();

            // User Fields
            Generic.OutputData(list, tabData[2], "status", this.status.Text, fields["status"]);
            Generic.OutputData(list, tabData[2], "game", this.game.Text, fields["game"]);
            // The counts are labels, so their Content is sent as already formatted text, such as
            // "1,234", "Offline" or "ERROR".
            Generic.OutputData(list, tabData[2], "follows", this.follows.Content.ToString(), fields["follows"]);
            Generic.OutputData(list, tabData[2], "viewers", this.viewers.Content.ToString(), fields["viewers"]);
            Generic.OutputData(list, tabData[2], "record", this.record.Content.ToString(), fields["record"]);

            // Additional Fields
            list.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

            return list;
        }
        #endregion

        #region Layout Controls
        /// <summary>
        /// Login Button
        /// </summary>
        private void login_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Three cases. Two empty boxes start a browser sign-in. A token without a channel name
            // is exchanged as a saved request token. A filled channel name just loads the channel
            // to test the login.
            if ((this.username.Text == "") && (this.password.Password == ""))
            {
                // Login for fresh instance
                Uri authorizeURI = new Uri("https://api.hitbox.tv/oauth/login?force_auth=true&app_token=" + clientID);
                Browser browser = new Browser(authorizeURI, 650, 450);
                this.password.IsEnabled = true;

                // The dialog's result is the request token. It is placed in the password box
                // because getToken reads it from there.
                if ((bool)browser.ShowDialog())
                {
                    this.password.Password = browser.result;
                    dynamic grant = getToken();

                    if (grant != null)
                    {
                        // The access token replaces the request token, and getUser reads the box
                        // again, so the exchange has to come first.
                        this.password.Password = grant.access_token;
                        dynamic user = getUser();
                        // The channel name comes from the account behind the token, not from what
                        // was typed. A failed lookup has already shown its message.
                        if (user != null)
                        {
                            this.username.Text = user.user_name;
                            updateChannel();
                        }
                    }
                    else
                    {
                        // A failed exchange leaves nothing usable, so the box is cleared and
                        // disabled.
                        this.password.Password = "";
                        this.password.IsEnabled = false;
                    }
                }
            }
            else if (this.username.Text == "")
            {
                // Convert saved tokens
                try
                {
                    // The password box already holds a saved request token, so the exchange runs
                    // without opening a browser.
                    dynamic grant = getToken();

                    if (grant != null)
                    {
                        this.password.Password = grant.access_token;
                        dynamic user = getUser();
                        if (user != null)
                        {
                            this.username.Text = user.user_name;
                            updateChannel();
                        }
                    }
                    else
                    {
                        this.password.Password = "";
                        this.password.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    // Errors that getToken and getUser do not catch themselves are reported here.
                    System.Windows.MessageBox.Show("Could not retrieve access grant:\n" + ex.Message);
                }
            }
            else
            {
                // Login for existing instance
                updateChannel(); // Test the login
            }
        }

        /// <summary>
        /// Logout Button
        /// </summary>
        private void logout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Wipe login info
            if (File.Exists("input\\" + tabData[2] + "\\hitbox.xml"))
            {
                // Deleting the file means the next construction of this tab finds no saved channel
                // or token.
                File.Delete("input\\" + tabData[2] + "\\hitbox.xml");
            }

            username.Text = "";
            password.Password = "";
            username.IsEnabled = true;

            // Wipe runtime info
            Object textBlock = parent.FindName(tabData[2] + "_extra");
            // The _extra TextBlock in the main window shows the live viewer count; it is emptied
            // whenever the tab is not signed in.
            if (textBlock is TextBlock)
            {
                ((TextBlock)textBlock).Text = "";
            }

            // Update display
            grid_login.Visibility = System.Windows.Visibility.Visible;
            grid_logout.Visibility = System.Windows.Visibility.Hidden;
            dispatch.Stop();
        }

        /// <summary>
        /// Close Tab
        /// </summary>
        private void remove_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The timer is torn down only when Generic.RemoveClick reports the tab as closed, so a
            // closed tab stops polling the API.
            if (Generic.RemoveClick(parent.tabControl))
            {
                dispatch.Stop();
                dispatch = null;
            }
        }

        /// <summary>
        /// Record Backup State
        /// </summary>
        private void auto_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (autoBackup.IsChecked == true)
            {
                // While auto-backup is on, closing the window runs data_Export. Removing with a
                // new delegate works because delegates to the same method on the same object
                // compare equal.
                parent.Closing += new System.ComponentModel.CancelEventHandler(this.data_Closing);
                tabData[3] = "true";
            }
            else
            {
                parent.Closing -= new System.ComponentModel.CancelEventHandler(this.data_Closing);
                tabData[3] = "false";
            }

            // Set the new data
            Object tabItem = parent.FindName(tabData[2]);
            // The updated array is stored on the tab item so the tab's tag carries the new flag.
            if (tabItem is TabItem)
            {
                ((TabItem)tabItem).Tag = tabData;
            }
        }

        /// <summary>
        /// Export
        /// </summary>
        private void data_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            data_Export(); // Backup Data
        }

        /// <summary>
        /// Export
        /// </summary>
        private void data_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on window close, and only while auto-backup has it subscribed.
            data_Export(); // Backup Data
        }

        /// <summary>
        /// Export
        /// </summary>
        private void data_Export()
        {
            // Database
            Generic.ExportCombo(tabData[2], "game", this.game);

            // Field defaults are written before the credentials file, so a failure writing
            // hitbox.xml does not stop them from being saved.
            Generic.ExportField(tabData[2], "status", fields["status"]);
            Generic.ExportField(tabData[2], "game", fields["game"]);
            Generic.ExportField(tabData[2], "follows", fields["follows"]);
            Generic.ExportField(tabData[2], "viewers", fields["viewers"]);
            Generic.ExportField(tabData[2], "record", fields["record"]);

            // Export
            try
            {
                // The per-tab folder may not exist yet for a new tab.
                if (!(Directory.Exists(@"input\" + tabData[2])))
                {
                    Directory.CreateDirectory(@"input\" + tabData[2]);
                }

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.IndentChars = "\t";

                using (XmlWriter writer = XmlWriter.Create(@"input\" + tabData[2] + "\\hitbox.xml", xmlWriterSettings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("hitbox");

                    // Written under the same element names the constructor reads back: channel,
                    // token and ad time.
                    writer.WriteElementString("channel", this.username.Text);
                    writer.WriteElementString("token", this.password.Password);
                    writer.WriteElementString("adtime", this.advert_Time.Value.ToString());

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception)
            {
                // Any failure creating the folder or writing the file ends here, and the file may
                // be left unwritten.
                System.Windows.MessageBox.Show("Unable to write config. Check file/directory permissions.");
            }
        }
        #endregion

        #region Logic
        /// <summary>
        /// Timer
        /// </summary>
        private void updateTimer(object sender, EventArgs e)
        {
            // The value is shown before decrementing, so after a reset to 30 the display runs 30
            // down to 1. On the tick that shows 1, counter reaches 0, 0 % 30 is 0, and
            // updateStream sets it back to 30.
            timer.Text = "- " + this.counter + " -";
            counter--;

            if (counter % update == 0)
            {
                // updateStream resets counter before its first await, so the reset takes effect
                // within this tick.
                updateStream();

                // Export Data
                List<string[]> list = this.getList();

                // Outputs are rewritten on the refresh tick, but updateStream's new counts arrive
                // later, so this list holds the values from the previous refresh.
                Generic.OutputXml(list, tabData[2], null); // Hard-update XML
                Generic.OutputWss(list, tabData[2]);
            }

            // 30-second Advertisements
            if (counterA % 60 == 0)
            {
                // Checked once per whole minute, with the ad time in minutes. With an ad time of
                // 15, counterA must reach 900. While the -9999 marker is set, -9999 % 60 is -39,
                // so no automatic ad is attempted.
                if ((counterA >= (advert_Time.Value * 60)) && advert_Auto.IsChecked)
                {
                    runAdvert();
                }
            }

            // Skipping the count keeps the -9999 marker fixed for channels without ads.
            if (counterA != -9999)
            {
                counterA++;
                // After a break, counterA climbs from -600. On reaching 0 it jumps to 600, since
                // that many seconds have passed since the break.
                if (counterA == 0) { counterA = 600; }
                TimeSpan ts = TimeSpan.FromSeconds(counterA);
                // The manual ad button stays disabled for the whole cooldown.
                adButton.IsEnabled = ((counterA < 0) ? false : true);

                // From one hour on, the display adds an hour field.
                if (counterA >= 3600)
                {
                    timerA.Text = ts.ToString(@"h\:mm\:ss");
                }
                else
                {
                    timerA.Text = "- " + ts.ToString(@"mm\:ss") + " -";
                }
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        private void textBox_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Control Button
            saveButton.Background = Generic.gradient;

            // Status TextBox
            this.statusX.Text = this.status.Text.ToString() + " https://hitbox.tv/" + this.username.Text.ToString();
        }

        /// <summary>
        /// Run Advertisement
        /// </summary>
        private void runAdvert()
        {
            // The channel name and length form the path, and the token goes in the form body.
            string url = "https://api.hitbox.tv/ws/combreak/" + username.Text + "/" + adLength;
            string send = "user_name=" + username.Text + "&authToken=" + password.Password;

            byte[] byteArray = Encoding.UTF8.GetBytes(send);

            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create(url);
            webReq.Method = "POST";
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.ContentLength = byteArray.Length;
            webReq.Timeout = 5000;

            try
            {
                using (Stream stream = webReq.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                    using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                    {
                        // A successful reply starts the 600-second cooldown that the tick handler
                        // counts up from.
                        counterA = -600;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only web errors are caught here; other exceptions reach the caller.
                System.Windows.MessageBox.Show("Unable to run commercial at this time:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the full game list and merges each category name into the combo list, then sorts
        /// the list once at the end.
        /// </summary>
        private void updateGames()
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/games");
            webReq.Timeout = 5000;

            try
            {
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    dynamic array = JsonConvert.DeserializeObject(r.ReadToEnd());
                    foreach (dynamic item in array.categories)
                    {
                        Generic.UpdateCombo(this.game, this.games, item.category_name.ToString());
                    }
                    Generic.ReorderCombo(this.game, this.games);
                }
            }
            catch (WebException ex)
            {
                System.Windows.MessageBox.Show("Could not retrieve games list:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Loads the channel's live-stream record and blocks until the request finishes. A non-null
        /// reply signs the tab in and starts the timer; a null reply signs it out. getChannel has
        /// already shown its error message before returning null.
        /// </summary>
        private void updateChannel()
        {
            dynamic array = getChannel();
            if (array != null)
            {
                // Login
                this.logoutText.Header = "Logout (" + this.username.Text + ")";

                // Status
                this.status.Text = array.livestream[0].media_status.ToString();

                // Buttons
                if (array.livestream[0].channel.user_partner != "1")
                {
                    // Channels whose partner flag is not "1" get the -9999 marker, which stops the
                    // ad counter and automatic ads.
                    counterA = -9999;
                    this.adButton.IsEnabled = false;
                    this.timerA.Text = "- N/A -";
                }

                // Game
                this.game.Text = array.livestream[0].category_name.ToString();

                // Image
                this.logo.Source = new BitmapImage(new Uri("http://edge.sf.hitbox.tv/" + array.livestream[0].channel.user_logo_small.ToString()));

                // Follows
                this.follows.Content = String.Format("{0:n0}", array.livestream[0].channel.followers);

                // Viewers
                updateStream();

                // Live
                if (array.livestream[0].media_is_live != "0")
                {
                    // Follows
                    this.follows.Content = String.Format("{0:n0}", array.livestream[0].channel.followers);

                    // Viewers
                    this.viewers.Content = String.Format("{0:n0}", array.livestream[0].media_views);

                    // Record
                    int current = int.Parse(this.viewers.Content.ToString(), NumberStyles.AllowThousands);
                    // Counts are stored formatted, so they are parsed back with thousands
                    // separators allowed. For example, "1,234" gives 1234, which is compared with
                    // the number in the record label.
                    int best = int.Parse(this.record.Content.ToString(), NumberStyles.AllowThousands);
                    if (current > best)
                    {
                        this.record.Content = String.Format("{0:n0}", current);
                    }

                    // Console
                    Object consoleText = parent.FindName(tabData[2] + "_extra");
                    if (consoleText is TextBlock)
                    {
                        ((TextBlock)consoleText).Text = " (" + this.viewers.Content + ")";
                    }
                }
                else
                {
                    // The follower count set above stays as it is when the channel is offline.
                    this.viewers.Content = "Offline";

                    Object consoleText = parent.FindName(tabData[2] + "_extra");
                    if (consoleText is TextBlock)
                    {
                        ((TextBlock)consoleText).Text = "";
                    }
                }

                // End
                counter = update;
                // Resetting counter here starts a full refresh interval from sign-in.
                dispatch.Start();
                grid_login.Visibility = System.Windows.Visibility.Hidden;
                grid_logout.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // Runs when getChannel returns null, which signs the tab out without deleting
                // saved credentials.
                Object consoleText = parent.FindName(tabData[2] + "_extra");
                if (consoleText is TextBlock)
                {
                    ((TextBlock)consoleText).Text = "";
                }

                dispatch.Stop();
                grid_login.Visibility = System.Windows.Visibility.Visible;
                grid_logout.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Refreshes follower and viewer counts from the same live-stream endpoint without
        /// blocking. Because it is async void, the caller continues immediately, and the code after
        /// the await resumes on the UI thread to update the labels.
        /// </summary>
        private async void updateStream()
        {
            // Set before the first await so the tick that started the refresh already sees the new
            // value.
            counter = update;

            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/media/live/" + Uri.EscapeDataString(this.username.Text));
            webReq.Timeout = 5000;

            try
            {
                using (WebResponse webResp = await webReq.GetResponseAsync())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    dynamic array = JsonConvert.DeserializeObject(r.ReadToEnd());

                    if (array.livestream[0].media_is_live != "0")
                    {
                        // Follows
                        this.follows.Content = String.Format("{0:n0}", array.livestream[0].channel.followers);

                        // Viewers
                        this.viewers.Content = String.Format("{0:n0}", array.livestream[0].media_views);

                        // Record
                        int current = int.Parse(this.viewers.Content.ToString(), NumberStyles.AllowThousands);
                        // The record here follows session, the peak seen by this control, rather
                        // than the number in the record label that updateChannel compares against.
                        if (current > session)
                        {
                            session = current;
                            this.record.Content = this.viewers.Content;
                        }

                        // Console
                        Object consoleText = parent.FindName(tabData[2] + "_extra");
                        if (consoleText is TextBlock)
                        {
                            ((TextBlock)consoleText).Text = " (" + this.viewers.Content + ")";
                        }
                    }
                    else
                    {
                        this.viewers.Content = "Offline";

                        Object consoleText = parent.FindName(tabData[2] + "_extra");
                        if (consoleText is TextBlock)
                        {
                            ((TextBlock)consoleText).Text = "";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a reply without the expected members, shows ERROR instead
                // of a count.
                this.viewers.Content = "ERROR";

                Object consoleText = parent.FindName(tabData[2] + "_extra");
                if (consoleText is TextBlock)
                {
                    ((TextBlock)consoleText).Text = "";
                }
            }
        }
        #endregion

        #region API Calls
        /// <summary>
        /// Exchanges the request token in the password box for an access grant, from which callers
        /// read access_token. The hash field is the Base64 of the UTF-8 bytes of the app ID
        /// followed by the secret.
        /// </summary>
        private dynamic getToken()
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/oauth/exchange");
            string send = "request_token=" + password.Password + "&app_token=" + clientID + "&hash=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientID + clientSecret));

            byte[] byteArray = Encoding.UTF8.GetBytes(send);

            webReq.Method = "POST";
            webReq.ContentType = "application/x-www-form-urlencoded";
            webReq.ContentLength = byteArray.Length;
            webReq.Timeout = 5000;

            try
            {
                // The body must be written and its stream closed before GetResponse sends the
                // request.
                using (Stream dataStream = webReq.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject(r.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                // Null tells both login branches to clear and disable the password box.
                System.Windows.MessageBox.Show("Unable to retrieve access token:\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks up the account that owns the access token in the password box; callers take
        /// user_name from the reply.
        /// </summary>
        private dynamic getUser()
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/userfromtoken/" + password.Password);
            webReq.Timeout = 5000;

            try
            {
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject(r.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                System.Windows.MessageBox.Show("Could not retrieve user information:\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Blocking fetch of the channel's live-stream record. updateChannel uses it, and
        /// save_Click uses it as the base object it modifies.
        /// </summary>
        private dynamic getChannel()
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/media/live/" + Uri.EscapeDataString(this.username.Text));
            webReq.Timeout = 5000;

            try
            {
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    return JsonConvert.DeserializeObject(r.ReadToEnd());
                }
            }
            catch (WebException ex)
            {
                System.Windows.MessageBox.Show("Could not retrieve channel information:\n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Searches games by the combo text and returns the category whose name equals that text,
        /// so save_Click can read its category_id. Null means no match or a failed request, after a
        /// message has been shown.
        /// </summary>
        private dynamic getGame() // Get ID
        {
            HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/games?q=" + Uri.EscapeDataString(this.game.Text));
            webReq.Timeout = 5000;

            try
            {
                using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                using (StreamReader r = new StreamReader(webResp.GetResponseStream()))
                {
                    // Find the ID of the game we are looking for
                    dynamic array = JsonConvert.DeserializeObject(r.ReadToEnd());
                    foreach (dynamic item in array.categories)
                    {
                        if (item.category_name == this.game.Text)
                        {
                            // On an exact match, the combo list is updated and re-sorted before
                            // the category is returned.
                            Generic.UpdateCombo(this.game, this.games, null);
                            Generic.ReorderCombo(this.game, this.games);
                            return item; // Return entire item for ID
                        }
                    }
                    System.Windows.MessageBox.Show("Could not retrieve game information. Incorrect spelling?");
                    return null;
                }
            }
            catch (WebException ex)
            {
                System.Windows.MessageBox.Show("Could not retrieve game information\n" + ex.Message);
                return null;
            }
        }
        #endregion

        #region Controls
        private void games_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            updateGames();
        }

        private void refresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            updateChannel();
        }

        private void save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both lookups run, each showing its own message on failure, before anything is sent.
            dynamic ch = getChannel();
            dynamic g = getGame();

            if ((ch != null) && (g != null)) // Avoid rejected updates
            {
                // The access token goes in the query string of the update address.
                HttpWebRequest webReq = (HttpWebRequest)HttpWebRequest.Create("https://api.hitbox.tv/media/live/" + Uri.EscapeDataString(this.username.Text) + "/list?nocache=true&authToken=" + this.password.Password);

                // Fill binary
                ch.livestream[0].media_status = this.status.Text;
                // Only the title and category change; every other field of the fetched record is
                // sent back unchanged.
                ch.livestream[0].media_category_id = g.category_id;

                // ToString on the parsed JSON object produces its JSON text.
                byte[] data = Encoding.UTF8.GetBytes(ch.ToString());

                webReq.Method = "PUT";
                webReq.ContentType = "application/json";
                webReq.ContentLength = data.Length;
                webReq.Timeout = 5000;

                try
                {
                    using (Stream stream = webReq.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                        using (HttpWebResponse webResp = (HttpWebResponse)webReq.GetResponse())
                        {
                            // Clearing the gradient set by textBox_Changed marks the edits as
                            // saved.
                            saveButton.ClearValue(System.Windows.Controls.Button.BackgroundProperty);
                        }
                    }
                }
                catch (WebException ex)
                {
                    System.Windows.MessageBox.Show("Unable to update channel information:\n" + ex.Message);
                }
            }
        }

        private void defaults_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each defaults menu item's Tag is a key of fields and its Header is the dialog title.
            // A Tag outside those keys throws on lookup.
            MenuItem menuItem = (MenuItem)sender;
            FieldEdit fieldEdit = new FieldEdit(menuItem.Header.ToString(), fields[menuItem.Tag.ToString()]);
            fieldEdit.Owner = parent;

            if ((bool)fieldEdit.ShowDialog())
            {
                // The edited dictionary replaces the entry only when the dialog is accepted.
                this.fields[menuItem.Tag.ToString()] = fieldEdit.field;
            }
        }

        private void database_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The Tag format is database;field name, with an optional third part. For example,
            // "game;games" picks the game combo and the games list, and a third part names a
            // different combo.
            string[] database = ((MenuItem)sender).Tag.ToString().Split(';');
            ComboBox control = this.FindName((database.Length > 2 ? database[2] : database[0])) as ComboBox;

            // GetField without binding flags finds only public instance fields, which is why games
            // is public.
            ObservableCollection<string> list = (ObservableCollection<string>)this.GetType().GetField(database[1]).GetValue(this);
            DataEdit dataEdit = new DataEdit(database[1], list);
            dataEdit.Owner = parent;

            // Game
            if ((bool)dataEdit.ShowDialog())
            {
                // The text is saved before ReplaceCombo and written back after it, so the chosen
                // game stays in the box.
                string game = control.Text;
                Generic.ReplaceCombo(control, list, dataEdit.result);
                control.Text = game;

                // The edited list is saved straight away, under the database name from the Tag.
                Generic.ExportCombo(tabData[2], database[0], control);
            }
        }

        private void advert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            runAdvert();
        }

        private void adLength_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RadioButton button = sender as RadioButton;
            // Each radio button's Tag holds the break length as a whole number.
            adLength = Int32.Parse(button.Tag.ToString());
        }
        #endregion

        #region Concatenating Fields
        /// <summary>
        /// Appends the text of a TextBox or ComboBox named field, taken from the control registered
        /// as name plus "_control", to the status. A space is added only when both sides are
        /// non-empty: "Live" and "Finals" give "Live Finals", and an empty status gives "Finals".
        /// Other control types change nothing.
        /// </summary>
        private void status_Copy(string name, string field)
        {
            Object copy = ((Control)parent.FindName(name + "_control")).FindName(field);
            string text = "";

            if (copy is TextBox || copy is ComboBox)
            {
                if (copy is TextBox) { text = ((TextBox)copy).Text.ToString(); }
                else { text = ((ComboBox)copy).Text.ToString(); }

                if (this.status.Text.Length > 0 && text.Length > 0)
                {
                    this.status.Text += " ";
                }

                this.status.Text += text;
            }
        }

        private void text_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Build Menu
            System.Windows.Controls.ItemCollection tabItems = parent.tabControl.Items;
            // Rebuilt on each click so the entries show the text tabs' current values.
            ContextMenu context = new ContextMenu();
            // Local count of text tabs, separate from the refresh counter field.
            int counter = 0;

            foreach (TabItem tabItem in tabItems)
            {
                // Tab Tags are arrays with title at [0], type at [1] and id at [2]. Only tabs of
                // type "text" are listed.
                string[] tab = tabItem.Tag as string[];
                if (tab[1] == "text")
                {
                    counter++;
                    // Each text tab's control is found with the same name-plus-"_control" pattern
                    // the constructor uses, and must hold the combos text1 to text4.
                    Control control = (Control)parent.FindName(tab[2] + "_control");
                    ComboBox cb1 = (ComboBox)control.FindName("text1");
                    ComboBox cb2 = (ComboBox)control.FindName("text2");
                    ComboBox cb3 = (ComboBox)control.FindName("text3");
                    ComboBox cb4 = (ComboBox)control.FindName("text4");

                    MenuItem m1 = new MenuItem();
                    MenuItem m2 = new MenuItem();
                    MenuItem m3 = new MenuItem();
                    MenuItem m4 = new MenuItem();
                    MenuItem m5 = new MenuItem();

                    m1.Header = tab[0];
                    m2.Header = cb1.Text.ToString();
                    m3.Header = cb2.Text.ToString();
                    m4.Header = cb3.Text.ToString();
                    m5.Header = cb4.Text.ToString();

                    // tab is declared inside the loop, so each lambda keeps its own tab's id.
                    m2.Click += (s, ei) => { status_Copy(tab[2], "text1"); };
                    m3.Click += (s, ei) => { status_Copy(tab[2], "text2"); };
                    m4.Click += (s, ei) => { status_Copy(tab[2], "text3"); };
                    m5.Click += (s, ei) => { status_Copy(tab[2], "text4"); };

                    m1.Items.Add(m2);
                    m1.Items.Add(m3);
                    m1.Items.Add(m4);
                    m1.Items.Add(m5);
                    context.Items.Add(m1);
                }
            }

            // With no text tabs, a single placeholder item keeps the menu from opening empty.
            if (counter == 0)
            {
                MenuItem m1 = new MenuItem();
                m1.Header = "No tabs found.";
                context.Items.Add(m1);
            }

            // The menu opens at this control straight away and is then attached to the button.
            context.PlacementTarget = this;
            context.IsOpen = true;
            textButton.ContextMenu = context;
        }
        #endregion
    };
}
