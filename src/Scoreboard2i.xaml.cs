/*
 * Drives a two-player scoreboard tab whose storage is keyed by tabData[2]. The constructor fills
 * the name, match and game combo boxes, the image lists and the per-output field settings from
 * that storage, and later edits mark the save button as unsaved. Saving pushes combo text into the
 * shared collections, writes both selected image paths, and passes the ordered list from getList
 * to the XML and WSS writers. The fields dictionary is shared state: imports fill it,
 * defaults_Click replaces entries in it, and outputs and exports read it. A separate export copies
 * combo lists and field settings back to storage, either on demand or when the main window closes
 * if auto backup is on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Input;

namespace Scoreboard_Assistant
{
    /// <summary>
    /// Scoreboard2i.xaml
    /// </summary>
    public partial class Scoreboard2i : UserControl, IGetList
    {
        MainWindow parent;
        /// <summary>
        /// Tab descriptor: index 2 is the tab key used for every storage call and for naming, and
        /// index 3 holds the auto backup flag as "true" or "false".
        /// </summary>
        string[] tabData;

        /// <summary>
        /// These are public so that database_Click can look them up by field name through
        /// reflection; player1 and player2 both draw from players.
        /// </summary>
        public ObservableCollection<string> players = new ObservableCollection<string>();
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();

        /// <summary>
        /// Holds one settings dictionary per output name. ImportField fills each one, and
        /// OutputData and ExportField read it; defaults_Click swaps a whole inner dictionary.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            {"player1",new Dictionary<string,string>() },
            {"player2",new Dictionary<string,string>() },
            {"score1",new Dictionary<string,string>() },
            {"score2",new Dictionary<string,string>() },
            {"image1",new Dictionary<string,string>() },
            {"image2",new Dictionary<string,string>() },
            {"match",new Dictionary<string,string>() },
            {"game",new Dictionary<string,string>() }
        };

        public Scoreboard2i(MainWindow mainWindow, string[] tabInfo)
        {
            InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;

            // Registers this control under the tab key plus "_control" so it can be found by name
            // through the main window.
            parent.RegisterName(tabData[2] + "_control", this);

            // Any value other than exactly "true" leaves auto backup unchecked.
            autoBackup.IsChecked = (tabData[3] == "true") ? true : false;

            Generic.ImportCombo(tabData[2], "player", player1, players);
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);
            Generic.ImportGrfx(tabData[2], image1, images);
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2);
            Generic.ImportField(tabData[2], "image1", fields["image1"]);
            Generic.ImportField(tabData[2], "image2", fields["image2"]);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);

            // player2 shares the players collection and image2 shares image1's items, so both
            // sides pick from the same lists and swap_Click can exchange indexes directly.
            player2.ItemsSource = players;
            score1.Text = "0";
            score2.Text = "0";
            image2.ItemsSource = image1.ItemsSource;
            // Index 0 selects the first image; with no images loaded nothing is selected, which
            // save_Click reports through its NullReferenceException handler.
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the ordered output entries with one OutputData call per field, passing its
        /// current text and stored settings, then appends a plain visible pair that bypasses the
        /// field settings.
        /// </summary>
        public List<string[]> getList()
        {
            List<string[]> list = new List<string[]>();

            Generic.OutputData(list, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(list, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(list, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(list, tabData[2], "score2", score2.Text, fields["score2"]);
            // Image entries carry the item's Name, while save_Click writes the item's Path through
            // OutputGrfx.
            Generic.OutputData(list, tabData[2], "image1", ((ImageItem)image1.SelectedItem).Name.ToString(), fields["image1"]);
            Generic.OutputData(list, tabData[2], "image2", ((ImageItem)image2.SelectedItem).Name.ToString(), fields["image2"]);
            Generic.OutputData(list, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(list, tabData[2], "game", game.Text, fields["game"]);
            list.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

            return list;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every combo is updated before any is reordered; player1 and player2 both update
                // the single players collection.
                Generic.UpdateCombo(player1, players);
                Generic.UpdateCombo(player2, players);
                Generic.UpdateCombo(match, matches);
                Generic.UpdateCombo(game, games);
                Generic.ReorderCombo(player1, players);
                Generic.ReorderCombo(player2, players);
                Generic.ReorderCombo(match, matches);
                Generic.ReorderCombo(game, games);

                // With no image selected, SelectedItem is null and reading Path throws
                // NullReferenceException, caught below; the combo updates above have already run
                // by then.
                Generic.OutputGrfx(tabData[2], "image1", ((ImageItem)image1.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2", ((ImageItem)image2.SelectedItem).Path.ToString());

                // One list feeds both writers, so they get the same entries in the same order.
                List<string[]> list = getList();
                Generic.OutputXml(list, tabData[2]);
                Generic.OutputWss(list, tabData[2]);
            }
            catch (NullReferenceException)
            {
                MessageBox.Show("Unable to save image outputs as no input database exists.\n" + @"Please add some PNG images to the ""input\" + tabData[2] + @""" folder." + "\n\n" + @"Then right click the [Save] button and select [Parse Folder].");
            }
            catch (Exception ex)
            {
                // Any other failure returns before the highlight is cleared, so the tab still
                // shows as unsaved.
                MessageBox.Show(ex.Message);
                return;
            }

            // Clears the "unsaved" highlight after a save, or after the no-images message.
            saveButton.ClearValue(BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            Generic.RemoveClick(parent.tabControl);
        }

        private void parse_Click(object sender, RoutedEventArgs e)
        {
            // Re-reads this tab's images and selects the first one on both sides.
            Generic.ImportGrfx(tabData[2], image1, images);
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
        }

        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Subscribing to Closing makes data_Export run when the main window closes; unchecking
            // removes that handler.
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
            // Stores the updated descriptor on the TabItem named by the tab key so the flag
            // travels with the tab; if that name is not a TabItem, nothing is stored.
            Object item = parent.FindName(tabData[2]);
            if (item is TabItem) { ((TabItem)item).Tag = tabData; }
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
        /// Writes the three combo lists and six field settings back to storage; the image1 and
        /// image2 settings are not part of this export.
        /// </summary>
        private void data_Export()
        {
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

        /// <summary>
        /// Marks the tab unsaved, then normalizes the box to an integer: "007" becomes "7", "-2"
        /// stays "-2", and "" or "abc" becomes "0", which keeps the int.Parse calls in the score
        /// handlers working on a number.
        /// </summary>
        private void scoreBox_Changed(object sender, TextChangedEventArgs e)
        {
            saveButton.Background = Generic.gradient;
            TextBox tb = (TextBox)sender;
            int value;
            if (int.TryParse(tb.Text, out value))
            {
                tb.Text = value.ToString();
            }
            else
            {
                tb.Text = "0";
            }
        }

        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The menu item's Header is the dialog caption and its Tag is the fields key; only a
            // confirmed dialog replaces that key's settings.
            FieldEdit getField = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]) { Owner = parent };
            if (getField.ShowDialog() == true) fields[mi.Tag.ToString()] = getField.field;
        }

        /// <summary>
        /// Exchanges everything tied to a side (names, scores and image selections) and leaves
        /// match and game untouched.
        /// </summary>
        private void swap_Click(object sender, RoutedEventArgs e)
        {
            string keep = player1.Text;
            player1.Text = player2.Text;
            player2.Text = keep;
            keep = score1.Text;
            score1.Text = score2.Text;
            score2.Text = keep;
            int index = image1.SelectedIndex;
            image1.SelectedIndex = image2.SelectedIndex;
            image2.SelectedIndex = index;
        }

        /// <summary>
        /// The button name encodes the player and direction; there is no lower bound, so "0" with
        /// p1d gives "-1".
        /// </summary>
        private void score_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name.ToString()) // Increase/decrease score
            {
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
            }
        }

        /// <summary>
        /// The Up and Down arrows step the focused score box by one, in the same way as the
        /// buttons.
        /// </summary>
        private void scoreBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (e.IsDown && e.Key == Key.Up)
            {
                switch (tb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) + 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) + 1).ToString();
                        break;
                }
            }
            if (e.IsDown && e.Key == Key.Down)
            {
                switch (tb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (int.Parse(score1.Text) - 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (int.Parse(score2.Text) - 1).ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Resets only the scores; names and images stay as they are.
        /// </summary>
        private void reset_Click(object sender, RoutedEventArgs e)
        {
            score1.Text = "0";
            score2.Text = "0";
        }

        private void copy_Click(object sender, RoutedEventArgs e)
        {
            // Each entry may hold two forms separated by "||". Splitting into at most two parts
            // keeps any further "||" inside the second part: "Grand Final || GF" gives "Grand
            // Final " and " GF", and text without "||" gives a single part, so the first and last
            // parts are the same.
            string[] matchInfo = match.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] gameInfo = game.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player1Info = player1.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player2Info = player2.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string gameText = "";
            string matchText = "";
            string player1Text = "";
            string player2Text = "";
            string title;

            // An aorb of "B" takes the last part and anything else takes the first, so the example
            // above yields "GF" or "Grand Final" after trimming.
            switch (Generic.aorb)
            {
                case "B":
                    gameText = gameInfo.Last().Trim();
                    matchText = matchInfo.Last().Trim();
                    player1Text = player1Info.Last().Trim();
                    player2Text = player2Info.Last().Trim();
                    break;
                default:
                    gameText = gameInfo[0].Trim();
                    matchText = matchInfo[0].Trim();
                    player1Text = player1Info[0].Trim();
                    player2Text = player2Info[0].Trim();
                    break;
            }

            title = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " " + Generic.versus + " " + player2Text;

            // Makes the title usable as a file name. Invalid file name characters become spaces,
            // then each {{...}} section is removed by shortest match ("a{{x}}b{{y}}" becomes
            // "ab"), and finally runs of whitespace collapse to one space.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                title = title.Replace(c, ' ');
            }
            title = Regex.Replace(title, @"{{.+?}}", "").Trim();
            title = Regex.Replace(title, @"\s+", " ").Trim();
            Clipboard.SetText(title);
        }

        private void database_Click(object sender, RoutedEventArgs e) // Show database window
        {
            // The Tag is semicolon-separated. Part 0 names the combo and is the export key, part 1
            // names the public collection field, an optional part 2 names a different combo to
            // edit, and parts from 3 on name combos to reorder afterwards.
            string[] tag = ((MenuItem)sender).Tag.ToString().Split(';');
            ComboBox target = this.FindName(tag.Length > 2 ? tag[2] : tag[0]) as ComboBox;
            // GetField without binding flags finds only public fields, so the named collection
            // must be one of the public ones.
            ObservableCollection<string> items = (ObservableCollection<string>)this.GetType().GetField(tag[1]).GetValue(this);
            DataEdit getData = new DataEdit(tag[1], items) { Owner = parent };
            if (getData.ShowDialog() == true)
            {
                // Saves the target's text and player2's text, since player2 also shows the players
                // collection, and restores both after ReplaceCombo changes the items.
                string temp = target.Text;
                string temp2 = player2.Text;
                Generic.ReplaceCombo(target, items, getData.result);
                player2.Text = temp2;
                target.Text = temp;
                // Saves the edited list to storage under part 0 of the Tag.
                Generic.ExportCombo(tabData[2], tag[0], target);

                if (tag.Length > 3)
                {
                    for (int i = 3; i < tag.Length; i++)
                    {
                        target = this.FindName(tag[i]) as ComboBox;
                        Generic.ReorderCombo(target, items);
                    }
                }
            }
        }
    }
}
