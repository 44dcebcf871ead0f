/*
 * Drives one scoreboard tab of two players, two scores, a match and a game, keeping per-field
 * settings and combo lists in storage keyed by the tab name in tabData[2]. The constructor loads
 * those lists and settings, getList snapshots the current values, and save_Click writes that
 * snapshot out as XML and through OutputWss. Any edit paints the save button with a gradient until
 * the next save clears it. When backup on exit is checked, data_Export is hooked to the main
 * window's Closing event so lists and settings are written out as the window closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Scoreboard_Assistant
{
    public partial class Scoreboard2 : UserControl, IGetList
    {
        /// <summary>
        /// These must stay public fields with these exact names, because database_Click finds them
        /// by name with Type.GetField, which only sees public fields. The players collection also
        /// serves both player combos.
        /// </summary>
        public ObservableCollection<string> players = new ObservableCollection<string>();
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();

        /// <summary>
        /// Settings for each output field, keyed by the same names used in getList, data_Export and
        /// the menu Tags read in defaults_Click; a Tag that is not one of these six keys makes the
        /// lookup throw.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            { "player1", new Dictionary<string, string>() },
            { "player2", new Dictionary<string, string>() },
            { "score1", new Dictionary<string, string>() },
            { "score2", new Dictionary<string, string>() },
            { "match", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() }
        };

        /// <summary>
        /// Index 2 of tabData is the tab's name, used as the storage key and the registered control
        /// name; index 3 holds "true" or "false" for backup on exit.
        /// </summary>
        MainWindow parent; string[] tabData;

        public Scoreboard2(MainWindow mainWindow, string[] tabInfo)
        {
            InitializeComponent();

            //store the necessary info
            parent = mainWindow; tabData = tabInfo;
            // Registering under the tab name plus "_control" lets the main window find this
            // control by name; registering a name that is already taken throws, so tab names must
            // be unique.
            parent.RegisterName(tabData[2] + "_control", this);

            //restore the setting for 'backup on exit'
            autoBackup.IsChecked = tabData[3] == "true" ? true : false;

            //load the names from xml combobox
            Generic.ImportCombo(tabData[2], "player", player1, players);
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);

            //load the fieldnames from xml textboxwithname
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1, null);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2, null);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);

            //bind combobox
            player2.ItemsSource = players;

            //start from zero
            score1.Text = "0"; score2.Text = "0";
        }

        /// <summary>
        /// Builds the rows to output: one OutputData call per field in a fixed order, then a final
        /// "visible" row holding "true" or "false".
        /// </summary>
        public List<string[]> getList()
        {
            var nodeData = new List<string[]>();
            Generic.OutputData(nodeData, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(nodeData, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(nodeData, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(nodeData, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(nodeData, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(nodeData, tabData[2], "game", game.Text, fields["game"]);
            nodeData.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

            return nodeData;
        }

        /// <summary>
        /// Lists are updated and reordered first, and only then is the snapshot taken and written;
        /// clearing the background removes the unsaved highlight.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e)
        {
            //update itemsources with modifieddata
            Generic.UpdateCombo(player1, players, null);
            Generic.UpdateCombo(player2, players, null);
            Generic.UpdateCombo(match, matches, null);
            Generic.UpdateCombo(game, games, null);
            Generic.ReorderCombo(player1, players);
            Generic.ReorderCombo(player2, players);
            Generic.ReorderCombo(match, matches);
            Generic.ReorderCombo(game, games);
            var nodeData = getList();

            //actual output
            Generic.OutputXml(nodeData, tabData[2], null);
            Generic.OutputWss(nodeData, tabData[2]);

            saveButton.ClearValue(Control.BackgroundProperty);
        }
        private void remove_Click(object sender, RoutedEventArgs e) { Generic.RemoveClick(parent.tabControl); }
        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // The handler is removed with a new delegate to the same method, which works because
            // delegates compare equal by target and method.
            if (autoBackup.IsChecked)
            {
                parent.Closing += new CancelEventHandler(data_Closing);
                tabData[3] = "true";
            }
            else
            {
                parent.Closing -= new CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }
            // Writes the changed settings back to the tab's Tag; if the name does not resolve to a
            // TabItem, the Tag is left as it was.
            var tab = parent.FindName(tabData[2]);
            if (tab is TabItem) { ((TabItem)tab).Tag = tabData; }
        }

        private void data_Click(object sender, RoutedEventArgs e) { data_Export(); }
        private void data_Closing(object s, CancelEventArgs e) { data_Export(); }
        private void data_Export()
        {
            // Only player1 is exported for the player list, since both player boxes share one
            // collection.
            Generic.ExportCombo(tabData[2], "player", player1);
            Generic.ExportCombo(tabData[2], "match", match);
            Generic.ExportCombo(tabData[2], "game", game);
            Generic.ExportField(tabData[2], "player1", fields["player1"]);
            Generic.ExportField(tabData[2], "player2", fields["player2"]);
            Generic.ExportField(tabData[2], "score1", fields["score1"]);
            Generic.ExportField(tabData[2], "score2", fields["score2"]);
            Generic.ExportField(tabData[2], "match", fields["match"]);
            Generic.ExportField(tabData[2], "game", fields["game"]);
        }

        private void scoreBox_Changed(object sender, TextChangedEventArgs e)
        {
            saveButton.Background = Generic.gradient;

            // Rewrites the box as a plain integer, so "007" becomes "7", and "", "abc" or a value
            // too large for int becomes "0". The int.Parse calls in score_Click and
            // scoreBox_KeyDown depend on this.
            var sb = (TextBox)sender; int n;
            if (int.TryParse(sb.Text, out n))
            { sb.Text = n.ToString(); }
            else
            { sb.Text = "0"; }
        }
        private void textBox_Changed(object sender, RoutedEventArgs e)
        { saveButton.Background = Generic.gradient; }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;
            var fe = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            fe.Owner = parent;
            if (fe.ShowDialog() == true)
            { fields[mi.Tag.ToString()] = fe.field; }
        }
        private void swap_Click(object sender, RoutedEventArgs e)
        {
            var t = player1.Text; player1.Text = player2.Text; player2.Text = t;
            var x = score1.Text; score1.Text = score2.Text; score2.Text = x;
        }

        private void score_Click(object sender, RoutedEventArgs e)
        {
            // The button's name chooses the score and direction, so p1u adds one to score1 and p2d
            // takes one from score2; any other name changes nothing.
            switch (((Button)sender).Name.ToString())
            {
                case "p1u":
                    score1.Text = (int.Parse(score1.Text) + 1).ToString(); break;
                case "p1d":
                    score1.Text = (int.Parse(score1.Text) - 1).ToString(); break;
                case "p2u":
                    score2.Text = (int.Parse(score2.Text) + 1).ToString(); break;
                case "p2d":
                    score2.Text = (int.Parse(score2.Text) - 1).ToString(); break;
                default: break;
            }
        }
        private void scoreBox_KeyDown(object sender, KeyEventArgs e)
        {
            var sb = (TextBox)sender;
            // Up adds one and Down takes one from whichever score box has the key press.
            if (e.IsDown && e.Key == Key.Up)
            {
                switch (sb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) + 1).ToString(); break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) + 1).ToString(); break;
                    default: break;
                }
            }
            if (e.IsDown && e.Key == Key.Down)
            {
                switch (sb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) - 1).ToString(); break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) - 1).ToString(); break;
                    default: break;
                }
            }
        }
        private void reset_Click(object sender, RoutedEventArgs e)
        { score1.Text = "0"; score2.Text = "0"; }

        private void copy_Click(object sender, RoutedEventArgs e)
        {
            // Splitting on "||" with a count of 2 gives at most two parts, so "Ann || A." becomes
            // "Ann " and " A."; text without "||" gives one part, which serves as both first and
            // last.
            var matchInfo = match.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            var gameInfo = game.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            var player1Info = player1.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            var player2Info = player2.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);

            string gameText = "", matchText = "", player1Text = "", player2Text = "";
            // When aorb is "B" the part after "||" is used, otherwise the part before it.
            switch (Generic.aorb)
            {
                case "B":
                    gameText = gameInfo.Last().Trim(); matchText = matchInfo.Last().Trim(); player1Text = player1Info.Last().Trim(); player2Text = player2Info.Last().Trim();
                    break;
                default:
                    gameText = gameInfo[0].Trim(); matchText = matchInfo[0].Trim(); player1Text = player1Info[0].Trim(); player2Text = player2Info[0].Trim();
                    break;
            }
            // With prefix "Cup", game "Final", an empty match, players "Ann||A" and "Bo" and
            // versus "vs", this yields "Cup - Final  - Ann vs Bo".
            var copyText = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " " + Generic.versus + " " + player2Text;
            // Characters that are not allowed in file names become spaces.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            { copyText = copyText.Replace(c, ' '); }
            // Non-greedy, so "{{a}} X {{b}}" loses both placeholders and keeps " X ".
            copyText = Regex.Replace(copyText, "{{.+?}}", "").Trim();
            // Collapsing whitespace turns the earlier example into "Cup - Final - Ann vs Bo".
            copyText = Regex.Replace(copyText, @"\s+", " ").Trim();
            Clipboard.SetText(copyText);
        }

        private void database_Click(object sender, RoutedEventArgs e)
        {
            // The Tag reads "storageKey;fieldName" with an optional third part naming the combo to
            // edit and further parts naming combos to reorder; "player;players;player1;player2"
            // edits player1's list, exports it as "player" and reorders player2.
            string[] tag = ((MenuItem)sender).Tag.ToString().Split(';');
            var combo = FindName(tag.Length > 2 ? tag[2] : tag[0]) as ComboBox;
            var items = (ObservableCollection<string>)this.GetType().GetField(tag[1]).GetValue(this);

            var dialog = new DataEdit(tag[1], items);
            dialog.Owner = parent;
            if (dialog.ShowDialog() == true)
            {
                // Both texts are saved before the list is replaced and put back after it, so the
                // shown values survive; player2 is included because it shares the players
                // collection.
                var text = combo.Text;
                var text2 = player2.Text;
                Generic.ReplaceCombo(combo, items, dialog.result);
                player2.Text = text2;
                combo.Text = text;
                Generic.ExportCombo(tabData[2], tag[0], combo);
                if (tag.Length > 3)
                {
                    // Reordering starts at index 3, so a Tag with three parts or fewer reorders
                    // nothing.
                    for (int n = 3; n < tag.Length; n++)
                    {
                        combo = FindName(tag[n]) as ComboBox;
                        Generic.ReorderCombo(combo, items);
                    }
                }
            }
        }
    }
}
