/*
 * A WPF scoreboard tab for two players holds names, scores, match, game and three image selectors
 * per player, each with its own settings dictionary in fields. The constructor fills the combo
 * boxes and field settings through Generic, keyed by the tab name in tabData[2]. save_Click
 * updates the combo lists, writes the selected images, then builds getList's rows and writes them
 * with Generic.OutputXml and OutputWss. tabData[3] carries the auto-backup flag, which
 * auto_Checked copies into the tab's Tag. While it is set, data_Export also runs when the main
 * window closes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Scoreboard_Assistant
{
    /// <summary>
    /// Interaction logic for Scoreboard2iii.xaml
    /// </summary>
    public partial class Scoreboard2iii : UserControl, IGetList
    {
        // Declare instance variables.
        private MainWindow parent;
        /// <summary>
        /// Index 2 is the tab name passed to every Generic call, and index 3 is "true" or "false"
        /// for auto-backup. The constructor keeps the caller's array itself, not a copy, so changes
        /// made in auto_Checked are visible to whoever passed it in.
        /// </summary>
        private string[] tabData;

        // Create observable collections.
        public ObservableCollection<string> players = new ObservableCollection<string>();
        /// <summary>
        /// players, matches and games must stay public fields named as they are. database_Click
        /// finds them through reflection with GetField and the name in a menu Tag, and that lookup
        /// only sees public fields.
        /// </summary>
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();


        /// <summary>
        /// All six image selectors show this one list, because the constructor gives the other five
        /// image1a's ItemsSource.
        /// </summary>
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();
        /// <summary>
        /// The twelve keys are also the strings that defaults_Click reads from menu Tags, so a Tag
        /// outside this set throws KeyNotFoundException there. Each inner dictionary is handed to
        /// Generic and FieldEdit as that field's settings.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            { "player1", new Dictionary<string, string>() },
            { "player2", new Dictionary<string, string>() },
            { "score1", new Dictionary<string, string>() },
            { "score2", new Dictionary<string, string>() },
            { "image1a", new Dictionary<string, string>() },
            { "image1b", new Dictionary<string, string>() },
            { "image1c", new Dictionary<string, string>() },
            { "image2a", new Dictionary<string, string>() },
            { "image2b", new Dictionary<string, string>() },
            { "image2c", new Dictionary<string, string>() },
            { "match", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() }
        };

        // Constructor method.
        public Scoreboard2iii(MainWindow mainWindow, string[] tabInfo)
        {
            // Mandatory method.
            InitializeComponent();

            // Set instance variables.
            parent = mainWindow;
            tabData = tabInfo;

            // Register tab control name to main window.
            parent.RegisterName($"{tabData[2]}_control", this);

            // Import settings.
            autoBackup.IsChecked = tabData[3] == "true" ? true : false;
            Generic.ImportCombo(tabData[2], "player", player1, players);
            Generic.ImportCombo(tabData[2], "match", match, matches);
            Generic.ImportCombo(tabData[2], "game", game, games);
            Generic.ImportGrfx(tabData[2], image1a, images);
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2);
            Generic.ImportField(tabData[2], "image1a", fields["image1a"]);
            Generic.ImportField(tabData[2], "image1b", fields["image1b"]);
            Generic.ImportField(tabData[2], "image1c", fields["image1c"]);
            Generic.ImportField(tabData[2], "image2a", fields["image2a"]);
            Generic.ImportField(tabData[2], "image2b", fields["image2b"]);
            Generic.ImportField(tabData[2], "image2c", fields["image2c"]);
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);
            player2.ItemsSource = players;
            // Scores always start at zero, whatever was saved. The score handlers depend on this
            // text being an integer.
            score1.Text = "0";
            score2.Text = "0";
            image1b.ItemsSource = image1a.ItemsSource;
            image1c.ItemsSource = image1a.ItemsSource;
            image2a.ItemsSource = image1a.ItemsSource;
            image2b.ItemsSource = image1a.ItemsSource;
            image2c.ItemsSource = image1a.ItemsSource;
            // Index 0 picks the first image. If the input folder held none, SelectedItem stays
            // null, and the casts in getList and save_Click then throw NullReferenceException.
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image1c.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
            image2c.SelectedIndex = 0;
        }

        /// <summary>Builds the output data from the form input controls.</summary>
        public List<string[]> getList()
        {
            // Each OutputData call gets the tab name, the field key, the current value and that
            // field's settings. Image rows carry ImageItem.Name, while save_Click writes
            // ImageItem.Path to the image outputs.
            List<string[]> data = new List<string[]>();

            Generic.OutputData(data, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(data, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(data, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(data, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(data, tabData[2], "image1a", ((ImageItem)image1a.SelectedItem).Name.ToString(), fields["image1a"]);
            Generic.OutputData(data, tabData[2], "image1b", ((ImageItem)image1b.SelectedItem).Name.ToString(), fields["image1b"]);
            Generic.OutputData(data, tabData[2], "image1c", ((ImageItem)image1c.SelectedItem).Name.ToString(), fields["image1c"]);
            Generic.OutputData(data, tabData[2], "image2a", ((ImageItem)image2a.SelectedItem).Name.ToString(), fields["image2a"]);
            Generic.OutputData(data, tabData[2], "image2b", ((ImageItem)image2b.SelectedItem).Name.ToString(), fields["image2b"]);
            Generic.OutputData(data, tabData[2], "image2c", ((ImageItem)image2c.SelectedItem).Name.ToString(), fields["image2c"]);
            Generic.OutputData(data, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(data, tabData[2], "game", game.Text, fields["game"]);
            // The visibility flag is added as a bare name/value pair and does not go through
            // OutputData, so it has no field settings.
            data.Add(new string[] { "visible", visible.IsChecked ? "true" : "false" });

            return data;
        }

        // Form event methods.
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // The order is combo lists first, then images, then data rows. If no images exist, the
            // combo lists have already been updated when the NullReferenceException stops the
            // rest.
            try
            {
                // Update combo boxes from input.
                Generic.UpdateCombo(player1, players);
                Generic.UpdateCombo(player2, players);
                Generic.UpdateCombo(match, matches);
                Generic.UpdateCombo(game, games);
                Generic.ReorderCombo(player1, players);
                Generic.ReorderCombo(player2, players);
                Generic.ReorderCombo(match, matches);
                Generic.ReorderCombo(game, games);

                // Output separate images.
                Generic.OutputGrfx(tabData[2], "image1a", ((ImageItem)image1a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image1b", ((ImageItem)image1b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image1c", ((ImageItem)image1c.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2a", ((ImageItem)image2a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2b", ((ImageItem)image2b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2c", ((ImageItem)image2c.SelectedItem).Path.ToString());

                // Output data.
                List<string[]> data = getList();
                // The same rows go to both writers; the XML writer gets null for its third
                // argument.
                Generic.OutputXml(data, tabData[2], null);
                Generic.OutputWss(data, tabData[2]);
            }
            catch (NullReferenceException)
            {
                // A null selected image means the input folder held no images.
                MessageBox.Show($"Unable to save image outputs as no input database exists.\nPlease add some PNG images to the \"input\\{tabData[2]}\" folder.\n\nThen right click the [Save] button and select [Parse Folder].");
            }
            catch (Exception ex)
            {
                // Any other failure is shown as it is, and the highlight stays as nothing was saved.
                MessageBox.Show(ex.Message);
                return;
            }

            // Restore save button background.
            saveButton.ClearValue(Button.BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            // Removing the tab is left to Generic, which gets the main window's tab control.
            Generic.RemoveClick(parent.tabControl);
        }

        private void parse_Click(object sender, RoutedEventArgs e)
        {
            // Images are parsed again into the shared list, and every selector goes back to the
            // first image. Without that reset, a selector could keep no selection or an index into
            // the old contents.
            Generic.ImportGrfx(tabData[2], image1a, images);
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image1c.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
            image2c.SelectedIndex = 0;
        }

        /// <summary>
        /// Only IsChecked == true counts as on, so a null state unregisters. Unregistering with a
        /// new delegate works because delegates with the same target and method compare equal.
        /// </summary>
        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Toggle autoBackup.
            if (autoBackup.IsChecked == true)
            {
                // Register event to perform backup on close.
                parent.Closing += new CancelEventHandler(data_Closing);
                tabData[3] = "true";
            }
            else
            {
                // Unregister event to perform backup on close.
                parent.Closing -= new CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }

            // Store tab settings in the tab tag.
            if (parent.FindName(tabData[2]) is TabItem tab)
            {
                // The Tag receives the same array, so later edits to tabData also show through the
                // tab's Tag.
                tab.Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            // The manual export and the close-time export share data_Export, so both write the
            // same set.
            data_Export();
        }

        private void data_Closing(object sender, CancelEventArgs e)
        {
            // This handler never sets e.Cancel, so the export runs and the window still closes.
            data_Export();
        }

        private void data_Export()
        {
            // Combo lists are saved through one box each; player1 is enough because player2 shares
            // the players list. Field settings are saved only for the six keys listed here.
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
        /// Setting box.Text inside this handler normalises the text and keeps every score parseable
        /// for the int.Parse calls elsewhere. For example, "007" and " 5" become "7" and "5", "-3"
        /// stays, and "abc", "" or "99999999999" (out of int range) become "0".
        /// </summary>
        private void scoreBox_Changed(object sender, TextChangedEventArgs e)
        {
            // Highlight save buttnon for unsaved changes.
            saveButton.Background = Generic.gradient;
            var box = (TextBox)sender;

            // Try to convert to an integer.
            if (int.TryParse(box.Text, out int result))
            {
                // Normalise the text of the number.
                box.Text = result.ToString();

                // Allow any numerical result.
                return;
            }

            // Reset to zero if not an integer.
            box.Text = "0";
        }

        /// <summary>
        /// Any other edit only marks the tab as having unsaved changes.
        /// </summary>
        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            // Highlight save buttnon for unsaved changes.
            saveButton.Background = Generic.gradient;
        }

        /// <summary>
        /// The MenuItem's Header becomes the dialog title and its Tag picks the settings
        /// dictionary. The dictionary is replaced only when the dialog returns true, so a cancel
        /// leaves the old settings in place.
        /// </summary>
        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            var ctrl = (MenuItem)sender;
            string title = ctrl.Header.ToString();
            string tag = ctrl.Tag.ToString();
            var window = new FieldEdit(title, fields[tag]);
            window.Owner = parent;
            if (window.ShowDialog() == true)
            {
                fields[tag] = window.field;
            }
        }

        /// <summary>
        /// Each pair goes through a temporary, so player 1 and player 2 trade names, scores and all
        /// three image slots: a with a, b with b, c with c.
        /// </summary>
        private void swap_Click(object sender, RoutedEventArgs e)
        {
            string p1 = player1.Text;
            player1.Text = player2.Text;
            player2.Text = p1;
            string s1 = score1.Text;
            score1.Text = score2.Text;
            score2.Text = s1;
            int ia = image1a.SelectedIndex;
            image1a.SelectedIndex = image2a.SelectedIndex;
            image2a.SelectedIndex = ia;
            int ib = image1b.SelectedIndex;
            image1b.SelectedIndex = image2b.SelectedIndex;
            image2b.SelectedIndex = ib;
            int ic = image1c.SelectedIndex;
            image1c.SelectedIndex = image2c.SelectedIndex;
            image2c.SelectedIndex = ic;
        }

        /// <summary>
        /// The action is chosen by the button's Name; a name outside the four cases does nothing.
        /// int.Parse relies on scoreBox_Changed having kept the text numeric.
        /// </summary>
        private void score_Click(object sender, RoutedEventArgs e)
        {
            var senderButton = (Button)sender;
            string name = senderButton.Name.ToString();
            switch (name)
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
        /// Up and Down arrows step the score of whichever box has focus by one, just as the score
        /// buttons do.
        /// </summary>
        private void scoreBox_KeyDown(object sender, KeyEventArgs e)
        {
            var senderTextBox = (TextBox)sender;
            if (e.IsDown && e.Key == Key.Up)
            {
                string name = senderTextBox.Name.ToString();
                switch (name)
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
                string name = senderTextBox.Name.ToString();
                switch (name)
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
        /// Only the scores go back to "0"; names, images, match and game stay as they are.
        /// </summary>
        private void reset_Click(object sender, RoutedEventArgs e)
        {
            score1.Text = "0";
            score2.Text = "0";
        }

        /// <summary>
        /// Each text is split at its first "||" into at most two parts. Mode "B" takes the last
        /// part and any other mode takes the first. "Red || R" gives "R" in B mode and "Red"
        /// otherwise, while text without "||" is used whole in both.
        /// </summary>
        private void copy_Click(object sender, RoutedEventArgs e)
        {
            var matchInfo = match.Text.Split(new[] { "||" }, 2, StringSplitOptions.None);
            var gameInfo = game.Text.Split(new[] { "||" }, 2, StringSplitOptions.None);
            var player1Info = player1.Text.Split(new[] { "||" }, 2, StringSplitOptions.None);
            var player2Info = player2.Text.Split(new[] { "||" }, 2, StringSplitOptions.None);
            string gameText = "";
            string matchText = "";
            string player1Text = "";
            string player2Text = "";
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
            // With prefix "Cup", game "G1", match "Final" and versus "vs", the result is "Cup - G1
            // Final - Red vs Blue".
            string filename = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " " + Generic.versus + " " + player2Text;

            // Replace invalid filename characters.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                filename = filename.Replace(c, ' ');
            }

            // Strip brace codes.
            filename = Regex.Replace(filename, @"{{.+?}}", "").Trim();

            // Strip excess whitespace.
            filename = Regex.Replace(filename, @"\s+", " ").Trim();

            // Brace codes are removed non-greedily, so "{{a}} x {{b}}" keeps " x ". Whitespace
            // runs left by replaced characters or removed codes then shrink to one space, so "A
            // {{t}} B" ends as "A B".
            Clipboard.SetText(filename);
        }

        private void database_Click(object sender, RoutedEventArgs e)
        {
            // The Tag's parts, in order, are: the export key and default combo name; the name of
            // the public collection field; an optional combo to edit in place of the default; and
            // any further combos to reorder. "player;players;player1;player2" edits players
            // through player1, exports under "player" and reorders player2.
            string[] types = ((MenuItem)sender).Tag.ToString().Split(';');
            var box = FindName(types.Length > 2 ? types[2] : types[0]) as ComboBox;
            var list = (ObservableCollection<string>)GetType().GetField(types[1]).GetValue(this);
            var window = new DataEdit(types[1], list);
            window.Owner = parent;
            if (window.ShowDialog() == true)
            {
                // Store temporary copies.
                string temp1 = box.Text;
                // player2 is saved too, since it may share the edited list. Restoring it before
                // box means that when box is player2, box's own saved text is the one that stays.
                string temp2 = player2.Text;

                // Copy back to process and examine changes.
                Generic.ReplaceCombo(box, list, window.result);
                player2.Text = temp2;
                box.Text = temp1;

                // Export the first combobox.
                Generic.ExportCombo(tabData[2], types[0], box);

                // Reorder remaining comboboxes.
                if (types.Length > 3)
                {
                    // Index 3 onward lists only the extra combos, because index 2 was already used
                    // as the edited box.
                    for (int i = 3; i < types.Length; i++)
                    {
                        box = FindName(types[i]) as ComboBox;
                        Generic.ReorderCombo(box, list);
                    }
                }
            }
        }
    }
}
