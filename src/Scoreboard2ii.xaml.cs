/*
 * A WPF tab that edits a two-player scoreboard: player names, scores, two image picks per side,
 * and match and game text. The constructor loads saved combo lists, the image list and per-field
 * settings; getList turns the current values into rows, and save_Click writes them out through
 * Generic.OutputXml and OutputWss. tabData is shared with the owning tab's Tag: index 2 is the tab
 * name passed to every Generic import and output call, and index 3 holds the auto-backup flag.
 * While auto-backup is on, data_Export also runs when the main window closes. Edits paint the save
 * button with a gradient until a save clears it.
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
    public partial class Scoreboard2ii : UserControl, IGetList {
        /// <summary>
        /// Main window, used to register this control by name, find the owning TabItem, own the
        /// edit dialogs and hook its Closing event.
        /// </summary>
        private MainWindow parent;
        /// <summary>
        /// Index 2 is the tab name and index 3 is "true" or "false" for auto-backup; auto_Checked
        /// writes this same array back to the tab's Tag.
        /// </summary>
        private string[] tabData;

        /// <summary>
        /// These collections must stay public fields: database_Click looks them up by name with
        /// Type.GetField, which only finds public members.
        /// </summary>
        public ObservableCollection<string> players = new ObservableCollection<string>();
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();
        /// <summary>
        /// Filled by Generic.ImportGrfx and shared by all four image boxes, so a re-parse shows up
        /// in every box.
        /// </summary>
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();

        /// <summary>
        /// Output settings per field, keyed by the same names passed to OutputData and ExportField;
        /// defaults_Click indexes this with a menu item's Tag, so a Tag that is not one of these
        /// keys throws.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>() {
            { "player1", new Dictionary<string, string>() },
            { "player2", new Dictionary<string, string>() },
            { "score1", new Dictionary<string, string>() },
            { "score2", new Dictionary<string, string>() },
            { "image1a", new Dictionary<string, string>() },
            { "image1b", new Dictionary<string, string>() },
            { "image2a", new Dictionary<string, string>() },
            { "image2b", new Dictionary<string, string>() },
            { "match", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() }
        };

        public Scoreboard2ii(MainWindow mainWindow, string[] tabInfo) {
            this.InitializeComponent();
            this.parent = mainWindow;
            this.tabData = tabInfo;
            // Registers this control as "<tab name>_control" so it can be found by name through
            // the main window.
            parent.RegisterName(tabData[2] + "_control", this);
            // Only the exact string "true" turns auto-backup on; any other value leaves it off.
            autoBackup.IsChecked = tabData[3] == "true" ? true : false;
            // The player list is loaded once through player1; player2 is bound to the same
            // collection a few lines below.
            Generic.ImportCombo(tabData[2], "player", player1, players);
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);
            Generic.ImportGrfx(tabData[2], image1a, images);
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1, null);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2, null);
            Generic.ImportField(tabData[2], "image1a", fields["image1a"], null, null);
            Generic.ImportField(tabData[2], "image1b", fields["image1b"], null, null);
            Generic.ImportField(tabData[2], "image2a", fields["image2a"], null, null);
            Generic.ImportField(tabData[2], "image2b", fields["image2b"], null, null);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);
            player2.ItemsSource = players;
            // Scores are not restored from saved data; each new tab starts at 0-0.
            score1.Text = "0";
            score2.Text = "0";
            // The three other image boxes reuse image1a's source instead of importing again.
            image1b.ItemsSource = image1a.ItemsSource;
            image2a.ItemsSource = image1a.ItemsSource;
            image2b.ItemsSource = image1a.ItemsSource;
            // With no images, index 0 selects nothing, SelectedItem stays null, and the image
            // casts in getList and save_Click throw NullReferenceException.
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds one row per field through OutputData, giving image fields the Name of the
        /// selected ImageItem rather than its path, then adds a plain visibility row.
        /// </summary>
        public List<string[]> getList() {
            List<string[]> data = new List<string[]>();
            Generic.OutputData(data, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(data, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(data, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(data, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(data, tabData[2], "image1a", ((ImageItem) image1a.SelectedItem).Name.ToString(), fields["image1a"]);
            Generic.OutputData(data, tabData[2], "image1b", ((ImageItem) image1b.SelectedItem).Name.ToString(), fields["image1b"]);
            Generic.OutputData(data, tabData[2], "image2a", ((ImageItem) image2a.SelectedItem).Name.ToString(), fields["image2a"]);
            Generic.OutputData(data, tabData[2], "image2b", ((ImageItem) image2b.SelectedItem).Name.ToString(), fields["image2b"]);
            Generic.OutputData(data, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(data, tabData[2], "game", game.Text, fields["game"]);
            // Appended last as a bare key/value pair that uses no field settings.
            data.Add(new string[] { "visible", (visible.IsChecked ? "true" : "false") });
            return (data);
        }

        /// <summary>
        /// Combos are updated and reordered first, then image paths go out through OutputGrfx, and
        /// only then are the rows built and written as XML and WSS.
        /// </summary>
        private void save_Click(object sender, RoutedEventArgs e) {
            try {
                Generic.UpdateCombo(player1, players);
                Generic.UpdateCombo(player2, players);
                Generic.UpdateCombo(match, matches);
                Generic.UpdateCombo(game, games);
                Generic.ReorderCombo(player1, players);
                Generic.ReorderCombo(player2, players);
                Generic.ReorderCombo(match, matches);
                Generic.ReorderCombo(game, games);
                Generic.OutputGrfx(tabData[2], "image1a", ((ImageItem) image1a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image1b", ((ImageItem) image1b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2a", ((ImageItem) image2a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2b", ((ImageItem) image2b.SelectedItem).Path.ToString());
                List<string[]> output = this.getList();
                Generic.OutputXml(output, tabData[2]);
                Generic.OutputWss(output, tabData[2]);
            } catch (NullReferenceException) {
                // Any NullReferenceException in the try block lands here, most likely from an
                // empty image list; the XML and WSS output is then skipped, but the code still
                // falls through to clear the highlight.
                MessageBox.Show("Unable to save image outputs as no input database exists.\nPlease add some PNG images to the \"input\\" + tabData[2] + "\" folder.\n\nThen right click the [Save] button and select [Parse Folder].");
            } catch (Exception ex) {
                // Any other error returns early, so the save button keeps its pending highlight.
                MessageBox.Show(ex.Message);
                return;
            }
            // Clears the pending-save highlight after a save, or after the no-images message.
            saveButton.ClearValue(Control.BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e) {
            Generic.RemoveClick(parent.tabControl);
        }

        /// <summary>
        /// Re-reads the image folder and moves all four selections back to the first image.
        /// </summary>
        private void parse_Click(object sender, RoutedEventArgs e) {
            Generic.ImportGrfx(tabData[2], image1a, images);
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
        }

        /// <summary>
        /// Removing a newly created delegate unsubscribes the earlier one because delegates compare
        /// equal when they share target and method.
        /// </summary>
        private void auto_Checked(object sender, RoutedEventArgs e) {
            if (autoBackup.IsChecked) {
                parent.Closing += new System.ComponentModel.CancelEventHandler(data_Closing);
                tabData[3] = "true";
            } else {
                parent.Closing -= new System.ComponentModel.CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }
            // The TabItem is looked up by the tab name; if it is not found, its Tag is left
            // unchanged.
            TabItem tab = parent.FindName(tabData[2]) as TabItem;
            if (tab != null) {
                tab.Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e) {
            data_Export();
        }

        /// <summary>
        /// Exports on window close without cancelling the close.
        /// </summary>
        private void data_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            data_Export();
        }

        /// <summary>
        /// Saves the combo lists and the field settings; the player list is exported from player1
        /// alone because both player boxes share players.
        /// </summary>
        private void data_Export() {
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
        /// Normalises score text so the Int32.Parse calls elsewhere always get a valid integer:
        /// "007" becomes "7", "-3" stays "-3", and "", "abc" or a value past Int32 range becomes
        /// "0".
        /// </summary>
        private void scoreBox_Changed(object sender, TextChangedEventArgs e) {
            saveButton.Background = Generic.gradient;
            TextBox tb = (TextBox) sender;
            int value;
            if (Int32.TryParse(tb.Text, out value)) {
                tb.Text = value.ToString();
            } else {
                tb.Text = "0";
            }
        }

        private void textBox_Changed(object sender, RoutedEventArgs e) {
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e) {
            MenuItem mi = (MenuItem) sender;
            // The menu Header becomes the dialog title and the Tag picks the settings entry; the
            // settings change only if the dialog returns true.
            FieldEdit dialog = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            dialog.Owner = parent;
            if (dialog.ShowDialog() == true) {
                fields[mi.Tag.ToString()] = dialog.field;
            }
        }

        /// <summary>
        /// Swaps names, scores and image picks between the sides (1a with 2a, 1b with 2b); match
        /// and game stay as they are.
        /// </summary>
        private void swap_Click(object sender, RoutedEventArgs e) {
            string temp1 = player1.Text;
            player1.Text = player2.Text;
            player2.Text = temp1;
            string temp2 = score1.Text;
            score1.Text = score2.Text;
            score2.Text = temp2;
            int temp3 = image1a.SelectedIndex;
            image1a.SelectedIndex = image2a.SelectedIndex;
            image2a.SelectedIndex = temp3;
            int temp4 = image1b.SelectedIndex;
            image1b.SelectedIndex = image2b.SelectedIndex;
            image2b.SelectedIndex = temp4;
        }

        /// <summary>
        /// The clicked button's Name picks the score and the direction; scores may go below zero.
        /// </summary>
        private void score_Click(object sender, RoutedEventArgs e) {
            string btn = ((Button) sender).Name.ToString();
            switch (btn) {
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
            }
        }

        /// <summary>
        /// Up and Down arrows in a score box step that score by one, using the box's Name to pick
        /// the field.
        /// </summary>
        private void scoreBox_KeyDown(object sender, KeyEventArgs e) {
            TextBox tb = (TextBox) sender;
            string name;
            if (e.IsDown && e.Key == Key.Up) {
                name = tb.Name.ToString();
                switch (name) {
                    case "score1":
                        score1.Text = (Int32.Parse(score1.Text) + 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (Int32.Parse(score2.Text) + 1).ToString();
                        break;
                }
            }
            if (e.IsDown && e.Key == Key.Down) {
                name = tb.Name.ToString();
                switch (name) {
                    case "score1":
                    score1.Text = (Int32.Parse(score1.Text) - 1).ToString();
                    break;
                case "score2":
                    score2.Text = (Int32.Parse(score2.Text) - 1).ToString();
                    break;
                }
            }
        }

        private void reset_Click(object sender, RoutedEventArgs e) {
            score1.Text = "0";
            score2.Text = "0";
        }

        /// <summary>
        /// Each text may hold two variants split by "||", split at most once; Generic.aorb "B"
        /// takes the last part, and any other value takes the first. For example, with "B", a game
        /// of "Alpha || Beta" gives "Beta", and text without "||" is used whole either way.
        /// </summary>
        private void copy_Click(object sender, RoutedEventArgs e) {
            string[] matchSplit = match.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] gameSplit = game.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] p1Split = player1.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string[] p2Split = player2.Text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            string game_part = "";
            string match_part = "";
            string p1_part = "";
            string p2_part = "";
            switch (Generic.aorb) {
                case "B":
                    game_part = gameSplit.Last().Trim();
                    match_part = matchSplit.Last().Trim();
                    p1_part = p1Split.Last().Trim();
                    p2_part = p2Split.Last().Trim();
                    break;
                case "A":
                default:
                    game_part = gameSplit[0].Trim();
                    match_part = matchSplit[0].Trim();
                    p1_part = p1Split[0].Trim();
                    p2_part = p2Split[0].Trim();
                    break;
            }
            string formatted = Generic.prefix + " - " + game_part + " " + match_part + " - " + p1_part + " " + Generic.versus + " " + p2_part;
            // Characters not allowed in file names become spaces, so the copied text can be used
            // as a file name.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) {
                formatted = formatted.Replace(c, ' ');
            }
            // The non-greedy match removes each {{...}} on its own: prefix "P", game "G", match "M
            // {{x}}", players "X" and "Y", versus "vs" gives "P - G M  - X vs Y", and the next
            // step collapses it to "P - G M - X vs Y".
            formatted = System.Text.RegularExpressions.Regex.Replace(formatted, @"{{.+?}}", "").Trim();
            formatted = System.Text.RegularExpressions.Regex.Replace(formatted, @"\s+", " ").Trim();
            Clipboard.SetText(formatted);
        }

        /// <summary>
        /// The Tag reads "exportKey;collectionField[;targetBox[;reorderBox...]]": tags[0] is the
        /// export key and also the box name when there is no third entry, tags[1] is the public
        /// collection fetched by reflection, and any entries from index 3 on name boxes to reorder
        /// afterwards.
        /// </summary>
        private void database_Click(object sender, RoutedEventArgs e) {
            string[] tags = ((MenuItem) sender).Tag.ToString().Split(';');
            ComboBox box = FindName((tags.Length > 2) ? tags[2] : tags[0]) as ComboBox;
            ObservableCollection<string> database = (ObservableCollection<string>) this.GetType().GetField(tags[1]).GetValue(this);
            DataEdit dialog = new DataEdit(tags[1], database);
            dialog.Owner = parent;
            if (dialog.ShowDialog() == true) {
                // Both texts are saved before the collection is replaced and restored after;
                // player2 is kept too because it shares the players collection with player1.
                string temp1 = box.Text;
                string temp2 = player2.Text;
                Generic.ReplaceCombo(box, database, dialog.result);
                player2.Text = temp2;
                box.Text = temp1;
                // The edited list is written at once under tags[0], without waiting for a save or
                // for auto-backup.
                Generic.ExportCombo(tabData[2], tags[0], box);
                if (tags.Length > 3) {
                    for (int i = 3; i < tags.Length; i++) {
                        box = FindName(tags[i]) as ComboBox;
                        Generic.ReorderCombo(box, database);
                    }
                }
            }
        }
    }
}
