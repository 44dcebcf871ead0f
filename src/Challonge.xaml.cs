/*
 * Drives one scoreboard tab that follows a Challonge tournament. Login turns the bracket link into
 * a tournament id, and then a one-second timer pulls participants and matches every update
 * seconds. Each pull rebuilds the player map and the open and completed match lists. It renders
 * them through the user's templates into the pending and results labels and writes the output
 * files. The tab name in tabData[2] keys every file path, registered name and field set, and
 * tabData[3] holds the auto-backup flag. Settings go to and from input\<tab>\challonge.xml, loaded
 * in the constructor and written by data_Export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Scoreboard_Assistant
{
	public partial class Challonge : UserControl, IGetList
	{
		private MainWindow parent;

		/// <summary>
		/// Tab descriptor, also stored in the tab's Tag: index 2 is the tab name, index 3 is "true"
		/// or "false" for auto-backup.
		/// </summary>
		private string[] tabData;
		private string bracketID;
		/// <summary>
		/// API path key: either the slug alone or the subdomain and slug joined by a hyphen.
		/// </summary>
		private string urlStr;

		private Dictionary<string, string> players = new Dictionary<string, string>();
		/// <summary>
		/// Completed matches, sorted newest first after each pull; pending keeps open matches in
		/// the order the API lists them.
		/// </summary>
		private List<MatchItem> results = new List<MatchItem>();
		private List<MatchItem> pending = new List<MatchItem>();
		/// <summary>
		/// Seconds left until the next pull; counted down by updateTimer and reset by
		/// updateBracket.
		/// </summary>
		private int counter;

		/// <summary>
		/// Pull interval in timer ticks, which at the one-second interval are seconds.
		/// </summary>
		private int update = 30;
		private DispatcherTimer dispatch = new DispatcherTimer();

		/// <summary>
		/// Per-output settings for the four exported fields, loaded here, saved by data_Export,
		/// replaced through defaults_Click and applied in each OutputData call.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>() {
			{ "name", new Dictionary<string, string>() } ,
			{ "url", new Dictionary<string, string>() },
			{ "results", new Dictionary<string, string>() },
			{ "pending", new Dictionary<string, string>() }
		};

		public Challonge(MainWindow mainWindow, string[] tabInfo)
		{
			InitializeComponent();
			parent = mainWindow;
			tabData = tabInfo;

			parent.RegisterName(tabData[2] + "_control", this);
			autoBackup.IsChecked = (tabData[3] == "true" ? true : false);

			dispatch.Interval = TimeSpan.FromSeconds(1);
			dispatch.Tick += new EventHandler(updateTimer);

			Generic.ImportField(tabData[2], "name", fields["name"]);
			Generic.ImportField(tabData[2], "url", fields["url"]);
			Generic.ImportField(tabData[2], "results", fields["results"]);
			Generic.ImportField(tabData[2], "pending", fields["pending"]);

			// A missing or unreadable config leaves every box at its XAML default.
			try
			{
				XmlDocument xml = new XmlDocument();
				xml.Load("input\\" + tabData[2] + "\\challonge.xml");

				api_key.Password = Generic.getNodeText(xml,"challonge/api_key","");
				bracket.Text = Generic.getNodeText(xml, "challonge/bracket", "");

				cPending.Text = Generic.getNodeText(xml, "challonge/pending", "");
				cResults.Text = Generic.getNodeText(xml, "challonge/results", "");
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Gathers the four rendered fields, each passed with its field settings, plus the
		/// visibility flag, as name and value rows for the shared writers.
		/// </summary>
		public List<string[]> getList() {
			List<string[]> workList = new List<string[]>();

			Generic.OutputData(workList, tabData[2], "name", name.Content.ToString(), fields["name"]);
			Generic.OutputData(workList, tabData[2], "url", url.Content.ToString(), fields["url"]);
			Generic.OutputData(workList, tabData[2], "pending", tPending.Content.ToString(), fields["pending"]);
			Generic.OutputData(workList, tabData[2], "results", tResults.Content.ToString(), fields["results"]);
			workList.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

			return workList;
		}

		private void login_Click(object sender, RoutedEventArgs e)
		{
			Match m = Regex.Match(bracket.Text, @"https?://([\w]*?).?challonge\.[a-z]+/([\w-]+)", RegexOptions.IgnoreCase);
			urlStr = (m.Groups[1].Length > 0 ? m.Groups[1] + "-" : "") + m.Groups[2];
			// Blocks the UI thread for up to the 5 second timeout; a null result on a network
			// error keeps the login panel shown.
			bracketID = getBracket();

			if (!String.IsNullOrEmpty(api_key.Password) && !String.IsNullOrEmpty(bracketID))
			{
				// Pulls once right away so the labels fill before the first countdown ends.
				updateBracket();
				dispatch.Start();
				grid_login.Visibility = Visibility.Hidden;
				grid_logout.Visibility = Visibility.Visible;
			}
		}

		private void logout_Click(object sender, RoutedEventArgs e)
		{
			// Only stops polling; the last match lists and labels stay as they are.
			dispatch.Stop();
			grid_logout.Visibility = Visibility.Hidden;
			grid_login.Visibility = Visibility.Visible;
		}
		
		private void remove_Click(object sender, RoutedEventArgs e)
		{
			// Polling is stopped and the timer dropped only when RemoveClick reports the tab was
			// removed.
			if (Generic.RemoveClick(parent.tabControl)) { dispatch.Stop(); dispatch = null; }
		}

		private void auto_Checked(object sender, RoutedEventArgs e)
		{
			// While ticked, export is hooked to the window's Closing event so settings are saved
			// on exit; unticking unhooks it.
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

			// Puts the updated descriptor back on the tab, found by the tab name.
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

		/// <summary>
		/// Saves the four field settings, then the API key, bracket link and both counts into
		/// challonge.xml, creating the tab's input folder first.
		/// </summary>
		private void data_Export() {
			Generic.ExportField(tabData[2], "name", fields["name"]);
			Generic.ExportField(tabData[2], "url", fields["url"]);
			Generic.ExportField(tabData[2], "results", fields["results"]);
			Generic.ExportField(tabData[2], "pending", fields["pending"]);

			try
			{
				if (!System.IO.Directory.Exists("input\\" + tabData[2])) { System.IO.Directory.CreateDirectory("input\\" + tabData[2]); }

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";

				using (XmlWriter writer = XmlWriter.Create("input\\" + tabData[2] + "\\challonge.xml", settings))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("challonge");
					writer.WriteElementString("api_key", api_key.Password);
					writer.WriteElementString("bracket", bracket.Text);
					writer.WriteElementString("pending", cPending.Text);
					writer.WriteElementString("results", cResults.Text);
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch (Exception) { MessageBox.Show("Unable to write config. Check file/directory permissions."); }
		}

		/// <summary>
		/// Shows the count, then decrements it, and pulls when the new value is a multiple of
		/// update. From 30 it shows 30 down to 1 and pulls on reaching 0, where updateBracket
		/// resets it to 30. After a failed pull it restarts from 5, so the retry comes five seconds
		/// later.
		/// </summary>
		private void updateTimer(object sender, EventArgs e) {
			timer.Text = "- " + counter.ToString() + " -";
			counter--;
			if (counter % update == 0) { updateBracket(); }
		}
		
		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			updateBracket();
		}
		
		private void save_Click(object sender, RoutedEventArgs e)
		{
			writeData();
		}

		/// <summary>
		/// Renders the first N pending and result matches, with N taken from the count boxes, into
		/// item rows and passes them with getList's rows to the shared XML and text writers.
		/// </summary>
		private void writeData() {
			List<string[]> workList = getList();
			var fileData = new Dictionary<string, List<string[]>>() {
				{ "pending", new List<string[]>() },
				{ "results", new List<string[]>() }
			};

            // int.Parse throws on a non-number; countBox_Changed rewrites any such text as 1.
            foreach(MatchItem m in pending.Take(int.Parse(cPending.Text)))
            {
                fileData["pending"].Add(new string[] { "item", oPending.Text.Replace("{rr}", m.round).Replace("{p1}", m.player1).Replace("{p2}", m.player2) });
            }

            foreach (MatchItem m in results.Take(int.Parse(cResults.Text)))
            {
                // Placeholders: {rr} round name, {p1} and {p2} player names, and for results {sc}
                // the score text.
                fileData["results"].Add(new string[] { "item", oResults.Text.Replace("{rr}", m.round).Replace("{p1}", m.player1).Replace("{p2}", m.player2).Replace("{sc}", m.scores) });
            }

			Generic.OutputXml(workList, tabData[2], fileData);
			Generic.OutputWss(workList, tabData[2]);
			
			// Clears the highlight that the change handlers set to mark unsaved edits.
			saveButton.ClearValue(Button.BackgroundProperty);
		}

		/// <summary>
		/// Fetches the tournament alone to check the key and link, filling the name and link labels
		/// and returning its id as a string.
		/// </summary>
		private string getBracket() {
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://api.challonge.com/v1/tournaments/" + urlStr + ".json?api_key=" + api_key.Password);
			httpWebRequest.Timeout = 5000;

			try
			{
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					using (var streamReader = new System.IO.StreamReader(httpWebResponse.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
						name.Content = json.tournament.name.ToString();
						url.Content = json.tournament.full_challonge_url.ToString();
						return json.tournament.id.ToString();
					}
				}
			}
			catch (WebException ex)
			{
				// Only network and HTTP errors are caught here.
				MessageBox.Show("Could not retrieve bracket information:\n" + ex.Message);
				return null;
			}
		}

		/// <summary>
		/// Fetches the tournament with participants and matches and rebuilds all three collections
		/// from scratch before rendering and saving; a network failure sets counter to 5 for a
		/// quicker retry.
		/// </summary>
		private async void updateBracket() {
			// Reset before the await, so ticks during the request count toward the next pull.
			counter = update;
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://api.challonge.com/v1/tournaments/" + urlStr + ".json?api_key=" + api_key.Password + "&include_participants=1&include_matches=1");
			httpWebRequest.Timeout = 5000;

			try
			{
				// The await resumes on the UI thread it started from, so the labels can be set
				// below.
				using (WebResponse webResponse = await httpWebRequest.GetResponseAsync())
				{
					using (var streamReader = new System.IO.StreamReader(webResponse.GetResponseStream()))
					{
						dynamic json = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                        bool doubleElimination = (json.tournament.tournament_type.ToString() == "double elimination" ? true : false);
						name.Content = json.tournament.name.ToString();
						url.Content = json.tournament.full_challonge_url.ToString();

						players.Clear();
						results.Clear();
						pending.Clear();

						foreach (var participant in json.tournament.participants)
						{
							// Dictionary.Add throws if the API repeats a participant id.
							players.Add((string)participant.participant.id.ToString(), (string)participant.participant.name.ToString());
						}

						// An id that is not a participant's is shown as the id itself.
						Func<string, string> lookup = id => players.ContainsKey(id) ? players[id] : id;
						foreach (var match in json.tournament.matches)
						{
							int round = int.Parse(match.match.round.ToString());
							// Negative rounds are the losers bracket: -2 gives "L2", and 3 gives
							// "W3" in double elimination or "R3" otherwise.
							string roundName = (round < 0 ? "L" : (doubleElimination ? "W" : "R")) + Math.Abs(round);

							switch ((string)match.match.state.ToString())
							{
								case "complete":
									// A tie has no winner, so its players are listed in match order.
									bool tie = match.match.winner_id.ToString() == "";
									// The winner becomes player1 and the loser player2, so
									// templates show the winner first.
									results.Add(new MatchItem
									{
										datetime = System.Convert.ToDateTime((string)match.match.updated_at.ToString()).Ticks,
										round = roundName,
										player1 = lookup((string)(tie ? match.match.player1_id : match.match.winner_id).ToString()),
										player2 = lookup((string)(tie ? match.match.player2_id : match.match.loser_id).ToString()),
                                        scores = (string)match.match.scores_csv.ToString()
									});
									break;
								// Matches in any state other than complete or open are skipped.
								case "open":
									pending.Add(new MatchItem
									{
										datetime = System.Convert.ToDateTime((string)match.match.updated_at.ToString()).Ticks,
										round = roundName,
										player1 = lookup((string)match.match.player1_id.ToString()),
										player2 = lookup((string)match.match.player2_id.ToString())
									});
									break;
							}
						}
						// Newest update first, so the first N taken by count are the latest
						// results.
						results.Sort((x, y) => y.datetime.CompareTo(x.datetime));
						updateText();
						// Every successful pull also rewrites the output files, not only the save
						// button.
						writeData();
					}
				}
			}
			catch (WebException) { counter = 5; return; }
		}

		private void textBox_Changed(object sender, RoutedEventArgs e)
		{
			// A template edit re-renders the labels at once and marks the output unsaved.
			updateText();
			saveButton.Background = Generic.gradient;
		}

		private void countBox_Changed(object sender, TextChangedEventArgs e)
		{
			saveButton.Background = Generic.gradient;

			TextBox tb = (TextBox)sender; int count;
			// "007" becomes "7"; "0", "-3" or "abc" become "1", so the box holds at least 1 after
			// this handler.
			if (int.TryParse(tb.Text, out count) && count > 0) { tb.Text = count.ToString(); }
			else { tb.Text = "1"; }
			updateText();
		}

		private void count_Click(object sender, RoutedEventArgs e)
		{
			// Buttons are told apart by name; a step down to 0 is turned back into 1 by
			// countBox_Changed.
			switch (((Button)sender).Name.ToString())
			{
				case "uPending": cPending.Text = (int.Parse(cPending.Text) + 1).ToString(); break;
				case "dPending": cPending.Text = (int.Parse(cPending.Text) - 1).ToString(); break;
				case "uResults": cResults.Text = (int.Parse(cResults.Text) + 1).ToString(); break;
				case "dResults": cResults.Text = (int.Parse(cResults.Text) - 1).ToString(); break;
			}
		}

		private void countBox_KeyDown(object sender, KeyEventArgs e)
		{
			TextBox tb = (TextBox)sender;

			// Up and Down arrows step the box by one, the same as the buttons.
			if (e.IsDown && e.Key == Key.Up)
			{
				switch (tb.Name.ToString())
				{
					case "cPending": cPending.Text = (int.Parse(cPending.Text) + 1).ToString(); break;
					case "cResults": cResults.Text = (int.Parse(cResults.Text) + 1).ToString(); break;
				}
			}

			if (e.IsDown && e.Key == Key.Down)
			{
				switch (tb.Name.ToString())
				{
					case "cPending": cPending.Text = (int.Parse(cPending.Text) - 1).ToString(); break;
					case "cResults": cResults.Text = (int.Parse(cResults.Text) - 1).ToString(); break;
				}
			}
		}

		/// <summary>
		/// Joins the templated matches with no separator, so any line break must be in the
		/// template. A failure such as an unparsable count is swallowed and leaves the labels
		/// partly filled.
		/// </summary>
		private void updateText() {
			try
			{
				tPending.Content = "";
                foreach (MatchItem m in pending.Take(int.Parse(cPending.Text)))
				{
					tPending.Content += oPending.Text.Replace("{rr}", m.round).Replace("{p1}", m.player1).Replace("{p2}", m.player2);
				}
			
				tResults.Content = "";
                foreach (MatchItem m in results.Take(int.Parse(cResults.Text)))
				{
					tResults.Content += oResults.Text.Replace("{rr}", m.round).Replace("{p1}", m.player1).Replace("{p2}", m.player2).Replace("{sc}", m.scores);
				}
			}
			catch (Exception) {}
		}

		private void defaults_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = (MenuItem)sender;

			// The menu item's Tag names the field; the edited settings are kept only if the dialog
			// returns true.
			FieldEdit fieldEdit = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
			fieldEdit.Owner = parent;

			if (fieldEdit.ShowDialog() == true)
			{
				fields[mi.Tag.ToString()] = fieldEdit.field;
			}
		}
	}
}
