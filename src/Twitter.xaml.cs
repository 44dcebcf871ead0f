/*
 * Signs a user in to Twitter through OAuth, keeps the user name and token pair in input\<tab
 * id>\twitter.xml, and posts the text typed in the status box as a tweet. The constructor reloads
 * any saved values. login_Click picks between browser sign-in, manual code entry and reuse of
 * saved tokens, and each path ends in updateUser, which checks the credentials through getUser and
 * swaps the login and logout panels. data_Export writes the same three values the constructor
 * reads, either on demand or when the window closes if auto backup is on. tabData is the array
 * also stored in the tab's Tag, so the main window sees changes to it.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Scoreboard_Assistant
{
	public partial class Twitter:UserControl
	{
		MainWindow parent;
		/// <summary>
		/// Index 0 is the tab's menu label, 1 its type, 2 its id (used in names and paths), and 3
		/// the "true"/"false" auto backup flag.
		/// </summary>
		string[] tabData;
		OAuth.Manager authManager;

		/// <summary>
		/// Screen name of the verified account, written to the config file; empty while signed out.
		/// </summary>
		string authUser = "";

		public Twitter(MainWindow mainWindow, string[] tabInfo)
		{
			InitializeComponent();

			// declare tab required vars
			parent = mainWindow;
			tabData = tabInfo;
			// The id + "_control" name is how status_Copy and text_Click find a tab's control
			// through parent.FindName.
			parent.RegisterName(tabData[2] + "_control", this);

			// declare service specific checkboxes
			autoBackup.IsChecked = tabData[3] == "true" ? true : false;

			// prepare the oauth handler
			authManager = new OAuth.Manager();
			authManager["consumer_key"] = "YOUR_CONSUMER_KEY";
			authManager["consumer_secret"] = "YOUR_CONSUMER_SECRET";

			// try to populate from config file
			try
			{
				XmlDocument tabConfig = new XmlDocument();
				// A missing or malformed file lands in the empty catch, so the tab just starts
				// signed out.
				tabConfig.Load("input\\" + tabData[2] + "\\twitter.xml");
				authUser = Generic.getNodeText(tabConfig, "twitter/user", "");
				authManager["token"] = Generic.getNodeText(tabConfig, "twitter/token", "");
				authManager["token_secret"] = Generic.getNodeText(tabConfig, "twitter/secret", "");

				username.Text = authUser;
				// Filling both boxes from the file sends the next login_Click to the last branch,
				// which reuses the saved tokens as they stand.
				password.Password = authManager["token"];
			}
			catch (Exception) { }
		}

		// login/logout handlers
		private void login_Click(object sender, RoutedEventArgs e)
		{
			// oauth
			if(username.Text == "" && password.Password == "")
			{
				// Both boxes empty means full browser sign-in. The request token this call stores
				// in authManager["token"] is the value the authenticate URL below carries.
				try
				{
					// get request token
					authManager["token"] = "";
					authManager["token_secret"] = "";
					authManager.AcquireRequestToken("https://api.twitter.com/oauth/request_token", "POST");

					// open twitter login dialog
					Browser tb = new Browser(new Uri("https://api.twitter.com/oauth/authenticate?oauth_token=" + authManager["token"]), 650, 800);
					password.IsEnabled = true;
					if(tb.ShowDialog() == true)
					{
						// Exchanges the request token for an access token, passing the dialog's
						// result as the third argument.
						authManager.AcquireAccessToken("https://api.twitter.com/oauth/access_token", "POST", tb.result);
						updateUser();
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show("Could not retrieve access grant:\n" + ex.Message);
				}
			}

			// manual token entry
			else if(username.Text == "")
			{
				// Username empty but password filled: the typed text takes the place of the
				// browser result, against whatever request token is still held.
				try
				{
					authManager.AcquireAccessToken("https://api.twitter.com/oauth/access_token", "POST", password.Password);
					updateUser();
				}
				catch (Exception ex)
				{
					MessageBox.Show("Could not retrieve access grant:\n" + ex.Message);
				}
			}

			else
			{
				updateUser();
			}
		}

		/// <summary>
		/// Deletes the saved file so the next start does not sign back in; with auto backup on,
		/// closing still writes a file holding empty values.
		/// </summary>
		private void logout_Click(object sender, RoutedEventArgs e)
		{
			if (File.Exists("input\\" + tabData[2] + "\\twitter.xml"))
			{
				File.Delete("input\\" + tabData[2] + "\\twitter.xml");
			}

			username.Text = "";
			password.Password = "";
			password.IsEnabled = false;
			authUser = "";
			authManager["token"] = "";
			authManager["token_secret"] = "";

			grid_login.Visibility = Visibility.Visible;
			grid_logout.Visibility = Visibility.Hidden;
		}

		// remove tab handler
		private void remove_Click(object sender, RoutedEventArgs e)
		{
			Generic.RemoveClick(parent.tabControl);
		}

		// auto backup handlers
		private void auto_Checked(object sender, RoutedEventArgs e)
		{
			// The else branch handles the unchecked state, detaching the Closing hook so nothing
			// is written on exit.
			if (autoBackup.IsChecked == true)
			{
				parent.Closing += this.data_Closing;
				tabData[3] = "true";
			}
			else
			{
				parent.Closing -= this.data_Closing;
				tabData[3] = "false";
			}

			// The tab is found by its id; writing tabData back to Tag lets the main window see the
			// new flag.
			object currentTab = parent.FindName(tabData[2]);
			if (currentTab is TabItem)
			{
				((TabItem)currentTab).Tag = tabData;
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
		/// Element names here must match the paths the constructor reads: twitter/user,
		/// twitter/token, twitter/secret.
		/// </summary>
		private void data_Export()
		{
			// export tab data
			try
			{
				if (!Directory.Exists("input\\" + tabData[2]))
				{
					Directory.CreateDirectory("input\\" + tabData[2]);
				}

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";

				using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\twitter.xml", settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("twitter");
					writer.WriteElementString("user", authUser);
					writer.WriteElementString("token", authManager["token"]);
					writer.WriteElementString("secret", authManager["token_secret"]);
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to write config. Check file/directory permissions.");
			}
		}

		// textbox handler
		private void textBox_Changed(object sender, RoutedEventArgs e)
		{
			// set save button background
			saveButton.Background = Generic.gradient;

			// calculate character limit
			int n = 140 - status.Text.Length;
			// The count is 140 minus the text length: 89 characters gives 51 (green), 90 gives 50
			// (orange), 140 gives 0 (red), and more gives a negative red count.
			limit.Content = n.ToString();
			if (n > 50)
			{
				limit.Foreground = Brushes.Green;
			}
			else if (n > 0)
			{
				limit.Foreground = Brushes.Orange;
			}
			else
			{
				limit.Foreground = Brushes.Red;
			}
		}

		// twitter verification
		private void updateUser() {
			// Null means the check failed; getUser has already shown the error.
			dynamic user = getUser();
			if(user != null) {
				authUser = user.screen_name.ToString();
				name.Text = user.name.ToString() + " (" + user.screen_name.ToString() + ")";
				logo.Source = new BitmapImage(new Uri(user.profile_image_url.ToString()));
				grid_login.Visibility = Visibility.Hidden;
				grid_logout.Visibility = Visibility.Visible;
			}
			else {
				// A failed check clears the tokens and the boxes but leaves any saved file in
				// place.
				username.Text = "";
				password.Password = "";
				password.IsEnabled = false;
				authManager["token"] = "";
				authManager["token_secret"] = "";
				grid_login.Visibility = Visibility.Visible;
				grid_logout.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Sends a signed GET with a 5 second timeout and returns the parsed JSON as a dynamic
		/// object. Only WebException is caught, so a parse error reaches the caller.
		/// </summary>
		private dynamic getUser() {
			string url = "https://api.twitter.com/1.1/account/verify_credentials.json";
			string authzHeader = authManager.GenerateAuthzHeader(url, "GET");

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Headers.Add("Authorization", authzHeader);
			request.Timeout = 5000;

			try {
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
					using(StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						return Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(reader.ReadToEnd());
					}
				}
			}
			catch (WebException ex) {
				MessageBox.Show("Could not retrieve user information:\n" + ex.Message);
				return null;
			}
		}

		// status update
		private void save_Click(object sender, RoutedEventArgs e) {
			// The escaped status text rides in the query string, and the signature is generated
			// over this full URL including it.
			string url = "https://api.twitter.com/1.1/statuses/update.json?status=" + Uri.EscapeDataString(status.Text);
			string authzHeader = authManager.GenerateAuthzHeader(url, "POST");

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Headers.Add("Authorization", authzHeader);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.Timeout = 5000;

			try {
				// Success resets the save button colour set in textBox_Changed and empties the
				// box; the response body is not read.
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
					saveButton.ClearValue(BackgroundProperty);
					status.Text = "";
				}
			}
			catch (WebException ex) {
				MessageBox.Show("Unable to post status update:\n" + ex.Message);
			}
		}

		// insert variable into tweet
		private void status_Copy(string name, string field) {
			// First finds the source tab's control by its registered name, then the named field
			// inside it.
			object control = ((Control)parent.FindName(name + "_control")).FindName(field);

			string toCopy = "";
			if (control is TextBox || control is ComboBox)
			{
				if (control is TextBox)
				{
					toCopy = ((TextBox)control).Text.ToString();
				}
				else
				{
					toCopy = ((ComboBox)control).Text.ToString();
				}

				// A space is added only when both the current text and the inserted text are
				// non-empty.
				if (status.Text.Length > 0 && toCopy.Length > 0)
				{
					status.Text += " ";
				}
				status.Text += toCopy;
			}
		}

		// insert service variable into tweet
		private void service_Click(object sender, RoutedEventArgs e)
		{
			Button button = (Button)sender;
			// The button's Tag holds the tab type matched against tag[1].
			String type = button.Tag.ToString();
			ItemCollection tabs = parent.tabControl.Items;

			ContextMenu cm = new ContextMenu();
			int count = 0;
			string found = "";
			foreach (TabItem item in tabs)
			{
				String[] tag = item.Tag as String[];
				if (tag[1] == type)
				{
					count++;
					found = tag[2];

					MenuItem mi = new MenuItem();
					mi.Header = tag[0];
					// tag is declared inside the loop, so each menu item copies from its own tab.
					mi.Click += (object ss, RoutedEventArgs ee) => status_Copy(tag[2], "statusX");
					cm.Items.Add(mi);
				}
			}

			// A single matching tab is copied at once with no menu. None or several opens the
			// menu, which is also left on the button.
			if (count == 1)
			{
				status_Copy(found, "statusX");
			}
			else
			{
				if (count == 0)
				{
					MenuItem mi = new MenuItem();
					mi.Header = "No tabs found.";
					cm.Items.Add(mi);
				}
				cm.PlacementTarget = this;
				cm.IsOpen = true;
			}
			button.ContextMenu = cm;
		}

		/// <summary>
		/// Builds one submenu per "text" tab with its four combo boxes. The headers show the text
		/// at the moment the menu opens, but a click copies whatever the box holds at click time.
		/// </summary>
		private void text_Click(object sender, RoutedEventArgs e)
		{
			ItemCollection tabs = parent.tabControl.Items;

			ContextMenu cm = new ContextMenu();
			int count = 0;
			foreach (TabItem item in tabs)
			{
				String[] tag = item.Tag as String[];
				if (tag[1] == "text")
				{
					count++;
					Control control = (Control)parent.FindName(tag[2] + "_control");
					ComboBox text1 = (ComboBox)control.FindName("text1");
					ComboBox text2 = (ComboBox)control.FindName("text2");
					ComboBox text3 = (ComboBox)control.FindName("text3");
					ComboBox text4 = (ComboBox)control.FindName("text4");

					MenuItem mi = new MenuItem();
					MenuItem mi1 = new MenuItem();
					MenuItem mi2 = new MenuItem();
					MenuItem mi3 = new MenuItem();
					MenuItem mi4 = new MenuItem();

					mi.Header = tag[0];
					mi1.Header = text1.Text.ToString();
					mi2.Header = text2.Text.ToString();
					mi3.Header = text3.Text.ToString();
					mi4.Header = text4.Text.ToString();

					mi1.Click += (object ss, RoutedEventArgs ee) => status_Copy(tag[2], "text1");
					mi2.Click += (object ss, RoutedEventArgs ee) => status_Copy(tag[2], "text2");
					mi3.Click += (object ss, RoutedEventArgs ee) => status_Copy(tag[2], "text3");
					mi4.Click += (object ss, RoutedEventArgs ee) => status_Copy(tag[2], "text4");

					mi.Items.Add(mi1);
					mi.Items.Add(mi2);
					mi.Items.Add(mi3);
					mi.Items.Add(mi4);
					cm.Items.Add(mi);
				}
			}

			if (count == 0)
			{
				MenuItem mi = new MenuItem();
				mi.Header = "No tabs found.";
				cm.Items.Add(mi);
			}
			cm.PlacementTarget = this;
			cm.IsOpen = true;
			textButton.ContextMenu = cm;
		}
	}
}
