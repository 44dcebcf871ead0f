/*
 * A WPF tab control that links a streaming channel account through OAuth, then edits the channel's
 * title and game and follows its live audience. Login runs through getToken and getChannel to
 * updateChannel. updateChannel fills the form and starts a one-second DispatcherTimer, whose ticks
 * poll the channel, write the field outputs and drive a commercial cooldown clock. Account and
 * token settings go to an XML file under the tab's input folder, and each field's output settings
 * live in the shared fields dictionary. Everything is keyed by the tab's name prefix in
 * tabData[2].
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Newtonsoft.Json;


namespace Scoreboard_Assistant
{
	public partial class Beam : UserControl, IGetList
	{
		private MainWindow parent;
		/// <summary>
		/// Tab descriptor from the main window: index 2 is the name prefix used for every file path
		/// and registered name, and index 3 holds the auto-backup flag as "true" or "false".
		/// </summary>
		private string[] tabData;
		private string clientID     = "YOUR_CLIENT_ID";
		private string clientSecret = "YOUR_CLIENT_SECRET";
		private string redirectURI  = "http://localhost";
		private string channelID = "";
		/// <summary>
		/// Commercial length sent by runAdvert, set from the Tag of whichever length radio button
		/// is checked.
		/// </summary>
		private int adLength = 1;
		/// <summary>
		/// Seconds left until the next channel poll; updateStream resets it to update.
		/// </summary>
		private int counter;
		/// <summary>
		/// Commercial clock in seconds. Negative values count down a cooldown, non-negative values
		/// count seconds since the last commercial, and -9999 means none has run since login.
		/// </summary>
		private int counterA;
		private int update = 30;
		/// <summary>
		/// Highest current-viewer count seen so far, used to decide when the record label is
		/// replaced.
		/// </summary>
		private int session;
		private DispatcherTimer dispatch = new DispatcherTimer();
		public ObservableCollection<string> games = new ObservableCollection<string>();
		/// <summary>
		/// Output settings for each of the five published values, loaded in the constructor, edited
		/// through defaults_Click, and saved by data_Export.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
		{
			{ "status", new Dictionary<string, string>() },
			{ "game", new Dictionary<string, string>() },
			{ "follows", new Dictionary<string, string>() },
			{ "viewers", new Dictionary<string, string>() },
			{ "record", new Dictionary<string, string>() }
		};

		public Beam(MainWindow mainWindow, string[] tabInfo)
		{
			InitializeComponent();
			parent = mainWindow;
			tabData = tabInfo;
			// Registering as prefix plus "_control" lets status_Copy and text_Click in other
			// instances find this control through the main window.
			parent.RegisterName(tabData[2] + "_control", this);
			autoBackup.IsChecked = tabData[3] == "true";
			Generic.ImportCombo(tabData[2], "game", game, games);
			Generic.ImportField(tabData[2], "status", fields["status"], null, label_ss);
			Generic.ImportField(tabData[2], "game", fields["game"], null, label_gg);
			Generic.ImportField(tabData[2], "follows", fields["follows"], null, label_ff);
			Generic.ImportField(tabData[2], "viewers", fields["viewers"], null, label_vv);
			Generic.ImportField(tabData[2], "record", fields["record"], null, label_rr);
			// The interval is set here, but the timer only starts once updateChannel has loaded a
			// channel.
			dispatch.Interval = TimeSpan.FromSeconds(1);
			dispatch.Tick += new EventHandler(updateTimer);
			// load config
			try {
				XmlDocument doc = new XmlDocument();
				doc.Load("input\\" + tabData[2] + "\\beam.xml");
				channelID = Generic.getNodeText(doc, "beam/channelid", "");
				username.Text = Generic.getNodeText(doc, "beam/channel", "");
				password.Password = Generic.getNodeText(doc, "beam/token", "");
				advert_Time.Text = Generic.getNodeText(doc, "beam/adtime", "");
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Collects the current value of each published field through Generic.OutputData, plus a
		/// visible flag, for the XML and web-socket outputs written on each poll.
		/// </summary>
		public List<string[]> getList()
		{
			List<string[]> list = new List<string[]>();
			Generic.OutputData(list, tabData[2], "status", status.Text, fields["status"]);
			Generic.OutputData(list, tabData[2], "game", game.Text, fields["game"]);
			Generic.OutputData(list, tabData[2], "follows", follows.Content.ToString(), fields["follows"]);
			Generic.OutputData(list, tabData[2], "viewers", viewers.Content.ToString(), fields["viewers"]);
			Generic.OutputData(list, tabData[2], "record", record.Content.ToString(), fields["record"]);
			list.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });
			return list;
		}

		/// <summary>
		/// Chooses a login path from which boxes are filled. With both empty, it runs the browser
		/// OAuth flow. With only the password box filled, that text is taken as an authorization
		/// code. With a user name present, the password box is taken as an access token already
		/// issued.
		/// </summary>
		private void login_Click(object sender, RoutedEventArgs e)
		{
			if (username.Text == "" && password.Password == "")
			{
				Browser web = new Browser(new Uri("https://beam.pro/oauth/authorize?response_type=code&redirect_uri="+redirectURI+"&scope=channel:update:self&client_id="+clientID), 750, 550);
				password.IsEnabled = true;
				if (web.ShowDialog() == true)
				{
					// The browser returns the authorization code, and it goes into the password
					// box because getToken reads the code from there.
					password.Password = web.result;
					dynamic result = getToken();
					if (result != null) {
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

		/// <summary>
		/// Deleting the config means the saved token is not reloaded on the next start. The form
		/// returns to its logged-out state and polling stops.
		/// </summary>
		private void logout_Click(object sender, RoutedEventArgs e)
		{
			if (File.Exists("input\\" + tabData[2] + "\\beam.xml")) {
				File.Delete("input\\" + tabData[2] + "\\beam.xml");
			}
			channelID = "";
			username.Text = "";
			password.Password = "";
			username.IsEnabled = true;
			if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
				(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = "";
			}
			grid_login.Visibility = Visibility.Visible;
			grid_logout.Visibility = Visibility.Collapsed;
			dispatch.Stop();
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			// The timer is only dropped when Generic.RemoveClick reports that the tab was actually
			// removed.
			if (Generic.RemoveClick(parent.tabControl))
			{
				dispatch.Stop();
				dispatch = null;
			}
		}

		private void auto_Checked(object sender, RoutedEventArgs e)
		{
			// While checked, data_Export runs when the main window closes, so the form state is
			// saved on exit.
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
			// The updated flag is written back into the TabItem's Tag so that the tab's settings
			// reflect it.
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

		/// <summary>
		/// Saves the game list and field settings through Generic, then rewrites the XML config.
		/// The config's element names must match the paths the constructor reads: channelid,
		/// channel, token and adtime.
		/// </summary>
		private void data_Export()
		{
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
				using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\beam.xml", settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("beam");
					writer.WriteElementString("channelid", channelID);
					writer.WriteElementString("channel", username.Text);
					writer.WriteElementString("token", password.Password);
					writer.WriteElementString("adtime", advert_Time.Value.ToString());
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception) {
				MessageBox.Show("Unable to write config. Check file/directory permissions.");
			}
		}

		/// <summary>
		/// Runs each second after login and handles two clocks at once: the channel poll and the
		/// commercial timer.
		/// </summary>
		private void updateTimer(object sender, EventArgs e)
		{
			timer.Text = "- " + counter + " -";
			// Polling happens when counter reaches 0. For example, with update 30, the tick that
			// shows "- 1 -" brings counter to 0, and updateStream sets it back to 30 before its
			// first await, so polls come every 30 ticks.
			counter--;
			if (counter % update == 0) {
				updateStream();
				List<string[]> list = getList();
				Generic.OutputXml(list, tabData[2], null);
				Generic.OutputWss(list, tabData[2]);
			}
			// Auto commercials are only checked on whole minutes. With an advert time of 15, one
			// runs when counterA reaches 900, which is 15 minutes after the last one.
			if (counterA % 60 == 0 && counterA >= (advert_Time.Value * 60) && advert_Auto.IsChecked)
			{
				runAdvert();
			}
			// At -9999 the clock stays frozen and shows "N/A" until a commercial is run by hand.
			if (counterA != -9999)
			{
				counterA++;
				// After runAdvert sets -600, the clock counts the 10-minute cooldown up to 0. It
				// then jumps to 600, because 600 seconds have passed since the commercial, and
				// keeps counting time elapsed.
				if (counterA == 0) {
					counterA = 600;
				}
				TimeSpan span = TimeSpan.FromSeconds(counterA);
				// The manual commercial button is disabled only during the negative cooldown.
				adButton.IsEnabled = counterA >= 0;
				if (counterA >= 3600) {
					timerA.Text = span.ToString("h\\:mm\\:ss");
				}
				else {
					// A negative span prints without a sign, so the cooldown shows as a countdown,
					// such as "- 09:59 -".
					timerA.Text = "- " + span.ToString("mm\\:ss") + " -";
				}
			}
		}

		/// <summary>
		/// Marks the save button as pending and rebuilds the preview text from the title and
		/// channel name.
		/// </summary>
		private void textBox_Changed(object sender, RoutedEventArgs e)
		{
			saveButton.Background = Generic.gradient;
			statusX.Text = status.Text.ToString() + " https://beam.pro/" + username.Text.ToString();
		}

		/// <summary>
		/// Posts a commercial request with the channel name, token and adLength. A successful
		/// response starts the 10-minute cooldown. Any WebException leaves counterA unchanged and
		/// shows a message.
		/// </summary>
		private void runAdvert()
		{
			string url = "https://api.hitbox.tv/ws/combreak/" + username.Text + "/" + adLength;
			string data = "user_name=" + username.Text + "&authToken=" + password.Password;
			byte[] dataBytes = Encoding.UTF8.GetBytes(data);
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = dataBytes.Length;
			request.Timeout = 5000;
			try {
				using (var stream = request.GetRequestStream()) {
					stream.Write(dataBytes, 0, dataBytes.Length);
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
						counterA = -600;
					}
				}
			}
			catch (WebException error) {
				MessageBox.Show("Unable to run commercial at this time:\n" + error.Message);
			}
		}

		/// <summary>
		/// Pulls up to 100 game names, ordered by current viewers, and merges each one into the
		/// game combo list before reordering it.
		/// </summary>
		private void updateGames()
		{
			string url = "https://beam.pro/api/v1/types?limit=100&order=viewersCurrent:DESC";
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 5000;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(reader.ReadToEnd());
						foreach (dynamic data in json) {
							Generic.UpdateCombo(game, games, data.name.ToString());
						}
						Generic.ReorderCombo(game, games);
					}
				}
			}
			catch (WebException error)
			{
				MessageBox.Show("Could not retrieve games list:\n" + error.Message);
			}
		}

		/// <summary>
		/// Loads the signed-in user's channel with the current token. On success it fills the form,
		/// resets the commercial clock and starts polling. On failure it clears the credentials and
		/// shows the login form again.
		/// </summary>
		private void updateChannel()
		{
			dynamic usr = getChannel();
			if (usr != null)
			{
				// A fresh login resets the commercial timer; auto-run waits until one is run by hand.
				counterA = -9999;
				adButton.IsEnabled = true;
				timerA.Text = "- N/A -";
				channelID = usr.channel.id.ToString();
				// The user name box holds the channel's token field, and runAdvert and the preview
				// link use that value as the channel name.
				username.Text = usr.channel.token.ToString();
				logoutText.Header = "Logout (" + username.Text + ")";
				status.Text = usr.channel.name.ToString();
				// The game box briefly holds the numeric type id, and setGameByID replaces it with
				// the game's name.
				game.Text = usr.channel.typeId.ToString();
				logo.Source = new BitmapImage(new Uri(usr.avatarUrl.ToString()));
				setGameByID();
				follows.Content = String.Format("{0:n0}", usr.channel.numFollowers);
				updateStream();
				dispatch.Start();
				grid_login.Visibility = Visibility.Collapsed;
				grid_logout.Visibility = Visibility.Visible;
			}
			else
			{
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

		/// <summary>
		/// Async void, so callers do not wait for it. The counter reset happens at once, but the
		/// labels change only when the response arrives.
		/// </summary>
		private async void updateStream()
		{
			counter = update;
			string url = "https://beam.pro/api/v1/channels/" + channelID;
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 5000;
			try
			{
				using (WebResponse response = await request.GetResponseAsync())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(reader.ReadToEnd());
						// Follower and viewer counts are only refreshed while the channel is
						// online. Offline, only the viewer label changes.
						if (Convert.ToBoolean(json.online))
						{
							follows.Content = string.Format("{0:n0}", json.numFollowers);
							viewers.Content = string.Format("{0:n0}", json.viewersCurrent);
							int current = Convert.ToInt32(json.viewersCurrent);
							// Example: if session is 40 and 55 viewers arrive, session becomes 55
							// and the record label copies "55". A later 50 leaves the record
							// alone.
							if (current > session) {
								session = current;
								record.Content = viewers.Content;
							}
							if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
								(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = " (" + viewers.Content + ")";
							}
						}
						else
						{
							viewers.Content = "Offline";
							if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
								(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = "";
							}
						}
					}
				}
			}
			catch (Exception error)
			{
				MessageBox.Show("Could not retrieve channel information:\n" + error.Message);
				viewers.Content = "ERROR";
				if (parent.FindName(tabData[2] + "_extra") is TextBlock) {
					(parent.FindName(tabData[2] + "_extra") as TextBlock).Text = "";
				}
			}
		}

		/// <summary>
		/// Exchanges the authorization code in the password box for a token, using the client
		/// credentials and redirect URI. It returns the parsed JSON, or null after a WebException.
		/// </summary>
		private dynamic getToken()
		{
			var request = (HttpWebRequest)WebRequest.Create("https://beam.pro/api/v1/oauth/token");
			string data = "client_id=" + clientID + "&client_secret=" + clientSecret + "&grant_type=authorization_code&redirect_uri=" + redirectURI + "&code=" + password.Password;
			byte[] dataBytes = Encoding.UTF8.GetBytes(data);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = dataBytes.Length;
			request.Timeout = 5000;
			try
			{
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(dataBytes, 0, dataBytes.Length);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						return JsonConvert.DeserializeObject(reader.ReadToEnd());
					}
				}
			}
			catch (WebException error)
			{
				MessageBox.Show("Unable to retrieve access token:\n" + error.Message);
				return null;
			}
		}

		/// <summary>
		/// Sends the password box as a bearer token and returns the parsed current-user JSON, or
		/// null after a WebException.
		/// </summary>
		private dynamic getChannel()
		{
			string url = "https://beam.pro/api/v1/users/current";
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Headers.Add("Authorization", "Bearer " + password.Password);
			request.Timeout = 5000;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						return JsonConvert.DeserializeObject(reader.ReadToEnd());
					}
				}
			}
			catch (WebException error)
			{
				MessageBox.Show("Could not retrieve channel information:\n" + error.Message);
				return null;
			}
		}

		/// <summary>
		/// Looks up the game by the exact name in the combo. It returns the matching JSON entry,
		/// whose id save_Click sends. It returns null and shows a message when no entry's name
		/// matches exactly.
		/// </summary>
		private dynamic getGame()
		{
			string url = "https://beam.pro/api/v1/types?where=name:eq:" + Uri.EscapeDataString(game.Text);
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 5000;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(reader.ReadToEnd());
						foreach (dynamic data in json) {
							if (data.name == game.Text)
							{
								Generic.UpdateCombo(game, games, null);
								Generic.ReorderCombo(game, games);
								return data;
							}
						}
						MessageBox.Show("Could not retrieve game information. Incorrect spelling?");
						return null;
					}
				}
			}
			catch (WebException error)
			{
				MessageBox.Show("Could not retrieve game information\n" + error.Message);
				return null;
			}
		}

		/// <summary>
		/// Turns the type id left in the game box by updateChannel into a name. A failed request or
		/// no matching id leaves the game box empty.
		/// </summary>
		private void setGameByID()
		{
			string url = "https://beam.pro/api/v1/types?where=id:eq:" + Uri.EscapeDataString(game.Text);
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Timeout = 5000;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(reader.ReadToEnd());
						foreach (dynamic data in json) {
							if (data.id == game.Text)
							{
								game.Text = data.name.ToString();
								return;
							}
						}
					}
				}
			}
			catch (WebException) { }
			game.Text = "";
		}

		private void games_Click(object sender, RoutedEventArgs e)
		{
			updateGames();
		}

		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			updateChannel();
		}

		/// <summary>
		/// Pushes the title and the id of the looked-up game to the channel with a form-encoded
		/// PATCH. A successful response clears the pending highlight set by textBox_Changed. A
		/// failed game lookup stops the update before any request is sent.
		/// </summary>
		private void save_Click(object sender, RoutedEventArgs e)
		{
			dynamic gme = getGame();
			if (gme == null) {
				return;
			}
			string url = "https://beam.pro/api/v1/channels/" + channelID;
			string data = "name=" + Uri.EscapeDataString(status.Text) + "&typeId=" + gme.id;
			byte[] dataBytes = Encoding.UTF8.GetBytes(data);
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "PATCH";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = dataBytes.Length;
			request.Headers.Add("Authorization", "Bearer " + password.Password);
			request.Timeout = 5000;
			try
			{
				using (var stream = request.GetRequestStream())
				{
					stream.Write(dataBytes, 0, dataBytes.Length);
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
						saveButton.ClearValue(BackgroundProperty);
					}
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
			// The menu item's Tag names the fields entry to edit. The edited copy replaces that
			// entry only when the dialog is confirmed.
			FieldEdit form = new FieldEdit(button.Header.ToString(), fields[button.Tag.ToString()]);
			form.Owner = parent;
			if (form.ShowDialog() == true) {
				fields[button.Tag.ToString()] = form.field;
			}
		}

		private void database_Click(object sender, RoutedEventArgs e)
		{
			// The Tag is a ";"-separated list. Part 0 is the export name, part 1 is the name of a
			// public collection field on this class, found by reflection, and the optional part 2
			// names the combo box. Without part 2, the combo box name is part 0.
			string[] database = ((MenuItem)sender).Tag.ToString().Split(';');
			ComboBox combo = FindName(database.Length > 2 ? database[2] : database[0]) as ComboBox;
			ObservableCollection<string> list = (ObservableCollection<string>)GetType().GetField(database[1]).GetValue(this);
			DataEdit form = new DataEdit(database[1], list);
			form.Owner = parent;
			if (form.ShowDialog() == true) {
				// The typed text is restored after the list is replaced, so editing the list does
				// not clear the current choice.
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
			// The radio button's Tag must hold an integer, or int.Parse throws.
			adLength = int.Parse(button.Tag.ToString());
		}

		/// <summary>
		/// Appends the text box or combo text of another tab's named element to the title. A space
		/// is added only when both the title and the copied text are non-empty. For example,
		/// "Playing" plus "ranked" gives "Playing ranked".
		/// </summary>
		private void status_Copy(string name, string field)
		{
			Control source = (Control)parent.FindName(name + "_control");
			object copy = source.FindName(field);
			string text = "";
			if (copy is TextBox || copy is ComboBox)
			{
				if (copy is TextBox) { text = (copy as TextBox).Text.ToString(); }
				else { text = (copy as ComboBox).Text.ToString(); }
				if (status.Text.Length > 0 && text.Length > 0) {
					status.Text += " ";
				}
				status.Text += text;
			}
		}

		/// <summary>
		/// The menu is rebuilt on every click so that it shows the current text of every text tab.
		/// A text tab's Tag holds its caption at index 0, its kind at 1 and its name prefix at 2.
		/// </summary>
		private void text_Click(object sender, RoutedEventArgs e)
		{
			ItemCollection items = parent.tabControl.Items;
			ContextMenu menu = new ContextMenu();
			int count = 0;
			foreach (TabItem item in items)
			{
				// The tag array is declared inside the loop, so each click delegate below keeps
				// its own tab prefix.
				string[] tag = item.Tag as string[];
				if (tag[1] == "text")
				{
					count++;
					Control source = (Control)parent.FindName(tag[2] + "_control");
					ComboBox text1 = (ComboBox)source.FindName("text1");
					ComboBox text2 = (ComboBox)source.FindName("text2");
					ComboBox text3 = (ComboBox)source.FindName("text3");
					ComboBox text4 = (ComboBox)source.FindName("text4");
					MenuItem primary = new MenuItem();
					MenuItem child1 = new MenuItem();
					MenuItem child2 = new MenuItem();
					MenuItem child3 = new MenuItem();
					MenuItem child4 = new MenuItem();
					primary.Header = tag[0];
					child1.Header = text1.Text.ToString();
					child2.Header = text2.Text.ToString();
					child3.Header = text3.Text.ToString();
					child4.Header = text4.Text.ToString();
					child1.Click += delegate(object s, RoutedEventArgs args) { status_Copy(tag[2], "text1"); };
					child2.Click += delegate(object s, RoutedEventArgs args) { status_Copy(tag[2], "text2"); };
					child3.Click += delegate(object s, RoutedEventArgs args) { status_Copy(tag[2], "text3"); };
					child4.Click += delegate(object s, RoutedEventArgs args) { status_Copy(tag[2], "text4"); };
					primary.Items.Add(child1);
					primary.Items.Add(child2);
					primary.Items.Add(child3);
					primary.Items.Add(child4);
					menu.Items.Add(primary);
				}
			}
			// Shows a single placeholder item when no text tabs exist.
			if (count == 0)
			{
				MenuItem primary = new MenuItem();
				primary.Header = "No tabs found.";
				menu.Items.Add(primary);
			}
			menu.PlacementTarget = this;
			menu.IsOpen = true;
			// The menu is opened at once and also attached to the button.
			textButton.ContextMenu = menu;
		}
	}
}
