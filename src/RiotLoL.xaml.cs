/*
 * Looks up a player's ranked League of Legends standing through the Riot web API and writes the
 * chosen queue's figures to the tab's outputs. Login checks the key and Riot ID, then
 * updateLeagues fetches the account, its ranked entries and each entry's league name, and binds
 * them as LeagueItem rows to the leagues list. Refresh repeats the lookup. getList reads the
 * selected row, and Save sends it to the XML and WSS outputs. The key, region and Riot ID are kept
 * in riotlol.xml under the tab's folder, written by data_Export and read by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Newtonsoft.Json;

namespace Scoreboard_Assistant
{
	/// <summary>
	/// A player's ranked standing in League of Legends, one row per ranked queue.
	/// </summary>
	public partial class RiotLoL : UserControl, IGetList
	{
		private MainWindow parent;
		private string[] tabData;

		/// <summary>
		/// defaults_Click looks a map up by the menu item's Tag, so each such Tag must be one of
		/// these keys; getList passes the same maps to OutputData.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>() {
			{ "name", new Dictionary<string, string>() },
			{ "league", new Dictionary<string, string>() },
			{ "tier", new Dictionary<string, string>() },
			{ "wins", new Dictionary<string, string>() },
			{ "points", new Dictionary<string, string>() }
		};

		public RiotLoL(MainWindow mainWindow, string[] tabInfo)
		{
			InitializeComponent();
			parent = mainWindow;
			tabData = tabInfo;

			parent.RegisterName(tabData[2] + "_control", this);
			autoBackup.IsChecked = (tabData[3] == "true" ? true : false);

			Generic.ImportField(tabData[2], "name", fields["name"]);
			Generic.ImportField(tabData[2], "league", fields["league"]);
			Generic.ImportField(tabData[2], "tier", fields["tier"]);
			Generic.ImportField(tabData[2], "wins", fields["wins"]);
			Generic.ImportField(tabData[2], "points", fields["points"]);

			// Any failure while reading the file is ignored and leaves the login boxes at their
			// designed values.
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.Load("input\\" + tabData[2] + "\\riotlol.xml");

				api_key.Password = Generic.getNodeText(xml, "riotlol/api_key", "");
				region.SelectedValue = Generic.getNodeText(xml, "riotlol/region", "na1");
				summoner.Text = Generic.getNodeText(xml, "riotlol/summoner", "");
			}
			catch (Exception) { }
		}

		public List<string[]> getList() {
			List<string[]> workList = new List<string[]>();
			// The selected queue, else the first; with none every field is empty.
			LeagueItem row = (leagues.SelectedItem ?? leagues.Items.Cast<object>().FirstOrDefault()) as LeagueItem ?? new LeagueItem();

			Generic.OutputData(workList, tabData[2], "name", row.Name ?? "", fields["name"]);
			Generic.OutputData(workList, tabData[2], "league", row.League ?? "", fields["league"]);
			Generic.OutputData(workList, tabData[2], "tier", row.Tier ?? "", fields["tier"]);
			Generic.OutputData(workList, tabData[2], "wins", row.Wins ?? "", fields["wins"]);
			Generic.OutputData(workList, tabData[2], "points", row.Points ?? "", fields["points"]);
			// The three flags go out as "true" or "false" with no field settings, so FieldEdit has
			// no entry for them.
			workList.Add(new string[] { "fresh", row.Fresh ? "true" : "false" });
			workList.Add(new string[] { "streak", row.Streak ? "true" : "false" });
			workList.Add(new string[] { "veteran", row.Veteran ? "true" : "false" });
			workList.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

			return workList;
		}

		private void login_Click(object sender, RoutedEventArgs e)
		{
			// The Riot ID must contain a '#', since updateLeagues splits it into name and tag at
			// the last one.
			if (String.IsNullOrEmpty(api_key.Password) || !summoner.Text.Contains("#"))
			{
				MessageBox.Show("Enter an API key and a Riot ID in the form name#tag.");
				return;
			}
			// The login panel gives way to the logout panel only when the lookup succeeded;
			// otherwise updateLeagues has already shown why.
			if (updateLeagues())
			{
				logoutText.Header = "Logout (" + summoner.Text + ")";
				grid_login.Visibility = Visibility.Hidden;
				grid_logout.Visibility = Visibility.Visible;
			}
		}

		private void logout_Click(object sender, RoutedEventArgs e)
		{
			// Logout only swaps the panels back; the key, Riot ID and loaded rows stay, so a later
			// login can reuse them.
			grid_logout.Visibility = Visibility.Hidden;
			grid_login.Visibility = Visibility.Visible;
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			Generic.RemoveClick(parent.tabControl);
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

			if (parent.FindName(tabData[2]) is TabItem) { ((TabItem)parent.FindName(tabData[2])).Tag = tabData; }
		}

		private void data_Click(object sender, RoutedEventArgs e)
		{
			data_Export();
		}

		private void data_Closing(object sender, CancelEventArgs e)
		{
			data_Export();
		}

		private void data_Export() {
			Generic.ExportField(tabData[2], "name", fields["name"]);
			Generic.ExportField(tabData[2], "league", fields["league"]);
			Generic.ExportField(tabData[2], "tier", fields["tier"]);
			Generic.ExportField(tabData[2], "wins", fields["wins"]);
			Generic.ExportField(tabData[2], "points", fields["points"]);

			try
			{
				// The tab's folder is created first so the writer has somewhere to put
				// riotlol.xml; any failure while writing ends in the one message below.
				if (!Directory.Exists("input\\" + tabData[2])) { Directory.CreateDirectory("input\\" + tabData[2]); }

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";

				using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\riotlol.xml", settings))
				{
					writer.WriteStartDocument();
					// Element names match the paths the constructor reads: riotlol/api_key,
					// riotlol/region and riotlol/summoner.
					writer.WriteStartElement("riotlol");
					writer.WriteElementString("api_key", api_key.Password);
					writer.WriteElementString("region", (string)region.SelectedValue);
					writer.WriteElementString("summoner", summoner.Text);
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception) { MessageBox.Show("Unable to write config. Check file/directory permissions."); }
		}

		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			updateLeagues();
		}

		private void save_Click(object sender, RoutedEventArgs e)
		{
			// Save makes no web request, so the figures written are whatever the last lookup
			// returned for the selected row.
			List<string[]> workList = getList();
			Generic.OutputXml(workList, tabData[2]);
			Generic.OutputWss(workList, tabData[2]);
			saveButton.ClearValue(Button.BackgroundProperty);
		}

		private void leagues_Changed(object sender, SelectionChangedEventArgs e)
		{
			// Picking another queue changes what getList writes, so the Save button is highlighted
			// until the next save.
			saveButton.Background = Generic.gradient;
		}

		private dynamic riotGet(string url)
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			// Every call sends the key in this header and waits at most 5000 ms; a failed request
			// throws WebException, which updateLeagues handles.
			httpWebRequest.Headers.Add("X-Riot-Token", api_key.Password);
			httpWebRequest.Timeout = 5000;
			using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
			{
				using (var streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
				{
					// The body is parsed into a dynamic JSON object, so property names are checked
					// only when they are read.
					return JsonConvert.DeserializeObject(streamReader.ReadToEnd());
				}
			}
		}

		/// <summary>
		/// Looks the Riot ID up on its region's host, then lists each ranked queue the player is
		/// placed in. False, after a message, when a request fails.
		/// </summary>
		private bool updateLeagues()
		{
			// The selected region item carries two host prefixes: its value for the platform
			// requests and its Tag for the account request.
			string platform = (string)region.SelectedValue;
			string regional = (string)((ComboBoxItem)region.SelectedItem).Tag;
			// Splitting at the last '#' keeps any earlier '#' in the name: "Team#One#EU" gives the
			// name "Team#One" and the tag "EU".
			int split = summoner.Text.LastIndexOf('#');
			string gameName = summoner.Text.Substring(0, split);
			string tagLine = summoner.Text.Substring(split + 1);

			try
			{
				// Both parts are escaped because they become segments of the request path.
				dynamic account = riotGet("https://" + regional + ".api.riotgames.com/riot/account/v1/accounts/by-riot-id/"
					+ Uri.EscapeDataString(gameName) + "/" + Uri.EscapeDataString(tagLine));
				string puuid = account.puuid.ToString();
				dynamic entries = riotGet("https://" + platform + ".api.riotgames.com/lol/league/v4/entries/by-puuid/" + puuid);

				List<LeagueItem> rows = new List<LeagueItem>();
				// Each entry costs one more request for its league's display name, so a player
				// placed in two queues makes four requests in all.
				foreach (dynamic entry in entries)
				{
					string leagueId = entry.leagueId.ToString();
					dynamic league = riotGet("https://" + platform + ".api.riotgames.com/lol/league/v4/leagues/" + leagueId);
					rows.Add(new LeagueItem
					{
						Name = summoner.Text,
						League = league.name.ToString(),
						Tier = entry.tier.ToString() + " " + entry.rank.ToString(),
						Wins = entry.wins.ToString(),
						Points = entry.leaguePoints.ToString(),
						Fresh = (bool)entry.freshBlood,
						Streak = (bool)entry.hotStreak,
						Veteran = (bool)entry.veteran
					});
				}
				// The list is replaced only after every request succeeded, so a failure part way
				// leaves the previous rows shown.
				leagues.ItemsSource = rows;
				return true;
			}
			catch (WebException ex)
			{
				// Only web errors are caught; the message carries the exception's own text.
				MessageBox.Show("Could not retrieve ranked information:\n" + ex.Message);
				return false;
			}
		}

		private void defaults_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = (MenuItem)sender;

			// Only the confirmed result replaces the stored map, since FieldEdit edits a copy.
			FieldEdit fieldEdit = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
			fieldEdit.Owner = parent;

			if (fieldEdit.ShowDialog() == true)
			{
				fields[mi.Tag.ToString()] = fieldEdit.field;
			}
		}
	}
}
