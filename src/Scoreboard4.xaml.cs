/*
 * Runs one four-player scoreboard tab that holds player names, scores, match and game entries,
 * saves them, and builds a title for the clipboard. The constructor loads this tab's saved
 * defaults and combo lists under the key in tabData[2]. getList turns the current values and
 * per-field defaults into name/value rows, and save_Click passes those rows to both the XML and
 * Wss writers. Any edit paints the save button with Generic.gradient until the next save clears
 * it. data_Export writes the defaults and lists back, either on demand or, while auto backup is
 * checked, when the main window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scoreboard_Assistant {
    /// <summary>
    /// Interaction logic for Scoreboard4.xaml
    /// </summary>
    public partial class Scoreboard4 : UserControl, IGetList {
        /// <summary>
        /// Main window that owns this tab: it supplies the name scope, the owner of the popups, the
        /// Closing event and the TabItem lookup.
        /// </summary>
        MainWindow parent;
        /// <summary>
        /// Index 2 is the tab key that prefixes every stored setting and names the TabItem, and
        /// index 3 holds the auto backup flag as "true" or "false"; no other index is read here.
        /// </summary>
        string[] tabData;

        /// <summary>
        /// These lists are public because database_Click finds them by name through Type.GetField,
        /// which only returns public fields.
        /// </summary>
        public ObservableCollection<string> players = new ObservableCollection<string>();
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();

        /// <summary>
        /// One defaults dictionary per output field, keyed by the same names used for import,
        /// output and export and by the menu item Tags in defaults_Click.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            { "player1", new Dictionary<string, string>() },
            { "player2", new Dictionary<string, string>() },
            { "player3", new Dictionary<string, string>() },
            { "player4", new Dictionary<string, string>() },
            { "score1", new Dictionary<string, string>() },
            { "score2", new Dictionary<string, string>() },
            { "score3", new Dictionary<string, string>() },
            { "score4", new Dictionary<string, string>() },
            { "match", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() },
        };

        /// <summary>
        /// tabInfo needs at least four entries. Registering the control as tabData[2] + "_control"
        /// lets other code find it by name through the main window.
        /// </summary>
        public Scoreboard4(MainWindow mainWindow, string[] tabInfo) {
            InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;
            parent.RegisterName(tabData[2] + "_control", this);

            // Only the exact string "true" checks the box; any other value, including an empty
            // one, leaves it unchecked.
            autoBackup.IsChecked = (tabData[3] == "true") ? true : false;

            // Load defaults
            Generic.ImportCombo(tabData[2], "player", player1, players);
            // Only player1 is loaded with the players list; player2 to player4 are given the same
            // collection further down.
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);

            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "player3", fields["player3"], player3, label_p3);
            Generic.ImportField(tabData[2], "player4", fields["player4"], player4, label_p4);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2);
            Generic.ImportField(tabData[2], "score3", fields["score3"], score3);
            Generic.ImportField(tabData[2], "score4", fields["score4"], score4);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);

            // Binding all three to the player1 collection means any change to players shows up in
            // every player box.
            player2.ItemsSource = players;
            player3.ItemsSource = players;
            player4.ItemsSource = players;
            // Scores always start at zero when the tab is built; they are not read back from saved
            // data.
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";
        }

        /// <summary>
        /// Rows come out in a fixed order: the ten fields, each with its current text and its
        /// defaults dictionary, then a final two-element visibility row.
        /// </summary>
        public List<string[]> getList() {
            List<string[]> list = new List<string[]>();

            Generic.OutputData(list, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(list, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(list, tabData[2], "player3", player3.Text, fields["player3"]);
            Generic.OutputData(list, tabData[2], "player4", player4.Text, fields["player4"]);
            Generic.OutputData(list, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(list, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(list, tabData[2], "score3", score3.Text, fields["score3"]);
            Generic.OutputData(list, tabData[2], "score4", score4.Text, fields["score4"]);
            Generic.OutputData(list, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(list, tabData[2], "game", game.Text, fields["game"]);

            list.Add(new string[] { "visible", (visible.IsChecked) ? "true" : "false" });
            return list;
        }

#region Tab Actions

        /// <summary>
        /// The combos are updated and reordered before getList reads their text, so the saved
        /// values match the lists. The same row list feeds both writers, and clearing the
        /// background removes the unsaved highlight.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e) {
            Generic.UpdateCombo(player1, players);
            Generic.UpdateCombo(player2, players);
            Generic.UpdateCombo(player3, players);
            Generic.UpdateCombo(player4, players);
            Generic.UpdateCombo(match, matches);
            Generic.UpdateCombo(game, games);

            Generic.ReorderCombo(player1, players);
            Generic.ReorderCombo(player2, players);
            Generic.ReorderCombo(player3, players);
            Generic.ReorderCombo(player4, players);
            Generic.ReorderCombo(match, matches);
            Generic.ReorderCombo(game, games);

            List<string[]> list = getList();
            Generic.OutputXml(list, tabData[2]);
            Generic.OutputWss(list, tabData[2]);
            saveButton.ClearValue(Control.BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e) {
            Generic.RemoveClick(parent.tabControl);
        }

        /// <summary>
        /// Handles both checking and unchecking. Hooking the main window's Closing event makes
        /// data_Export run at shutdown. The new flag is written into tabData and stored on the
        /// TabItem's Tag so the setting travels with the tab; if the name does not resolve to a
        /// TabItem, the Tag is left as it was.
        /// </summary>
        private void auto_Checked(object sender, RoutedEventArgs e) {
            if (autoBackup.IsChecked) {
                parent.Closing += data_Closing;
                tabData[3] = "true";
            }
            else {
                parent.Closing -= data_Closing;
                tabData[3] = "false";
            }
            var result = parent.FindName(tabData[2]);
            if (result is TabItem) {
                ((TabItem)result).Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e) {
            data_Export();
        }

        private void data_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            data_Export();
        }

        /// <summary>
        /// Only player1 is exported under "player" because all four player boxes share one list.
        /// The keys match those read in the constructor, so the next load picks these values up.
        /// </summary>
        private void data_Export() {
            Generic.ExportCombo(tabData[2], "player", player1);
            Generic.ExportCombo(tabData[2], "match", match);
            Generic.ExportCombo(tabData[2], "game", game);

            Generic.ExportField(tabData[2], "player1", fields["player1"]);
            Generic.ExportField(tabData[2], "player2", fields["player2"]);
            Generic.ExportField(tabData[2], "player3", fields["player3"]);
            Generic.ExportField(tabData[2], "player4", fields["player4"]);
            Generic.ExportField(tabData[2], "score1", fields["score1"]);
            Generic.ExportField(tabData[2], "score2", fields["score2"]);
            Generic.ExportField(tabData[2], "score3", fields["score3"]);
            Generic.ExportField(tabData[2], "score4", fields["score4"]);
            Generic.ExportField(tabData[2], "match", fields["match"]);
            Generic.ExportField(tabData[2], "game", fields["game"]);
        }

        /// <summary>
        /// Marks the tab unsaved and rewrites the box as a plain integer: "007" becomes "7", "-3"
        /// stays "-3", and "abc", an empty box or "3000000000", which does not fit an int, become
        /// "0". This keeps the int.Parse calls in score_Click and scoreBox_KeyDown working on text
        /// they can read.
        /// </summary>
        private void scoreBox_Changed(object sender, TextChangedEventArgs e) {
            saveButton.Background = Generic.gradient;

            TextBox text = (TextBox)sender;
            int n;
            if (!int.TryParse(text.Text, out n)) {
                text.Text = "0";
            } else {
                text.Text = n.ToString();
            }
        }

        private void textBox_Changed(object sender, RoutedEventArgs e) {
            saveButton.Background = Generic.gradient;
        }

#endregion

        /// <summary>
        /// The menu item's Tag must be one of the ten keys in fields, and its Header becomes the
        /// popup title. The dictionary is replaced only when the popup returns true; cancelling
        /// keeps the old one.
        /// </summary>
        private void defaults_Click(object sender, RoutedEventArgs e) {
            var item = (MenuItem)sender;

            var popup = new FieldEdit(item.Header.ToString(), fields[item.Tag.ToString()]);
            popup.Owner = parent;
            if (popup.ShowDialog() == true) {
                fields[item.Tag.ToString()] = popup.field;
            }
        }

        /// <summary>
        /// Each button name swaps the name and the score of one pair together, so a player keeps
        /// their score; for example, p24 exchanges player2 with player4 and score2 with score4.
        /// Button names other than the four cases do nothing.
        /// </summary>
        private void swap_Click(object sender, RoutedEventArgs e) {
            var button = (Button)sender;

            string temp_player = "";
            string temp_score = "";
            switch (button.Name.ToString()) {
                case "p12":
                    temp_player = player1.Text;
                    player1.Text = player2.Text;
                    player2.Text = temp_player;
                    temp_score = score1.Text;
                    score1.Text = score2.Text;
                    score2.Text = temp_score;
                    break;
                case "p13":
                    temp_player = player1.Text;
                    player1.Text = player3.Text;
                    player3.Text = temp_player;
                    temp_score = score1.Text;
                    score1.Text = score3.Text;
                    score3.Text = temp_score;
                    break;
                case "p24":
                    temp_player = player2.Text;
                    player2.Text = player4.Text;
                    player4.Text = temp_player;
                    temp_score = score2.Text;
                    score2.Text = score4.Text;
                    score4.Text = temp_score;
                    break;
                case "p34":
                    temp_player = player3.Text;
                    player3.Text = player4.Text;
                    player4.Text = temp_player;
                    temp_score = score3.Text;
                    score3.Text = score4.Text;
                    score4.Text = temp_score;
                    break;
            }
        }

        /// <summary>
        /// Button names follow p&lt;player&gt;&lt;u|d&gt;, adding or subtracting one. There is no
        /// lower bound: score3 at "0" with p3d becomes "-1".
        /// </summary>
        private void score_Click(object sender, RoutedEventArgs e) {
            var button = (Button)sender;

            switch (button.Name.ToString()) {
                case "p1u":
                    score1.Text = (int.Parse(score1.Text) + 1).ToString();
                    break;
                case "p1d":
                    score1.Text = (int.Parse(score1.Text) - 1).ToString();
                    break;
                case "p2u":
                    score2.Text = (int.Parse(score2.Text) + 1).ToString();
                    break;
                case "p2d":
                    score2.Text = (int.Parse(score2.Text) - 1).ToString();
                    break;
                case "p3u":
                    score3.Text = (int.Parse(score3.Text) + 1).ToString();
                    break;
                case "p3d":
                    score3.Text = (int.Parse(score3.Text) - 1).ToString();
                    break;
                case "p4u":
                    score4.Text = (int.Parse(score4.Text) + 1).ToString();
                    break;
                case "p4d":
                    score4.Text = (int.Parse(score4.Text) - 1).ToString();
                    break;
            }
        }

        /// <summary>
        /// While a score box has focus, the Up arrow adds one and the Down arrow subtracts one; any
        /// other key is ignored here.
        /// </summary>
        private void scoreBox_KeyDown(object sender, KeyEventArgs e) {
            TextBox text = (TextBox)sender;

            if (e.IsDown && e.Key == Key.Up) {
                switch (text.Name.ToString()) {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) + 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) + 1).ToString();
                        break;
                    case "score3":
                        score3.Text = (int.Parse(score3.Text) + 1).ToString();
                        break;
                    case "score4":
                        score4.Text = (int.Parse(score4.Text) + 1).ToString();
                        break;
                }
            }
            if (e.IsDown && e.Key == Key.Down) {
                switch (text.Name.ToString()) {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) - 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) - 1).ToString();
                        break;
                    case "score3":
                        score3.Text = (int.Parse(score3.Text) - 1).ToString();
                        break;
                    case "score4":
                        score4.Text = (int.Parse(score4.Text) - 1).ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Only the four scores are cleared; names, match and game are kept.
        /// </summary>
        private void reset_Click(object sender, RoutedEventArgs e) {
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";
        }

        private void copy_Click(object sender, RoutedEventArgs e) {
            var item = (MenuItem)sender;

            // A count of 2 splits only at the first "||": "Alice || Al || x" gives "Alice " and "
            // Al || x", and text without "||" gives a single element.
            string[] matchInfo = match.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] gameInfo = game.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player1Info = player1.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player2Info = player2.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player3Info = player3.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player4Info = player4.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);

            string gameText = "";
            string matchText = "";
            string player1Text = "";
            string player2Text = "";
            string player3Text = "";
            string player4Text = "";

            // "B" takes the part after the first "||" and any other value takes the part before
            // it; with a single element, both choices yield the whole text, trimmed.
            switch (Generic.aorb) {
                case "B":
                    gameText = gameInfo.Last().Trim();
                    matchText = matchInfo.Last().Trim();
                    player1Text = player1Info.Last().Trim();
                    player2Text = player2Info.Last().Trim();
                    player3Text = player3Info.Last().Trim();
                    player4Text = player4Info.Last().Trim();
                    break;
                default:
                    gameText = gameInfo[0].Trim();
                    matchText = matchInfo[0].Trim();
                    player1Text = player1Info[0].Trim();
                    player2Text = player2Info[0].Trim();
                    player3Text = player3Info[0].Trim();
                    player4Text = player4Info[0].Trim();
                    break;
            }
            // Each layout below continues the title directly after player 1.
            string copyText = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " ";

            // cvs puts versus between all four players, c12 pairs 1 with 2 against 3 with 4, c13
            // pairs 1 with 3 against 2 with 4, and c14 pairs 1 with 4 against 2 with 3. With
            // versus set to "vs" and teams to "&", c13 gives "... - A & C vs B & D". Any other
            // item name leaves the title ending at player 1.
            switch (item.Name) {
                case "cvs":
                    copyText += Generic.versus + " " + player2Text + " " + Generic.versus + " " + player3Text + " " + Generic.versus + " " + player4Text;
                    break;
                case "c12":
                    copyText += Generic.teams + " " + player2Text + " " + Generic.versus + " " + player3Text + " " + Generic.teams + " " + player4Text;
                    break;
                case "c13":
                    copyText += Generic.teams + " " + player3Text + " " + Generic.versus + " " + player2Text + " " + Generic.teams + " " + player4Text;
                    break;
                case "c14":
                    copyText += Generic.teams + " " + player4Text + " " + Generic.versus + " " + player2Text + " " + Generic.teams + " " + player3Text;
                    break;
            }
            // Characters that are not allowed in file names become spaces. Then every {{...}} span
            // is removed, matching as little as possible, and runs of whitespace collapse to one
            // space, so "A  {{note}} B" ends as "A B".
            foreach (char c in Path.GetInvalidFileNameChars()) {
                copyText = copyText.Replace(c, ' ');
            }
            copyText = Regex.Replace(copyText, "{{.+?}}", "").Trim();
            copyText = Regex.Replace(copyText, @"\s+", " ").Trim();

            Clipboard.SetText(copyText);
        }

        private void copyMenu_Click(object sender, RoutedEventArgs e) {
            // Anchoring the menu to this control places it relative to the tab instead of the
            // clicked button.
            copyMenu.PlacementTarget = this;
            copyMenu.IsOpen = true;
        }

        /// <summary>
        /// The Tag reads "key;field[;combo[;more combos...]]". key names the stored list, field
        /// names the public collection to edit, combo names the box to refill (key itself when
        /// absent), and any further names are boxes to reorder. A name that does not match a
        /// ComboBox leaves combo null.
        /// </summary>
        private void database_Click(object sender, RoutedEventArgs e) {
            var item = (MenuItem)sender;
            string[] tag = item.Tag.ToString().Split(';');
            var combo = FindName(tag.Length > 2 ? tag[2] : tag[0]) as ComboBox;
            var obvs = ((ObservableCollection<string>)this.GetType().GetField(tag[1]).GetValue(this));
            var popup = new DataEdit(tag[1], obvs);
            popup.Owner = parent;
            if (popup.ShowDialog() == true) {
                // The shown texts are captured before ReplaceCombo and written back after it, so
                // the displayed entries survive replacing the list. player2 to player4 are
                // captured because they share the players collection; combo is restored last so
                // its own saved text wins.
                var text = combo.Text;
                var text2 = player2.Text;
                var text3 = player3.Text;
                var text4 = player4.Text;
                Generic.ReplaceCombo(combo, obvs, popup.result);
                player4.Text = text4;
                player3.Text = text3;
                player2.Text = text2;
                combo.Text = text;
                // The refilled list is saved straight away under the key in tag[0], without
                // waiting for a save or a backup.
                Generic.ExportCombo(tabData[2], tag[0], combo);
                // Names from index 3 on are extra boxes bound to the same collection, and each is
                // reordered against the new list.
                if (tag.Length > 3) {
                    for (int i = 3; i < tag.Length; i++) {
                        combo = FindName(tag[i]) as ComboBox;
                        Generic.ReorderCombo(combo, obvs);
                    }
                }
            }
        }
    }
}
