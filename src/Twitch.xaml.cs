/*
 * Connects one tab to a Twitch channel: it signs in through a browser code exchange, shows and
 * edits the channel's title and game, tracks follower and viewer counts, and can run commercial
 * breaks. Once updateChannel succeeds, a one-second DispatcherTimer drives updateTimer, which
 * refreshes the stream figures every update seconds, writes getList to the XML and WSS outputs and
 * counts time since the last break. Every API call goes through apiRequest, which adds the client
 * id and the stored token. The channel id, name, token and break interval persist in twitch.xml in
 * the tab's folder, written by data_Export and read by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Newtonsoft.Json;


namespace Scoreboard_Assistant
{
	public partial class Twitch : UserControl, IGetList
	{
		private MainWindow parent;
		private string[] tabData;
		/// <summary>
		/// Sent as the Client-Id header of every API call and, with clientSecret, when a sign-in
		/// code is exchanged; redirectURI has to be the same in the sign-in address and in the
		/// exchange.
		/// </summary>
		private string clientID     = "YOUR_CLIENT_ID";
		private string clientSecret = "YOUR_CLIENT_SECRET";
		private string redirectURI  = "http://localhost";
		/// <summary>
		/// Filled by updateChannel from the signed-in user's id; every channel, stream, follower
		/// and commercial request is keyed by it.
		/// </summary>
		private string channelID = "";
		/// <summary>
		/// Break length index set by the Ads menu radio buttons; runAdvert multiplies it by 30
		/// seconds.
		/// </summary>
		private int adLength = 1;
		/// <summary>
		/// Seconds left until the next stream refresh, counted down by updateTimer and reset to
		/// update by updateStream.
		/// </summary>
		private int counter;
		// Seconds since the last break; negative during the lockout after one, -9999 while the
		// channel cannot run commercials.
		private int counterA = -9999;
		/// <summary>
		/// Seconds between stream refreshes.
		/// </summary>
		private int update = 30;
		/// <summary>
		/// Highest viewer count seen, which record shows.
		/// </summary>
		private int session;
		/// <summary>
		/// Ticks once a second; started by updateChannel and stopped on logout, on a failed channel
		/// lookup and on removal.
		/// </summary>
		private DispatcherTimer dispatch = new DispatcherTimer();
		/// <summary>
		/// Public because database_Click finds it by name through reflection.
		/// </summary>
		public ObservableCollection<string> games = new ObservableCollection<string>();
		private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
		{
			{ "status", new Dictionary<string, string>() },
			{ "game", new Dictionary<string, string>() },
			{ "follows", new Dictionary<string, string>() },
			{ "viewers", new Dictionary<string, string>() },
			{ "record", new Dictionary<string, string>() }
		};

		public Twitch(MainWindow mainWindow, string[] tabInfo)
		{
			InitializeComponent();
			parent = mainWindow;
			tabData = tabInfo;
			parent.RegisterName(tabData[2] + "_control", this);
			autoBackup.IsChecked = tabData[3] == "true";
			Generic.ImportCombo(tabData[2], "game", game, games);
			Generic.ImportField(tabData[2], "status", fields["status"], null, label_ss);
			Generic.ImportField(tabData[2], "game", fields["game"], null, label_gg);
			Generic.ImportField(tabData[2], "follows", fields["follows"], null, label_ff);
			Generic.ImportField(tabData[2], "viewers", fields["viewers"], null, label_vv);
			Generic.ImportField(tabData[2], "record", fields["record"], null, label_rr);
			// The timer is only set up here; it starts once updateChannel has found the channel.
			dispatch.Interval = TimeSpan.FromSeconds(1);
			dispatch.Tick += new EventHandler(updateTimer);
			// load config
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load("input\\" + tabData[2] + "\\twitch.xml");
				channelID = Generic.getNodeText(doc, "twitch/channelid", "");
				username.Text = Generic.getNodeText(doc, "twitch/channel", "");
				// A stored token together with a stored channel name lets login go straight to
				// updateChannel.
				password.Password = Generic.getNodeText(doc, "twitch/token", "");
				advert_Time.Text = Generic.getNodeText(doc, "twitch/adtime", "");
			}
			catch (Exception) { }
		}

		public List<string[]> getList()
		{
			List<string[]> list = new List<string[]>();
			Generic.OutputData(list, tabData[2], "status", status.Text, fields["status"]);
			Generic.OutputData(list, tabData[2], "game", game.Text, fields["game"]);
			// follows, viewers and record are labels filled by updateStream, so their shown text
			// is what gets written.
			Generic.OutputData(list, tabData[2], "follows", follows.Content.ToString(), fields["follows"]);
			Generic.OutputData(list, tabData[2], "viewers", viewers.Content.ToString(), fields["viewers"]);
			Generic.OutputData(list, tabData[2], "record", record.Content.ToString(), fields["record"]);
			list.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });
			return list;
		}

		private void login_Click(object sender, RoutedEventArgs e)
		{
			// Both fields empty starts the browser sign-in, whose result is a one-time code. A
			// token with no channel is taken as a code still to exchange. A channel name means a
			// token is already stored.
			if (username.Text == "" && password.Password == "")
			{
				Browser web = new Browser(new Uri("https://id.twitch.tv/oauth2/authorize?response_type=code&client_id=" + clientID + "&redirect_uri=" + redirectURI + "&scope=channel:manage:broadcast+channel:edit:commercial+moderator:read:followers"), 750, 550);
				// The password box is enabled so it can hold the code and then the token; it is
				// disabled again if the exchange fails.
				password.IsEnabled = true;
				if (web.ShowDialog() == true)
				{
					// getToken reads the code from the password box, which then takes the token.
					password.Password = web.result;
					dynamic result = getToken();
					if (result != null) {
						// The token replaces the code in the box, and apiRequest sends it with
						// every later call.
						password.Password = result.access_token;
						updateChannel();
					}
					else {
						password.Password = "";
						password.IsEnabled = false;
					}
				}
			}
			else if (username.Text == "")
			{
				// This try also catches failures that getToken does not handle itself, since
				// getToken turns only a WebException into null.
				try
				{
					dynamic result = getToken();
					if (result != null)
					{
						password.Password = result.access_token;
						updateChannel();
					}
					else
					{
						password.Password = "";
						password.IsEnabled = false;
					}
				}
				catch (Exception error)
				{
					MessageBox.Show("Could not retrieve access grant:\n" + error.Message);
				}
			}
			else
			{
				updateChannel();
			}
		}

		private void logout_Click(object sender, RoutedEventArgs e)
		{
			// Logout deletes the saved config, so the token is gone from disk as well as from the
			// boxes.
			if (File.Exists("input\\" + tabData[2] + "\\twitch.xml")) {
				File.Delete("input\\" + tabData[2] + "\\twitch.xml");
			}
			channelID = "";
			username.Text = "";
			password.Password = "";
			username.IsEnabled = true;
			// The main window's element named after the tab plus "_extra", which updateStream
			// fills with the viewer count, is cleared when it exists.
			if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
				(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = "";
			}
			grid_login.Visibility = Visibility.Visible;
			grid_logout.Visibility = Visibility.Collapsed;
			// Stopping the timer ends the refreshes and the break clock until the next login.
			dispatch.Stop();
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			// The timer is stopped and released only when Generic.RemoveClick returns true;
			// otherwise it keeps ticking.
			if (Generic.RemoveClick(parent.tabControl))
			{
				dispatch.Stop();
				dispatch = null;
			}
		}

		private void auto_Checked(object sender, RoutedEventArgs e)
		{
			if (autoBackup.IsChecked)
			{
				// While ticked, data_Export also runs when the main window closes; unticking
				// detaches it, and the flag is kept in tabData[3].
				parent.Closing += data_Closing;
				tabData[3] = "true";
			}
			else
			{
				parent.Closing -= data_Closing;
				tabData[3] = "false";
			}
			if (parent.FindName(tabData[2]) is TabItem) {
				(parent.FindName(tabData[2]) as TabItem).Tag = tabData;
			}
		}

		private void data_Click(object sender, RoutedEventArgs e)
		{
			data_Export();
		}

		private void data_Closing(object sender, CancelEventArgs e)
		{
			data_Export();
		}

		private void data_Export()
		{
			// The games list and each field's settings are stored through Generic; the login
			// details go to twitch.xml below.
			Generic.ExportCombo(tabData[2], "game", game);
			Generic.ExportField(tabData[2], "status", fields["status"]);
			Generic.ExportField(tabData[2], "game", fields["game"]);
			Generic.ExportField(tabData[2], "follows", fields["follows"]);
			Generic.ExportField(tabData[2], "viewers", fields["viewers"]);
			Generic.ExportField(tabData[2], "record", fields["record"]);
			try
			{
				if (!Directory.Exists("input\\" + tabData[2])) {
					Directory.CreateDirectory("input\\" + tabData[2]);
				}
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";
				// The element names match the paths the constructor reads, so a saved config loads
				// on the next start.
				using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\twitch.xml", settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("twitch");
					writer.WriteElementString("channelid", channelID);
					writer.WriteElementString("channel", username.Text);
					writer.WriteElementString("token", password.Password);
					// adtime is written from the control's Value, while the constructor restores
					// it through Text.
					writer.WriteElementString("adtime", advert_Time.Value.ToString());
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception) {
				MessageBox.Show("Unable to write config. Check file/directory permissions.");
			}
		}

		private void updateTimer(object sender, EventArgs e)
		{
			// The number shown is the value before this tick's decrement.
			timer.Text = "- " + counter + " -";
			counter--;
			// With update at 30 and counter set to 30 by updateStream, the display runs from 30
			// down to 1, and the tick that brings counter to 0 refreshes and resets it, so a
			// refresh comes every 30 ticks.
			if (counter % update == 0) {
				updateStream();
				List<string[]> list = getList();
				// updateStream returns at its first unfinished await, so the outputs written here
				// carry the counts from the previous refresh.
				Generic.OutputXml(list, tabData[2], null);
				Generic.OutputWss(list, tabData[2]);
			}
			// Automatic breaks run on a whole minute once advert_Time minutes have passed since
			// the last one.
			if (counterA % 60 == 0 && counterA >= (advert_Time.Value * 60) && advert_Auto.IsChecked)
			{
				// With advert_Time at 20 the check first passes at counterA 1200; runAdvert sets
				// -600 and this tick's increment makes it -599. If the request fails, counterA
				// keeps rising and the next try comes at 1260. -9999 never passes, since -9999 %
				// 60 is -39.
				runAdvert();
			}
			// A break sets -600, a lockout with the button disabled; at 0 the clock jumps to 600,
			// the time since the break.
			if (counterA != -9999)
			{
				counterA++;
				if (counterA == 0) {
					counterA = 600;
				}
				TimeSpan span = TimeSpan.FromSeconds(counterA);
				// The break button is enabled only outside the lockout.
				adButton.IsEnabled = counterA >= 0;
				// From one hour on the hours are shown, so 3725 seconds reads 1:02:05; below that,
				// 125 seconds reads "- 02:05 -".
				if (counterA >= 3600) {
					timerA.Text = span.ToString("h\\:mm\\:ss");
				}
				else {
					timerA.Text = "- " + span.ToString("mm\\:ss") + " -";
				}
			}
		}

		private void textBox_Changed(object sender, RoutedEventArgs e)
		{
			saveButton.Background = Generic.gradient;
			// Any edit marks the channel update unsaved and rebuilds the preview line from the
			// title and the channel's page address.
			statusX.Text = status.Text.ToString() + " https://www.twitch.tv/" + username.Text.ToString();
		}

		/// <summary>
		/// A request to Twitch's API carrying the application's id and the user's token, with an
		/// optional JSON body.
		/// </summary>
		private HttpWebRequest apiRequest(string url, string method = "GET", object body = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.Headers.Add("Client-Id", clientID);
			request.Headers.Add("Authorization", "Bearer " + password.Password);
			request.Timeout = 5000;
			if (body != null)
			{
				byte[] dataBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
				request.ContentType = "application/json";
				// The length is set before the request stream is opened, since HttpWebRequest does
				// not allow changing it once writing has begun; the body is sent here, so callers
				// only need GetResponse.
				request.ContentLength = dataBytes.Length;
				using (var stream = request.GetRequestStream()) {
					stream.Write(dataBytes, 0, dataBytes.Length);
				}
			}
			return request;
		}

		/// <summary>
		/// Reads the whole reply as text and parses it into a dynamic JSON object; the caller owns
		/// the response and disposes it.
		/// </summary>
		private static dynamic readJson(WebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return JsonConvert.DeserializeObject(reader.ReadToEnd());
			}
		}

		private dynamic apiGet(string url)
		{
			// The response is disposed once its JSON has been read.
			using (WebResponse response = apiRequest(url).GetResponse())
			{
				return readJson(response);
			}
		}

		private void runAdvert()
		{
			// adLength is the 1 to 6 index from the Ads menu, in steps of 30 seconds.
			try {
				// The lockout starts only when the request succeeds; a refused request leaves
				// counterA and the button as they were. For example, adLength 2 asks for a
				// 60-second break.
				using (WebResponse response = apiRequest("https://api.twitch.tv/helix/channels/commercial", "POST",
					new { broadcaster_id = channelID, length = 30 * adLength }).GetResponse()) {
					counterA = -600;
				}
			}
			catch (WebException error) {
				MessageBox.Show("Unable to run commercial at this time:\n" + error.Message);
			}
		}

		private void updateGames()
		{
			try
			{
				// One request for the 100 most-watched games; each name is passed to
				// Generic.UpdateCombo, then the list is reordered once.
				dynamic json = apiGet("https://api.twitch.tv/helix/games/top?first=100");
				foreach (dynamic data in json.data) {
					Generic.UpdateCombo(game, games, data.name.ToString());
				}
				Generic.ReorderCombo(game, games);
			}
			catch (WebException error)
			{
				MessageBox.Show("Could not retrieve games list:\n" + error.Message);
			}
		}

		private void updateChannel()
		{
			try
			{
				// The users request names no login, so it describes the account behind the token;
				// that account's id then keys the channel request.
				dynamic usr = apiGet("https://api.twitch.tv/helix/users").data[0];
				channelID = usr.id.ToString();
				dynamic chn = apiGet("https://api.twitch.tv/helix/channels?broadcaster_id=" + channelID).data[0];
				// Only partners and affiliates can run commercials.
				string type = usr.broadcaster_type.ToString();
				if (type != "partner" && type != "affiliate") {
					counterA = -9999;
					adButton.IsEnabled = false;
					timerA.Text = "- N/A -";
				}
				else if (counterA == -9999) {
					counterA = 0;
				}
				username.Text = usr.login.ToString();
				logoutText.Header = "Logout (" + username.Text + ")";
				status.Text = chn.title.ToString();
				game.Text = chn.game_name.ToString();
				logo.Source = new BitmapImage(new Uri(usr.profile_image_url.ToString()));
				// updateStream resets the countdown before the timer starts, so the first
				// automatic refresh comes update seconds later.
				updateStream();
				dispatch.Start();
				grid_login.Visibility = Visibility.Collapsed;
				grid_logout.Visibility = Visibility.Visible;
			}
			catch (Exception error)
			{
				// Any failure, including a reply whose data array is empty, signs the tab out: the
				// login details in memory are cleared and the timer is stopped.
				MessageBox.Show("Could not retrieve channel information:\n" + error.Message);
				channelID = "";
				username.Text = "";
				password.Password = "";
				if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
					(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = "";
				}
				dispatch.Stop();
				grid_login.Visibility = Visibility.Visible;
				grid_logout.Visibility = Visibility.Collapsed;
			}
		}

		private async void updateStream()
		{
			// The countdown is reset before the await so that ticks during a slow response do not
			// start a second request.
			counter = update;
			// Looked up once per call; the element may be absent, so each write below checks for
			// null.
			TextBlock extra = parent.FindName(tabData[2] + "_extra") as TextBlock;
			try
			{
				dynamic stream, followers;
				using (WebResponse response = await apiRequest("https://api.twitch.tv/helix/streams?user_id=" + channelID).GetResponseAsync()) {
					stream = readJson(response);
				}
				using (WebResponse response = await apiRequest("https://api.twitch.tv/helix/channels/followers?broadcaster_id=" + channelID).GetResponseAsync()) {
					followers = readJson(response);
				}
				// n0 groups thousands and shows no decimals in the current culture, so 12345 reads
				// 12,345 in English.
				follows.Content = string.Format("{0:n0}", followers.total);
				// An offline channel has no entry in data.
				if (stream.data.Count > 0)
				{
					int current = Convert.ToInt32(stream.data[0].viewer_count);
					viewers.Content = string.Format("{0:n0}", current);
					// session keeps the highest count seen while this tab is open.
					if (current > session) {
						session = current;
						// record copies the formatted text just shown, not the raw number.
						record.Content = viewers.Content;
					}
					if (extra != null) {
						extra.Text = " (" + viewers.Content + ")";
					}
				}
				else
				{
					viewers.Content = "Offline";
					if (extra != null) {
						extra.Text = "";
					}
				}
			}
			catch (Exception error)
			{
				// A failed refresh shows ERROR but leaves the timer running, so the next refresh
				// tries again.
				MessageBox.Show("Could not retrieve channel information:\n" + error.Message);
				viewers.Content = "ERROR";
				if (extra != null) {
					extra.Text = "";
				}
			}
		}

		private dynamic getToken()
		{
			var request = (HttpWebRequest)WebRequest.Create("https://id.twitch.tv/oauth2/token");
			// The code is read from the password box, where login_Click put it.
			string data = "client_id=" + clientID + "&client_secret=" + clientSecret + "&code=" + password.Password + "&grant_type=authorization_code&redirect_uri=" + redirectURI;
			byte[] dataBytes = Encoding.UTF8.GetBytes(data);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = dataBytes.Length;
			request.Timeout = 5000;
			try
			{
				using (Stream stream = request.GetRequestStream()) {
					stream.Write(dataBytes, 0, dataBytes.Length);
				}
				using (WebResponse response = request.GetResponse())
				{
					return readJson(response);
				}
			}
			catch (WebException error)
			{
				// Only web errors become null after a message; other errors reach the caller.
				MessageBox.Show("Unable to retrieve access token:\n" + error.Message);
				return null;
			}
		}

		private dynamic getGame()
		{
			try
			{
				// The game is looked up by the exact name typed in the box, escaped for the query
				// string.
				dynamic json = apiGet("https://api.twitch.tv/helix/games?name=" + Uri.EscapeDataString(game.Text));
				if (json.data.Count > 0)
				{
					// On a match the list is updated and reordered before the first result is
					// returned; no match gives null after a message.
					Generic.UpdateCombo(game, games, null);
					Generic.ReorderCombo(game, games);
					return json.data[0];
				}
				MessageBox.Show("Could not retrieve game information. Incorrect spelling?");
				return null;
			}
			catch (WebException error)
			{
				MessageBox.Show("Could not retrieve game information\n" + error.Message);
				return null;
			}
		}

		private void games_Click(object sender, RoutedEventArgs e)
		{
			updateGames();
		}

		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			updateChannel();
		}

		private void save_Click(object sender, RoutedEventArgs e)
		{
			// The channel takes the game's id, so the name is looked up first and the update is
			// dropped if that fails.
			dynamic gme = getGame();
			if (gme == null) {
				return;
			}
			string gameID = gme.id.ToString();
			try
			{
				// Only title and game_id are sent; the highlight clears only after the request
				// succeeds, and no output files are written here.
				using (WebResponse response = apiRequest("https://api.twitch.tv/helix/channels?broadcaster_id=" + channelID, "PATCH",
					new { title = status.Text, game_id = gameID }).GetResponse()) {
					saveButton.ClearValue(BackgroundProperty);
				}
			}
			catch (WebException error)
			{
				MessageBox.Show("Unable to update channel information:\n" + error.Message);
			}
		}

		private void defaults_Click(object sender, RoutedEventArgs e)
		{
			var button = (MenuItem)sender;
			// Only a confirmed dialog replaces the stored map, because FieldEdit edits a copy.
			FieldEdit form = new FieldEdit(button.Header.ToString(), fields[button.Tag.ToString()]);
			form.Owner = parent;
			if (form.ShowDialog() == true) {
				fields[button.Tag.ToString()] = form.field;
			}
		}

		private void database_Click(object sender, RoutedEventArgs e)
		{
			// The Tag reads "comboName;fieldName"; the field is found by reflection, so games
			// stays public.
			string[] database = ((MenuItem)sender).Tag.ToString().Split(';');
			// For a Tag of "game;games", the game box is edited against the games collection and
			// exported under "game".
			ComboBox combo = FindName(database.Length > 2 ? database[2] : database[0]) as ComboBox;
			ObservableCollection<string> list = (ObservableCollection<string>)GetType().GetField(database[1]).GetValue(this);
			DataEdit form = new DataEdit(database[1], list);
			form.Owner = parent;
			if (form.ShowDialog() == true) {
				// The box's text is kept across the list replacement and put back, then the new
				// list is saved at once.
				string text = combo.Text;
				Generic.ReplaceCombo(combo, list, form.result);
				combo.Text = text;
				Generic.ExportCombo(tabData[2], database[0], combo);
			}
		}

		private void advert_Click(object sender, RoutedEventArgs e)
		{
			runAdvert();
		}

		private void adLength_Checked(object sender, RoutedEventArgs e)
		{
			var button = sender as RadioButton;
			// The radio button's Tag holds the index as text; with 4 selected, runAdvert asks for
			// 120 seconds.
			adLength = int.Parse(button.Tag.ToString());
		}

		private void status_Copy(string name, string field)
		{
			// The source tab is found by the name it registered with "_control" added, and only a
			// TextBox or ComboBox field is copied.
			Control source = (Control)parent.FindName(name + "_control");
			object copy = source.FindName(field);
			string text = "";
			if (copy is TextBox || copy is ComboBox)
			{
				if (copy is TextBox) { text = (copy as TextBox).Text.ToString(); }
				else { text = (copy as ComboBox).Text.ToString(); }
				// A space separates the copied text from a title already there: "Finals" plus
				// "Game 3" gives "Finals Game 3"; empty text adds nothing.
				if (status.Text.Length > 0 && text.Length > 0) {
					status.Text += " ";
				}
				status.Text += text;
			}
		}

		/// <summary>
		/// Lists the current text of every text tab. A tab's Tag holds its caption at index 0,
		/// its type at 1 and its name at 2.
		/// </summary>
		private void text_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = new ContextMenu();
			// Every tab's Tag must be a string array, since tag[1] is read for each item.
			foreach (TabItem item in parent.tabControl.Items)
			{
				string[] tag = item.Tag as string[];
				if (tag[1] == "text")
				{
					Control source = (Control)parent.FindName(tag[2] + "_control");
					MenuItem primary = new MenuItem();
					primary.Header = tag[0];
					// Each text tab gets a submenu listing the current text of its four combo
					// boxes.
					foreach (string field in new string[] { "text1", "text2", "text3", "text4" })
					{
						MenuItem child = new MenuItem();
						child.Header = ((ComboBox)source.FindName(field)).Text.ToString();
						// tag and field are new variables on each pass, so every item copies from
						// its own tab and box.
						child.Click += delegate(object s, RoutedEventArgs args) { status_Copy(tag[2], field); };
						primary.Items.Add(child);
					}
					menu.Items.Add(primary);
				}
			}
			// With no text tabs the menu still opens, with a single placeholder entry.
			if (menu.Items.Count == 0)
			{
				MenuItem primary = new MenuItem();
				primary.Header = "No tabs found.";
				menu.Items.Add(primary);
			}
			menu.PlacementTarget = this;
			menu.IsOpen = true;
			// The menu is opened at this control and then attached to the button.
			textButton.ContextMenu = menu;
		}
	}
}
