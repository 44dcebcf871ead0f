/*
 * Shows what a chosen music source is playing and publishes it as formatted text. A one-second
 * timer counts down and calls updateMusic, which reads song, artist, album and state from a
 * desktop player's window title, from a player's child window texts, or from the Last.fm or
 * Nightbot web APIs. The results go into shared fields together with a failure flag. updateOutput
 * then fills the user's template with those fields and, only when the last read worked, writes the
 * data through Generic. The service, extra text and template are loaded from input\<tab>\music.xml
 * at construction and written back by data_Export.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using System.ComponentModel;

namespace Scoreboard_Assistant
{
    public partial class Music : UserControl, IGetList
    {
        private MainWindow parent;
        /// <summary>
        /// Index 2 is the tab's name and the folder under input\, and index 3 is the auto-backup
        /// flag stored as "true" or "false".
        /// </summary>
        private string[] tabData;
        private string serviceID;

        delegate bool WindowEnumDelegate(IntPtr hwnd, int lParam);
        [DllImport("user32.dll")]
        static extern int EnumChildWindows(IntPtr hwnd, WindowEnumDelegate del, int lParam);
        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hwnd, StringBuilder bld, int size);

        /// <summary>
        /// Per-field settings keyed by output name: loaded by Generic.ImportField, passed to every
        /// OutputData call, saved by ExportField and replaced through the FieldEdit dialog.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>()
        {
            { "status", new Dictionary<string, string>() },
            { "song", new Dictionary<string, string>() },
            { "artist", new Dictionary<string, string>() },
            { "album", new Dictionary<string, string>() },
            { "state", new Dictionary<string, string>() }
        };

        /// <summary>
        /// Values from the last read; only Nightbot fills song2 and artist2, with the next queued
        /// song.
        /// </summary>
        string song = "", song2 = "", artist = "", artist2 = "", album = "", state = "";
        /// <summary>
        /// Starts true so that nothing is written before a read succeeds.
        /// </summary>
        bool failure = true;
        /// <summary>
        /// counter is the countdown shown each second and update is the polling period: 5 for
        /// desktop players, 10 for online services.
        /// </summary>
        int counter = 5, update = 5;
        DispatcherTimer dispatch = new DispatcherTimer();

        public Music(MainWindow mainWindow, string[] tabInfo)
        {
            InitializeComponent();
            parent = mainWindow;
            tabData = tabInfo;
            parent.RegisterName(tabData[2] + "_control", this);
            autoBackup.IsChecked = (tabData[3] == "true") ? true : false;

            // DispatcherTimer ticks on the UI thread, so no tick can run before this constructor
            // finishes and the config below is loaded.
            dispatch.Interval = TimeSpan.FromSeconds(1);
            dispatch.Tick += updateTimer;
            dispatch.Start();

            Generic.ImportField(tabData[2], "status", fields["status"]);
            Generic.ImportField(tabData[2], "song", fields["song"]);
            Generic.ImportField(tabData[2], "artist", fields["artist"]);
            Generic.ImportField(tabData[2], "album", fields["album"]);
            Generic.ImportField(tabData[2], "state", fields["state"]);

            // A missing or unreadable music.xml is ignored, leaving serviceID null and the text
            // boxes at their defaults.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load("input\\" + tabData[2] + "\\music.xml");
                serviceID = Generic.getNodeText(doc, "music/service");
                extra.Text = Generic.getNodeText(doc, "music/extra");
                output.Text = Generic.getNodeText(doc, "music/output");
            }
            catch (Exception) { }

            // Selects the combo entry whose Tag equals the saved service id; if none matches, the
            // selection is left as it was.
            for (int i = 0; i < service.Items.Count; i++)
            {
                if (((ComboBoxItem)service.Items[i]).Tag.ToString() == serviceID)
                {
                    service.SelectedIndex = i;
                }
            }
        }

        public List<string[]> getList()
        {
            List<string[]> fieldList = new List<string[]>();

            Generic.OutputData(fieldList, tabData[2], "status", status.Content.ToString(), fields["status"]);
            // Current and next values are joined with " || ", so with no next song the output is,
            // for example, "Title || ".
            Generic.OutputData(fieldList, tabData[2], "song", song + " || " + song2, fields["song"]);
            Generic.OutputData(fieldList, tabData[2], "artist", artist + " || " + artist2, fields["artist"]);
            Generic.OutputData(fieldList, tabData[2], "album", album, fields["album"]);
            Generic.OutputData(fieldList, tabData[2], "state", state, fields["state"]);

            // Added without OutputData, so the visibility flag gets no per-field settings.
            fieldList.Add(new[] { "visible", visible.IsChecked ? "true" : "false" });

            return fieldList;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            updateOutput();
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            // The timer is stopped only if Generic.RemoveClick reports that the tab was removed.
            if (Generic.RemoveClick(parent.tabControl))
            {
                dispatch.Stop();
                dispatch = null;
            }
        }

        private void writeData()
        {
            List<string[]> list = getList();
            Generic.OutputXml(list, tabData[2]);
            Generic.OutputWss(list, tabData[2]);

            // Clears the highlight that textBox_Changed sets, which marks the template as saved.
            saveButton.ClearValue(Control.BackgroundProperty);
        }

        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Runs for both states of the checkbox, so the export on window close is hooked up or
            // unhooked to match.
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

            // Puts the changed array back on the matching TabItem's Tag, so the tab carries the
            // new auto-backup flag.
            object tabItem = parent.FindName(tabData[2]);
            if (tabItem is TabItem)
            {
                ((TabItem)tabItem).Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        private void data_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Saves the per-field settings and then this tab's music.xml, creating input\&lt;tab&gt;
        /// first if needed; a write error shows a message instead of throwing.
        /// </summary>
        private void data_Export()
        {
            Generic.ExportField(tabData[2], "status", fields["status"]);
            Generic.ExportField(tabData[2], "song", fields["song"]);
            Generic.ExportField(tabData[2], "artist", fields["artist"]);
            Generic.ExportField(tabData[2], "album", fields["album"]);
            Generic.ExportField(tabData[2], "state", fields["state"]);

            try
            {
                if (!Directory.Exists("input\\" + tabData[2]))
                {
                    Directory.CreateDirectory("input\\" + tabData[2]);
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\music.xml", settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("music");
                    writer.WriteElementString("service", serviceID);
                    writer.WriteElementString("extra", extra.Text);
                    writer.WriteElementString("output", output.Text);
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
        /// With counter and update both 5, the ticks show 5, 4, 3, 2, 1. After the fifth tick
        /// counter is 0, 0 % 5 == 0, and updateMusic runs. Its updateOutput call sets counter back
        /// to update, so a poll happens every update seconds.
        /// </summary>
        private void updateTimer(object sender, EventArgs e)
        {
            timer.Text = "- " + counter + " -";
            counter--;
            if (counter % update == 0)
            {
                updateMusic();
            }
        }
        
        private void updateMusic()
        {
            // foregroundUpdate picks the polling period and onlineUpdate decides whether grid
            // column 2 is shown.
            bool foregroundUpdate = true;
            bool onlineUpdate = false;
            switch (serviceID)
            {
                case "aimp3":
                    processWindowTitle("aimp3", @"(.*?) - (.*)", 2, 1, 0, 0);  // Artist, song
                    break;
                case "foobar":
                    // Group 3 is the song, 1 the artist and 2 the album; "Band - [Record #03]
                    // Track" gives song "Track", artist "Band" and album "Record".
                    processWindowTitle("foobar2000", @"(.*?) - \[(.*?) #\d+?\] ([^/[]*)", 3, 1, 2, 0);  // Artist, album, track number, song (optional)
                    break;
                case "monkey":
                    processWindowTitle("mediamonkey", @"\d\. (.*?) - (.*?) - MediaMonkey", 2, 1, 0, 0);  // Track number, artist, song
                    break;
                case "musicbee":
                    processWindowTitle("musicbee", @"(.*?) - (.*?) - MusicBee", 2, 1, 0, 0);  // Artist, song
                    break;
                case "spotify":
                    // The first separator is a hyphen and is skipped along with the text before
                    // it; the second separator is an en dash, not a hyphen.
                    processWindowTitle("spotify", @".*? - (.*?) – (.*)", 2, 1, 0, 0);  // Artist, song
                    break;
                case "tomahawk":
                    // The order is reversed here: group 1 is the song and group 2 the artist.
                    processWindowTitle("tomahawk", @"(.*?) by (.*?) - Tomahawk", 1, 2, 0, 0);  // Song, artist
                    break;
                case "vlc":
                    processWindowTitle("vlc", @"(.*?) - (.*?) - VLC", 2, 1, 0, 0);  // Artist, song
                    break;
                case "winamp":
                    processWindowTitle("winamp", @"\d\. (.*?) - (.*?) - Winamp", 2, 1, 0, 0);  // Track number, artist, song
                    break;
                case "mpc-hc":
                    // The numbers are positions in the list of non-empty child window texts: song
                    // from 9, artist from 11, no album, and state from 1.
                    processWindowChildren("mpc-hc", 9, 11, 0, 1); // Play state, song
                    break;
                case "mpc-hc64":
                    processWindowChildren("mpc-hc64", 9, 11, 0, 1); // Play state, song
                    break;
                case "lastfm":
                    processLastFm();
                    foregroundUpdate = false;
                    onlineUpdate = true;
                    break;
                case "nightbot":
                    processNightbot();
                    foregroundUpdate = false;
                    onlineUpdate = true;
                    break;
            }

            // An unknown or null serviceID matches no case, so failure and the values stay as they
            // were.
            update = foregroundUpdate ? 5 : 10;
            musicGrid.ColumnDefinitions[2].Width = new GridLength(onlineUpdate ? 100 : 0);
            // For the online services this runs before their request finishes, because an async
            // void method returns at its first await; they call updateOutput again when the data
            // arrives.
            updateOutput();
        }

        private void updateOutput()
        {
            // The countdown restarts even after a failure, so retries follow the same period.
            counter = update;
            if (!failure)
            {
                // Each placeholder is replaced by its value: a template "{artist} - {song}" with
                // artist "A" and song "B" gives "A - B".
                status.Content = output.Text.Replace("{song}", song).Replace("{song2}", song2).Replace("{artist}", artist).Replace("{artist2}", artist2).Replace("{album}", album).Replace("{state}", state);

                writeData();
            }
        }

        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            // Only previews the template on screen; nothing is written until save or the next
            // successful poll.
            status.Content = output.Text.Replace("{song}", song).Replace("{song2}", song2).Replace("{artist}", artist).Replace("{artist2}", artist2).Replace("{album}", album).Replace("{state}", state);
            saveButton.Background = Generic.gradient;
        }

        private void service_Changed(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            // Polls the new service at once; the choice reaches disk only when data_Export runs.
            serviceID = ((ComboBoxItem)combo.SelectedItem).Tag.ToString();
            updateMusic();
        }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = (MenuItem)sender;
            // The menu item's Tag picks which field's settings to edit and its Header is the
            // dialog title; they are replaced only if the dialog returns true.
            FieldEdit fieldWindow = new FieldEdit(menu.Header.ToString(), fields[menu.Tag.ToString()]);
            fieldWindow.Owner = parent;
            if (fieldWindow.ShowDialog() == true)
            {
                fields[menu.Tag.ToString()] = fieldWindow.field;
            }
        }

        private void processWindowTitle(string processName, string regex, int songID = 0, int artistID = 0, int albumID = 0, int stateID = 0)
        {
            try
            {
                // First() throws when no process has this name, which the catch turns into a
                // failure; with several matches, only the first is read.
                Process process = Process.GetProcessesByName(processName).First();
                IntPtr ptr = process.MainWindowHandle;
                StringBuilder str = new StringBuilder(256);
                // The 256-character buffer holds the terminator, so titles are cut at 255
                // characters.
                GetWindowText(ptr, str, 256);

                Regex rgx = new Regex(regex);
                Match m = rgx.Match(str.ToString());
                // An id of 0 clears the value. If the title does not match, Groups[n] returns an
                // empty group, so the values become empty strings while failure is still set to
                // false.
                song = songID > 0 ? m.Groups[songID].ToString().Trim() : "";
                artist = artistID > 0 ? m.Groups[artistID].ToString().Trim() : "";
                album = albumID > 0 ? m.Groups[albumID].ToString().Trim() : "";
                state = stateID > 0 ? m.Groups[stateID].ToString().Trim() : "";

                failure = false;
            }
            catch (Exception)
            {
                failure = true;
                status.Content = "Could not retrieve data from application: " + processName + ".exe";
            }
        }

        private void processWindowChildren(string processName, int songID = 0, int artistID = 0, int albumID = 0, int stateID = 0)
        {
            try
            {
                Process process = Process.GetProcessesByName(processName).First();
                IntPtr ptr = process.MainWindowHandle;
                List<string> data = new List<string>();
                // The callback runs synchronously for each child window, keeping the non-empty
                // texts in enumeration order; returning true continues the enumeration.
                EnumChildWindows(ptr, delegate (IntPtr hwnd, int param)
                {
                    StringBuilder stringBuilder = new StringBuilder(256);
                    GetWindowText(hwnd, stringBuilder, 256);
                    string text = stringBuilder.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        data.Add(text);
                    }
                    return true;
                }, 0);
                
                // An id past the end of the list throws ArgumentOutOfRangeException, which is
                // caught as a failure.
                song = songID > 0 ? data[songID] : "";
                artist = artistID > 0 ? data[artistID] : "";
                album = albumID > 0 ? data[albumID] : "";
                state = stateID > 0 ? data[stateID] : "";

                failure = false;
            }
            catch (Exception)
            {
                failure = true;
                status.Content = "Could not retrieve data from application: " + processName + ".exe";
            }
        }

        /// <summary>
        /// Asks for the most recent track of the user named in the extra field. The await resumes
        /// on the UI thread, so status and the fields can be set directly.
        /// </summary>
        private async void processLastFm()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://ws.audioscrobbler.com/2.0/?method=user.getrecenttracks&format=json&limit=1&api_key=YOUR_LASTFM_API_KEY&user=" + extra.Text);
            request.Timeout = 5000;

            try
            {
                using (var response = await request.GetResponseAsync())
                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    dynamic json = JsonConvert.DeserializeObject(stream.ReadToEnd());
                    // track may be an array or a single object; for an array the first entry is
                    // used.
                    if (json.recenttracks.track is Newtonsoft.Json.Linq.JArray)
                    {
                        song = json.recenttracks.track[0].name.ToString();
                        artist = json.recenttracks.track[0].artist["#text"].ToString();
                        album = json.recenttracks.track[0].album["#text"].ToString();
                    }
                    else
                    {
                        song = json.recenttracks.track.name.ToString();
                        artist = json.recenttracks.track.artist["#text"].ToString();
                        album = json.recenttracks.track.album["#text"].ToString();
                    }
                }

                failure = false;
                updateOutput();
            }
            catch (WebException ex)
            {
                failure = true;
                status.Content = "Last.FM Error: " + ex.Message;
            }
            catch (Exception)
            {
                failure = true;
                status.Content = "Last.FM Error: Please enter your Last.FM username in the extra data field";
            }
        }

        private async void processNightbot()
        {
            // The extra field holds the channel name. The next song is requested as well, to fill
            // song2 and artist2.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://www.nightbot.tv/currentsong/" + extra.Text + "?json=true&next=true");
            request.Timeout = 5000;

            try
            {
                using (var response = await request.GetResponseAsync())
                using (StreamReader stream = new StreamReader(response.GetResponseStream()))
                {
                    dynamic json = JsonConvert.DeserializeObject(stream.ReadToEnd());

                    song = json.currentsong.name.ToString();
                    // artist holds the name of whoever requested the song, not a performer.
                    artist = json.currentsong.requestedby.ToString();

                    // If the JSON has no next song, this access throws and the read counts as a
                    // failure.
                    song2 = json.nextsong.name.ToString();
                    artist2 = json.nextsong.requestedby.ToString();
                }

                failure = false;
                updateOutput();
            }
            catch (WebException ex)
            {
                failure = true;
                status.Content = "Nightbot Error: " + ex.Message;
            }
            catch (Exception)
            {
                failure = true;
                status.Content = "Nightbot Error: Please enter your Nightbot.TV username in the extra data field";
            }
        }
    }
}
