/*
 * Backs a four-player scoreboard tab. It loads saved name lists, image choices and per-field
 * output settings for the tab named by tabData[2], lets the user edit names, scores and images,
 * and writes them out on save. save_Click first stores the combo lists and image paths. It then
 * takes getList's rows of current values and field settings and hands them to both the XML and Wss
 * writers. data_Export saves the combo lists and field settings on request, or when the window
 * closes while auto backup is checked. Every Generic call is keyed by tabData[2], so that string
 * ties this control's inputs and outputs together.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace Scoreboard_Assistant
{
    public partial class Scoreboard4i : UserControl, IGetList
    {
        // Information needed for later
        private MainWindow parent;
        /// <summary>
        /// Tab settings from the caller. Index 2 is the tab name, which keys every import and
        /// export and the registered control name. Index 3 holds the auto backup flag as "true" or
        /// "false". The same array is written back to the TabItem's Tag when that flag changes.
        /// </summary>
        private string[] tabData;

        // Database related variables
        public ObservableCollection<string> players = new ObservableCollection<string>();
        /// <summary>
        /// These lists are public because database_Click finds them by field name through
        /// reflection, and Type.GetField with only a name returns public instance fields alone.
        /// Renaming one breaks every menu whose Tag names it.
        /// </summary>
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();
        /// <summary>
        /// After ImportGrfx, image2 to image4 reuse image1's ItemsSource, so all four image boxes
        /// offer the same entries.
        /// </summary>
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();

        // Data output fields
        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            {"player1", new Dictionary<string, string>()},
            {"player2", new Dictionary<string, string>()},
            {"player3", new Dictionary<string, string>()},
            {"player4", new Dictionary<string, string>()},
            {"score1", new Dictionary<string, string>()},
            {"score2", new Dictionary<string, string>()},
            {"score3", new Dictionary<string, string>()},
            {"score4", new Dictionary<string, string>()},
            {"image1", new Dictionary<string, string>()},
            {"image2", new Dictionary<string, string>()},
            {"image3", new Dictionary<string, string>()},
            {"image4", new Dictionary<string, string>()},
            {"match", new Dictionary<string, string>()},
            {"game", new Dictionary<string, string>()},
        };

        // Initial setup (retrieve data)
        public Scoreboard4i(MainWindow mainWindow, string[] tabInfo)
        {
            // InitializeComponent has to run first, since it creates the named controls that every
            // following line reads. Each ImportField below fills one entry of fields, the fourteen
            // setting maps keyed by output name. defaults_Click replaces an entry, and getList and
            // data_Export read them.
            InitializeComponent();
            parent = mainWindow;
            tabData = tabInfo;

            // Register user control as a named object within the window context
            // so it can be referenced later
            parent.RegisterName(tabData[2] + "_control", this);

            // Set bound variables
            autoBackup.IsChecked = tabData[3] == "true";

            // Setup player data
            Generic.ImportCombo(tabData[2], "player", player1, players);
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);
            Generic.ImportGrfx(tabData[2], image1, images);

            // Get default settings for data fields
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "player3", fields["player3"], player3, label_p3);
            Generic.ImportField(tabData[2], "player4", fields["player4"], player4, label_p4);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2);
            Generic.ImportField(tabData[2], "score3", fields["score3"], score3);
            Generic.ImportField(tabData[2], "score4", fields["score4"], score4);
            // The image slots get only their setting map, with no control or label, since getList
            // takes their values from the selected ImageItem.
            Generic.ImportField(tabData[2], "image1", fields["image1"]);
            // Each image slot takes its defaults from its own entry, while data_Export writes no
            // image fields back, so image defaults are only read, never saved.
            Generic.ImportField(tabData[2], "image2", fields["image2"]);
            Generic.ImportField(tabData[2], "image3", fields["image3"]);
            Generic.ImportField(tabData[2], "image4", fields["image4"]);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);

            // player1 is filled by ImportCombo above, and the other three player boxes show that
            // same collection, so a name added for one is offered in all four.
            player2.ItemsSource = players;
            player3.ItemsSource = players;
            player4.ItemsSource = players;
            // Scores start at zero rather than any saved value, so Int32.Parse in the score
            // handlers has a number from the first click.
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";

            // Copy the same image list that is imported to other fields
            image2.ItemsSource = image1.ItemsSource;
            image3.ItemsSource = image1.ItemsSource;
            image4.ItemsSource = image1.ItemsSource;

            // This makes sure the images are empty if nothing was imported from parsing the folder
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the output rows in a fixed order: four players, four scores, four image names,
        /// match, game, then a visible row. Each OutputData call gets the tab name, field key,
        /// current text and that field's setting map. Image rows use the selected ImageItem's Name,
        /// while save_Click stores its Path separately.
        /// </summary>
        public List<string[]> getList()
        {
            List<string[]> output = new List<string[]>();

            // Data exporting (data to input)
            Generic.OutputData(output, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(output, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(output, tabData[2], "player3", player3.Text, fields["player3"]);
            Generic.OutputData(output, tabData[2], "player4", player4.Text, fields["player4"]);
            Generic.OutputData(output, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(output, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(output, tabData[2], "score3", score3.Text, fields["score3"]);
            Generic.OutputData(output, tabData[2], "score4", score4.Text, fields["score4"]);
            Generic.OutputData(output, tabData[2], "image1", ((ImageItem)image1.SelectedItem).Name.ToString(), fields["image1"]);
            Generic.OutputData(output, tabData[2], "image2", ((ImageItem)image2.SelectedItem).Name.ToString(), fields["image2"]);
            Generic.OutputData(output, tabData[2], "image3", ((ImageItem)image3.SelectedItem).Name.ToString(), fields["image3"]);
            Generic.OutputData(output, tabData[2], "image4", ((ImageItem)image4.SelectedItem).Name.ToString(), fields["image4"]);
            Generic.OutputData(output, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(output, tabData[2], "game", game.Text, fields["game"]);

            // Signal when visible and when not
            output.Add(new string[] { "visible", (visible.IsChecked == true) ? "true" : "false" });

            return output;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All six UpdateCombo calls finish before the first ReorderCombo, and the four
                // player boxes all pass the same players collection.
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
                // With an empty image list SelectedItem is null, so reading Path throws
                // NullReferenceException. The first catch turns that into the no-images message,
                // and the XML and Wss writes below are skipped.
                Generic.OutputGrfx(tabData[2], "image1", ((ImageItem)image1.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2", ((ImageItem)image2.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image3", ((ImageItem)image3.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image4", ((ImageItem)image4.SelectedItem).Path.ToString());

                // One list from getList feeds both writers, so the XML and Wss outputs hold the
                // same values.
                List<string[]> finaldata = getList();
                Generic.OutputXml(finaldata, tabData[2]);
                Generic.OutputWss(finaldata, tabData[2]);
            }
            catch (NullReferenceException)
            {
                MessageBox.Show("Unable to save image outputs as no input database exists.\n" +
                    "Please add some PNG images to the \"input\\" + tabData[2] + "\" folder.\n\n" +
                    "Then right click the [Save] button and select [Parse Folder].");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // Runs after a save, or after the no-images message, so the changed-data highlight
            // is removed then; any other failure returns above and keeps it.
            saveButton.ClearValue(BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            Generic.RemoveClick(parent.tabControl);
        }

        private void parse_Click(object sender, RoutedEventArgs e)
        {
            // Figure out the graphic inputs automatically by scanning folder
            Generic.ImportGrfx(tabData[2], image1, images);
            // The scan may change the entries, so all four selections go back to the first one, as
            // in the constructor. With no images found, nothing stays selected.
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
        }

        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Checking subscribes data_Closing to the window's Closing event and unchecking
            // removes it, so the combo lists and field settings are saved on exit only while the
            // box is checked.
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

            // Update the tag data
            object control = parent.FindName(tabData[2]);
            if (control is TabItem)
            {
                ((TabItem)control).Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        private void data_Closing(object sender, CancelEventArgs e)
        {
            // Runs while the window closes and leaves e.Cancel alone, so the close goes ahead
            // after the export.
            data_Export();
        }

        private void data_Export()
        {
            // Export the combo box data associated with this tab so
            // next time it can be recalled for quick input
            Generic.ExportCombo(tabData[2], "player", player1);
            // The player list is exported only from player1, since all four player boxes show the
            // same players collection.
            Generic.ExportCombo(tabData[2], "match", match);
            Generic.ExportCombo(tabData[2], "game", game);

            // Export the match data fields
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

        private void scoreBox_Changed(object sender, TextChangedEventArgs e)
        {
            // Any edit marks the save button first, then the text is rewritten from its parsed
            // value. For example " 5 ", "007" and "+3" become "5", "7" and "3", while "abc", an
            // empty box or a number beyond the int range becomes "0".
            saveButton.Background = Generic.gradient;
            TextBox scoreBox = (TextBox)sender;
            int value;

            // Error checking input into score box
            if (Int32.TryParse(scoreBox.Text, out value))
            {
                // Writing Text back raises this handler again, but the new text parses to the same
                // value, so it settles there.
                scoreBox.Text = value.ToString();
            }
            else
            {
                scoreBox.Text = "0";
                return;
            }
        }

        // Called by multiple controls to notify the save button to enable
        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            // Only the background changes here, and save_Click clears it after a save.
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            // The MenuItem's Tag must be one of the fourteen keys in fields, and its Header is
            // passed to FieldEdit with the current map. The map is replaced with window.field only
            // when the dialog returns true, so cancelling keeps the old settings.
            MenuItem mi = (MenuItem)sender;
            FieldEdit window = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            window.Owner = parent;
            if (window.ShowDialog() == true)
            {
                fields[mi.Tag.ToString()] = window.field;
            }
        }

        private void swap_Click(object sender, RoutedEventArgs e)
        {
            // Swap the data of two player slots
            Button button = (Button)sender;
            // Each case swaps the text, score and selected image of one pair. Only the pairs 1-2,
            // 1-3, 2-4 and 3-4 exist, and any other button name changes nothing.
            string tempText = "";
            string tempScore = "";
            int tempImage = 0;

            switch (button.Name.ToString())
            {
                case "p12":
                    tempText = player1.Text;
                    player1.Text = player2.Text;
                    player2.Text = tempText;
                    tempScore = score1.Text;
                    score1.Text = score2.Text;
                    score2.Text = tempScore;
                    // Images are swapped by SelectedIndex, which works because all four image
                    // boxes share one item list.
                    tempImage = image1.SelectedIndex;
                    image1.SelectedIndex = image2.SelectedIndex;
                    image2.SelectedIndex = tempImage;
                    break;

                case "p13":
                    tempText = player1.Text;
                    player1.Text = player3.Text;
                    player3.Text = tempText;
                    tempScore = score1.Text;
                    score1.Text = score3.Text;
                    score3.Text = tempScore;
                    tempImage = image1.SelectedIndex;
                    image1.SelectedIndex = image3.SelectedIndex;
                    image3.SelectedIndex = tempImage;
                    break;

                case "p24":
                    tempText = player2.Text;
                    player2.Text = player4.Text;
                    player4.Text = tempText;
                    tempScore = score2.Text;
                    score2.Text = score4.Text;
                    score4.Text = tempScore;
                    tempImage = image2.SelectedIndex;
                    image2.SelectedIndex = image4.SelectedIndex;
                    image4.SelectedIndex = tempImage;
                    break;

                case "p34":
                    tempText = player3.Text;
                    player3.Text = player4.Text;
                    player4.Text = tempText;
                    tempScore = score3.Text;
                    score3.Text = score4.Text;
                    score4.Text = tempScore;
                    tempImage = image3.SelectedIndex;
                    image3.SelectedIndex = image4.SelectedIndex;
                    image4.SelectedIndex = tempImage;
                    break;
            }
        }

        private void score_Click(object sender, RoutedEventArgs e)
        {
            // The button name encodes slot and direction. For example "p2d" lowers score2 by one,
            // so 3 becomes 2 and 0 becomes -1. Int32.Parse depends on scoreBox_Changed having kept
            // each box numeric.
            Button clicked = (Button)sender;
            switch (clicked.Name.ToString())
            {
                case "p1u":
                    score1.Text = (Int32.Parse(score1.Text) + 1).ToString();
                    break;

                case "p1d":
                    score1.Text = (Int32.Parse(score1.Text) - 1).ToString();
                    break;

                case "p2u":
                    score2.Text = (Int32.Parse(score2.Text) + 1).ToString();
                    break;

                case "p2d":
                    score2.Text = (Int32.Parse(score2.Text) - 1).ToString();
                    break;

                case "p3u":
                    score3.Text = (Int32.Parse(score3.Text) + 1).ToString();
                    break;

                case "p3d":
                    score3.Text = (Int32.Parse(score3.Text) - 1).ToString();
                    break;

                case "p4u":
                    score4.Text = (Int32.Parse(score4.Text) + 1).ToString();
                    break;

                case "p4d":
                    score4.Text = (Int32.Parse(score4.Text) - 1).ToString();
                    break;
            }
        }

        private void scoreBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Kind of a hack to conveniently activate the score change buttons
            TextBox scoreBox = (TextBox)sender;
            // Up and Down arrows in a score box change it by one, as the p#u and p#d buttons do.
            // The switch uses the box's own name, so only score1 to score4 react.
            if (e.IsDown && e.Key == Key.Up)
            {
                switch (scoreBox.Name.ToString())
                {
                    case "score1":
                        score1.Text = (Int32.Parse(score1.Text) + 1).ToString();
                        break;

                    case "score2":
                        score2.Text = (Int32.Parse(score2.Text) + 1).ToString();
                        break;

                    case "score3":
                        score3.Text = (Int32.Parse(score3.Text) + 1).ToString();
                        break;

                    case "score4":
                        score4.Text = (Int32.Parse(score4.Text) + 1).ToString();
                        break;
                }
            }
            if (e.IsDown && e.Key == Key.Down)
            {
                switch (scoreBox.Name.ToString())
                {
                    case "score1":
                        score1.Text = (Int32.Parse(score1.Text) - 1).ToString();
                        break;

                    case "score2":
                        score2.Text = (Int32.Parse(score2.Text) - 1).ToString();
                        break;

                    case "score3":
                        score3.Text = (Int32.Parse(score3.Text) - 1).ToString();
                        break;

                    case "score4":
                        score4.Text = (Int32.Parse(score4.Text) - 1).ToString();
                        break;
                }
            }
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            // Only the scores are cleared, while names, images, match and game stay as they are.
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";
        }

        private void copy_Click(object sender, RoutedEventArgs e)
        {
            // The MenuItem's Name picks the layout below. "cvs" lists all four as singles, while
            // "c12", "c13" and "c14" put player 1 on a team with player 2, 3 or 4 against the
            // other two.
            MenuItem mi = (MenuItem)sender;

            // Split all of the combos by the delimiter into an array
            // Delimiter is search term + " || " + replacement, split only once
            string[] matchInfo = match.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            // With a count of 2 only the first "||" splits, so "Red Team || Red" gives ["Red Team
            // ", " Red"] and "a||b||c" gives ["a", "b||c"]. Text without the delimiter yields one
            // element, so Last() and [0] match and both modes give the same text.
            string[] gameInfo = game.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player1Info = player1.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player2Info = player2.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player3Info = player3.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] player4Info = player4.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);

            // Default to first part of string
            string matchText = ""; string gameText = "";
            string player1Text = ""; string player2Text = "";
            string player3Text = ""; string player4Text = "";
            string copyText;

            // A or B, B or A -> Last portion of split list will be the replacement text if B selected
            if (Generic.aorb == "B")
            {
                matchText = matchInfo.Last().Trim();
                gameText = gameInfo.Last().Trim();
                player1Text = player1Info.Last().Trim();
                player2Text = player2Info.Last().Trim();
                player3Text = player3Info.Last().Trim();
                player4Text = player4Info.Last().Trim();
            }
            else
            {
                matchText = matchInfo[0].Trim();
                gameText = gameInfo[0].Trim();
                player1Text = player1Info[0].Trim();
                player2Text = player2Info[0].Trim();
                player3Text = player3Info[0].Trim();
                player4Text = player4Info[0].Trim();
            }

            // Example: with prefix "Cup", game "Doubles", match "Final", players A to D and versus
            // "vs", "cvs" gives "Cup - Doubles Final - A vs B vs C vs D". With teams "&", "c13"
            // gives "Cup - Doubles Final - A & C vs B & D". A Name matching no case leaves only
            // the prefix part and player 1.
            copyText = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " ";
            switch (mi.Name)
            {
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

            // Remove all invalid file characters from final copy result
            foreach (char letter in Path.GetInvalidFileNameChars())
            {
                // Each character not allowed in a file name becomes a space rather than being
                // dropped, so the words around it stay apart. Braces are allowed, so {{...}}
                // commands survive for the regex below.
                copyText = copyText.Replace(letter, ' ');
            }
            // Gets rid of commands sometimes in the filename so that it does not show up for folder nav
            copyText = Regex.Replace(copyText, @"{{.+?}}", "").Trim();
            // Removes double spaces caused by removal of commands
            copyText = Regex.Replace(copyText, @"\s+", " ").Trim();

            Clipboard.SetText(copyText);
        }

        private void copyMenu_Click(object sender, RoutedEventArgs e)
        {
            // Placing the menu relative to this control before opening it shows it by the tab that
            // was clicked.
            copyMenu.PlacementTarget = this;
            copyMenu.IsOpen = true;
        }

        private void database_Click(object sender, RoutedEventArgs e)
        {
            // Wherever the combo box string is stored (for data editing window)
            string[] tags = ((MenuItem)sender).Tag.ToString().Split(';');
            // The Tag is split on ';'. tags[0] is the export key and tags[1] names the public
            // collection field. tags[2], if present, is the combo to rebuild, otherwise tags[0] is
            // used as the combo name, and tags[3] onward name boxes to reorder. For example,
            // "player;players;player1;player2;player3;player4" rebuilds player1 and reorders the
            // other three.
            ComboBox combo = FindName(tags.Length > 2 ? tags[2] : tags[0]) as ComboBox;

            // ObservableCollection must be of type string
            ObservableCollection<string> target = (ObservableCollection<string>)GetType().GetField(tags[1]).GetValue(this);

            // DataEdit gets the field name and the live collection. Only when it returns true is
            // its result applied through ReplaceCombo; otherwise nothing changes.
            DataEdit window = new DataEdit(tags[1], target);
            window.Owner = parent;
            if (window.ShowDialog() == true)
            {
                // Store current texts
                string text = combo.Text;
                // player2 to player4 are saved along with the target box because they are bound to
                // players too, so rebuilding that collection can disturb their text even when
                // combo is another box.
                string text2 = player2.Text;
                string text3 = player3.Text;
                string text4 = player4.Text;

                Generic.ReplaceCombo(combo, target, window.result);

                // Restore texts after remake
                player4.Text = text4;
                player3.Text = text3;
                player2.Text = text2;
                combo.Text = text;

                // First value of tags will be the parameter to update, other entries are combo box fields
                // that need reordering (index 3 onwards).
                Generic.ExportCombo(tabData[2], tags[0], combo);
                if (tags.Length > 3)
                {
                    for (int i = 3; i < tags.Length; i++)
                    {
                        combo = FindName(tags[i]) as ComboBox;
                        Generic.ReorderCombo(combo, target);
                    }
                }
            }
        }
    }
}
