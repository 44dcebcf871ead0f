/*
 * Runs one four-player scoreboard tab: player names, scores, two image picks per player, and a
 * match and a game name, all loaded from and saved to files keyed by the tab name in tabData[2].
 * The constructor fills the shared combo lists and the per-item settings in fields, then binds the
 * other boxes to those same lists. save_Click tidies the combos, writes the image picks, and
 * passes the rows built by getList to the XML and WSS writers. data_Export saves the lists and
 * fields on demand, or when the main window closes while autoBackup is checked. The remaining
 * handlers swap player rows, step scores, and copy a formatted title to the clipboard.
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
    public partial class Scoreboard4ii : System.Windows.Controls.UserControl, IGetList
    {
        /// <summary>
        /// players, matches and games must stay public: database_Click finds them by name through
        /// GetField, which without binding flags only sees public fields. Renaming one breaks every
        /// menu Tag that names it.
        /// </summary>
        public ObservableCollection<string> players = new ObservableCollection<string>();
        public ObservableCollection<string> matches = new ObservableCollection<string>();
        public ObservableCollection<string> games = new ObservableCollection<string>();
        /// <summary>
        /// Filled by ImportGrfx for image1a. The constructor then points all eight image boxes at
        /// image1a's source, so they all choose from one list.
        /// </summary>
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();

        /// <summary>
        /// Used for the tab control in remove_Click, as owner of the edit dialogs, for its Closing
        /// event, and to look up the TabItem whose Tag holds tabData.
        /// </summary>
        MainWindow parent;
        /// <summary>
        /// Index 2 is the tab name, which keys every file and the registered control name. Index 3
        /// holds the auto-backup flag as "true" or "false".
        /// </summary>
        string[] tabData;

        /// <summary>
        /// Per-item settings. Each key must match the string used with ImportField, OutputData and
        /// ExportField, and any MenuItem Tag sent to defaults_Click; an unknown Tag throws
        /// KeyNotFoundException there.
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
            { "image1a", new Dictionary<string, string>() },
            { "image1b", new Dictionary<string, string>() },
            { "image2a", new Dictionary<string, string>() },
            { "image2b", new Dictionary<string, string>() },
            { "image3a", new Dictionary<string, string>() },
            { "image3b", new Dictionary<string, string>() },
            { "image4a", new Dictionary<string, string>() },
            { "image4b", new Dictionary<string, string>() },
            { "match", new Dictionary<string, string>() },
            { "game", new Dictionary<string, string>() }
        };

        /// <summary>
        /// tabInfo needs at least four entries. Steps run in a fixed order: the lists are imported
        /// before any box is bound to them, and images are imported before their source is copied
        /// to the other seven boxes.
        /// </summary>
        public Scoreboard4ii(MainWindow mainWindow, string[] tabInfo)
        {
            InitializeComponent();

            // Store the tab info
            parent = mainWindow;
            // Arrays are reference types, so changes auto_Checked makes to tabData[3] show up in
            // every other holder of this array.
            tabData = tabInfo;

            // Register this control by name so the main window can find it
            mainWindow.RegisterName(tabData[2] + "_control", this);

            // Auto update from database files option
            autoBackup.IsChecked = (tabData[3] == "true" ? true : false);

            // Import player names from database file
            Generic.ImportCombo(tabData[2], "player", player1, players);

            // Import match names from database file
            Generic.ImportCombo(tabData[2], "match", match, matches);

            // Import game names from database file
            Generic.ImportCombo(tabData[2], "game", game, games);

            // Import custom graphics from image folder
            Generic.ImportGrfx(tabData[2], image1a, images);

            // Import player fields and show them on the labels
            Generic.ImportField(tabData[2], "player1", fields["player1"], player1, label_p1);
            Generic.ImportField(tabData[2], "player2", fields["player2"], player2, label_p2);
            Generic.ImportField(tabData[2], "player3", fields["player3"], player3, label_p3);
            Generic.ImportField(tabData[2], "player4", fields["player4"], player4, label_p4);

            // Import score fields
            Generic.ImportField(tabData[2], "score1", fields["score1"], score1);
            Generic.ImportField(tabData[2], "score2", fields["score2"], score2);
            Generic.ImportField(tabData[2], "score3", fields["score3"], score3);
            Generic.ImportField(tabData[2], "score4", fields["score4"], score4);

            // Import image fields
            Generic.ImportField(tabData[2], "image1a", fields["image1a"]);
            Generic.ImportField(tabData[2], "image1b", fields["image1b"]);
            Generic.ImportField(tabData[2], "image2a", fields["image2a"]);
            Generic.ImportField(tabData[2], "image2b", fields["image2b"]);
            Generic.ImportField(tabData[2], "image3a", fields["image3a"]);
            Generic.ImportField(tabData[2], "image3b", fields["image3b"]);
            Generic.ImportField(tabData[2], "image4a", fields["image4a"]);
            Generic.ImportField(tabData[2], "image4b", fields["image4b"]);

            // Import match and game fields and show them on the labels
            Generic.ImportField(tabData[2], "match", fields["match"], match, label_mm);
            Generic.ImportField(tabData[2], "game", fields["game"], game, label_gg);

            // Populate combo box items
            player2.ItemsSource = players;
            player3.ItemsSource = players;
            player4.ItemsSource = players;

            // Reset scoreboard scores to 0
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";

            // Populate match graphics with image names
            image1b.ItemsSource = image1a.ItemsSource;
            image2a.ItemsSource = image1a.ItemsSource;
            image2b.ItemsSource = image1a.ItemsSource;
            image3a.ItemsSource = image1a.ItemsSource;
            image3b.ItemsSource = image1a.ItemsSource;
            image4a.ItemsSource = image1a.ItemsSource;
            image4b.ItemsSource = image1a.ItemsSource;

            // Select the first graphic in each list
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
            image3a.SelectedIndex = 0;
            image3b.SelectedIndex = 0;
            image4a.SelectedIndex = 0;
            image4b.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the output rows in a fixed order: four players, four scores, eight images, match,
        /// game, and a final visibility row. Each row comes from OutputData with the item's field
        /// settings. A null image selection throws NullReferenceException here.
        /// </summary>
        public List<string[]> getList()
        {
            List<string[]> output = new List<string[]>();

            Generic.OutputData(output, tabData[2], "player1", player1.Text, fields["player1"]);
            Generic.OutputData(output, tabData[2], "player2", player2.Text, fields["player2"]);
            Generic.OutputData(output, tabData[2], "player3", player3.Text, fields["player3"]);
            Generic.OutputData(output, tabData[2], "player4", player4.Text, fields["player4"]);

            Generic.OutputData(output, tabData[2], "score1", score1.Text, fields["score1"]);
            Generic.OutputData(output, tabData[2], "score2", score2.Text, fields["score2"]);
            Generic.OutputData(output, tabData[2], "score3", score3.Text, fields["score3"]);
            Generic.OutputData(output, tabData[2], "score4", score4.Text, fields["score4"]);

            // Image rows carry the item's Name, while save_Click passes the item's Path to
            // OutputGrfx.
            Generic.OutputData(output, tabData[2], "image1a", ((ImageItem)image1a.SelectedItem).Name.ToString(), fields["image1a"]);
            Generic.OutputData(output, tabData[2], "image1b", ((ImageItem)image1b.SelectedItem).Name.ToString(), fields["image1b"]);
            Generic.OutputData(output, tabData[2], "image2a", ((ImageItem)image2a.SelectedItem).Name.ToString(), fields["image2a"]);
            Generic.OutputData(output, tabData[2], "image2b", ((ImageItem)image2b.SelectedItem).Name.ToString(), fields["image2b"]);
            Generic.OutputData(output, tabData[2], "image3a", ((ImageItem)image3a.SelectedItem).Name.ToString(), fields["image3a"]);
            Generic.OutputData(output, tabData[2], "image3b", ((ImageItem)image3b.SelectedItem).Name.ToString(), fields["image3b"]);
            Generic.OutputData(output, tabData[2], "image4a", ((ImageItem)image4a.SelectedItem).Name.ToString(), fields["image4a"]);
            Generic.OutputData(output, tabData[2], "image4b", ((ImageItem)image4b.SelectedItem).Name.ToString(), fields["image4b"]);

            Generic.OutputData(output, tabData[2], "match", match.Text, fields["match"]);
            Generic.OutputData(output, tabData[2], "game", game.Text, fields["game"]);

            // The visibility row skips OutputData, so it is a bare two-element pair with no field
            // settings.
            output.Add(new string[] { "visible", (visible.IsChecked ? "true" : "false") });

            return output;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // Combo lists are updated and reordered first, then the image files are written, and
            // only then are the rows built and written. With an empty image folder the image1a
            // cast throws first, so neither the XML nor the WSS output is written. Any
            // NullReferenceException in this block, from whatever source, gets the same image
            // message.
            try
            {
                // Update/Reorder combo boxes and update database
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

                Generic.OutputGrfx(tabData[2], "image1a", ((ImageItem)image1a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image1b", ((ImageItem)image1b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2a", ((ImageItem)image2a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image2b", ((ImageItem)image2b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image3a", ((ImageItem)image3a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image3b", ((ImageItem)image3b.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image4a", ((ImageItem)image4a.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "image4b", ((ImageItem)image4b.SelectedItem).Path.ToString());

                List<string[]> list = getList();

                Generic.OutputXml(list, tabData[2]);
                Generic.OutputWss(list, tabData[2]);
            }
            catch (NullReferenceException)
            {
                // A null selected image means the input folder held no images. Outputs written
                // before the failure stay written.
                MessageBox.Show("Unable to save image outputs as no input database exists.\nPlease add some PNG images to the \"input\\" + tabData[2] + "\" folder.\n\nThen right click the [Save] button and select [Parse Folder].");
            }
            catch (Exception ex)
            {
                // Any other failure leaves the save button marked as changed, because it returns
                // before the background is cleared.
                MessageBox.Show(ex.Message);
                return;
            }

            // The changed marker is cleared after a save, or after the no-images message.
            saveButton.ClearValue(Button.BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            // Removing the tab is left to Generic, which gets the main window's tab control.
            Generic.RemoveClick(parent.tabControl);
        }

        /// <summary>
        /// Re-reads the image folder into image1a's list. It then puts every image box back to the
        /// first entry, so earlier picks are lost.
        /// </summary>
        private void parse_Click(object sender, RoutedEventArgs e)
        {
            Generic.ImportGrfx(tabData[2], image1a, images);

            // Select the first graphic in each list
            image1a.SelectedIndex = 0;
            image1b.SelectedIndex = 0;
            image2a.SelectedIndex = 0;
            image2b.SelectedIndex = 0;
            image3a.SelectedIndex = 0;
            image3b.SelectedIndex = 0;
            image4a.SelectedIndex = 0;
            image4b.SelectedIndex = 0;
        }

        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Checking subscribes data_Export to the main window's Closing event, so the lists and
            // fields are saved on exit. Unchecking removes it.
            if (autoBackup.IsChecked)
            {
                parent.Closing += new CancelEventHandler(data_Closing);
                tabData[3] = "true";
            }
            else
            {
                // A new delegate still unsubscribes, because delegates compare equal by target and
                // method. If nothing was subscribed, this does nothing.
                parent.Closing -= new CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }

            // Stores the updated array on the TabItem named by tabData[2], so the new flag is kept
            // with the tab.
            var tab = parent.FindName(tabData[2]);

            if (tab is TabItem)
                ((TabItem)tab).Tag = tabData;
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Saves on window close. e.Cancel is never set, so closing continues.
        /// </summary>
        private void data_Closing(object sender, CancelEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Writes the player, match and game lists from their first combos, then the stored fields.
        /// Image fields are imported by the constructor but are not written here.
        /// </summary>
        private void data_Export()
        {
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
        /// Marks unsaved changes and forces the box to hold an integer. "007" becomes "7", " 5"
        /// becomes "5", and "abc", "" or "99999999999" becomes "0". Setting Text raises this
        /// handler again, but the normalized text parses to itself, so it settles.
        /// </summary>
        private void scoreBox_Changed(object sender, TextChangedEventArgs e)
        {
            // Used to change background colour of save button when any input/sub-input is changed
            saveButton.Background = Generic.gradient;

            // Validate int inputs
            TextBox tb = (TextBox)sender;
            int score;

            if (int.TryParse(tb.Text, out score))
                tb.Text = score.ToString();
            else
                tb.Text = "0";
        }

        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            // Used to change background colour of save button when any input/sub-input is changed
            saveButton.Background = Generic.gradient;
        }

        /// <summary>
        /// The MenuItem Header is passed to the dialog, and its Tag picks the fields entry. Only a
        /// dialog that returns true replaces the entry with the edited dictionary; a cancel keeps
        /// the old one.
        /// </summary>
        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            FieldEdit fieldEdit = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            fieldEdit.Owner = parent;

            if (fieldEdit.ShowDialog() == true)
                fields[mi.Tag.ToString()] = fieldEdit.field;
        }

        /// <summary>
        /// The button name picks one of four pairs: 1-2, 1-3, 2-4 or 3-4. Any other name does
        /// nothing. Each swap exchanges name text, score text and both image indices. For example,
        /// with player1 "Red" on 3 and player2 "Blue" on 1, p12 leaves player1 "Blue" on 1 and
        /// player2 "Red" on 3.
        /// </summary>
        private void swap_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string swapS = "";
            string swapT = "";
            int swapN = 0;
            int swapN2 = 0;

            switch (button.Name.ToString())
            {
                case "p12":
                    swapS = player1.Text;
                    player1.Text = player2.Text;
                    player2.Text = swapS;

                    swapT = score1.Text;
                    score1.Text = score2.Text;
                    score2.Text = swapT;

                    // Swapping by index works because all eight image boxes share one source list.
                    swapN = image1a.SelectedIndex;
                    image1a.SelectedIndex = image2a.SelectedIndex;
                    image2a.SelectedIndex = swapN;

                    swapN2 = image1b.SelectedIndex;
                    image1b.SelectedIndex = image2b.SelectedIndex;
                    image2b.SelectedIndex = swapN2;
                    return;
                case "p13":
                    swapS = player1.Text;
                    player1.Text = player3.Text;
                    player3.Text = swapS;

                    swapT = score1.Text;
                    score1.Text = score3.Text;
                    score3.Text = swapT;

                    swapN = image1a.SelectedIndex;
                    image1a.SelectedIndex = image3a.SelectedIndex;
                    image3a.SelectedIndex = swapN;

                    swapN2 = image1b.SelectedIndex;
                    image1b.SelectedIndex = image3b.SelectedIndex;
                    image3b.SelectedIndex = swapN2;
                    return;
                case "p24":
                    swapS = player2.Text;
                    player2.Text = player4.Text;
                    player4.Text = swapS;

                    swapT = score2.Text;
                    score2.Text = score4.Text;
                    score4.Text = swapT;

                    swapN = image2a.SelectedIndex;
                    image2a.SelectedIndex = image4a.SelectedIndex;
                    image4a.SelectedIndex = swapN;

                    swapN2 = image2b.SelectedIndex;
                    image2b.SelectedIndex = image4b.SelectedIndex;
                    image4b.SelectedIndex = swapN2;
                    return;
                case "p34":
                    swapS = player3.Text;
                    player3.Text = player4.Text;
                    player4.Text = swapS;

                    swapT = score3.Text;
                    score3.Text = score4.Text;
                    score4.Text = swapT;

                    swapN = image3a.SelectedIndex;
                    image3a.SelectedIndex = image4a.SelectedIndex;
                    image4a.SelectedIndex = swapN;

                    swapN2 = image3b.SelectedIndex;
                    image3b.SelectedIndex = image4b.SelectedIndex;
                    image4b.SelectedIndex = swapN2;
                    return;
            }
        }

        /// <summary>
        /// Buttons p1u to p4d add or take one from the matching score. This needs the box text to
        /// already be an integer, or Convert.ToInt32 throws. There is no lower bound, so 0 becomes
        /// "-1". Arithmetic is unchecked by default, so 2147483647 + 1 wraps to -2147483648.
        /// </summary>
        private void score_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name.ToString())
            {
                case "p1u":
                    score1.Text = (Convert.ToInt32(score1.Text) + 1).ToString();
                    return;
                case "p1d":
                    score1.Text = (Convert.ToInt32(score1.Text) - 1).ToString();
                    return;
                case "p2u":
                    score2.Text = (Convert.ToInt32(score2.Text) + 1).ToString();
                    return;
                case "p2d":
                    score2.Text = (Convert.ToInt32(score2.Text) - 1).ToString();
                    return;
                case "p3u":
                    score3.Text = (Convert.ToInt32(score3.Text) + 1).ToString();
                    return;
                case "p3d":
                    score3.Text = (Convert.ToInt32(score3.Text) - 1).ToString();
                    return;
                case "p4u":
                    score4.Text = (Convert.ToInt32(score4.Text) + 1).ToString();
                    return;
                case "p4d":
                    score4.Text = (Convert.ToInt32(score4.Text) - 1).ToString();
                    return;
            }
        }

        /// <summary>
        /// The Up and Down arrow keys step the score box that has focus by one, matched by the box
        /// name. A box with any other name is left unchanged.
        /// </summary>
        private void scoreBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;

            if (e.IsDown && e.Key == Key.Up)
                switch (tb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (Convert.ToInt32(score1.Text) + 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (Convert.ToInt32(score2.Text) + 1).ToString();
                        break;
                    case "score3":
                        score3.Text = (Convert.ToInt32(score3.Text) + 1).ToString();
                        break;
                    case "score4":
                        score4.Text = (Convert.ToInt32(score4.Text) + 1).ToString();
                        break;
                }

            if (e.IsDown && e.Key == Key.Down)
                switch (tb.Name.ToString())
                {
                    case "score1":
                        score1.Text = (Convert.ToInt32(score1.Text) - 1).ToString();
                        break;
                    case "score2":
                        score2.Text = (Convert.ToInt32(score2.Text) - 1).ToString();
                        break;
                    case "score3":
                        score3.Text = (Convert.ToInt32(score3.Text) - 1).ToString();
                        break;
                    case "score4":
                        score4.Text = (Convert.ToInt32(score4.Text) - 1).ToString();
                        break;
                }
        }

        /// <summary>
        /// Setting the text goes through scoreBox_Changed like any other edit, so it also marks the
        /// save button.
        /// </summary>
        private void reset_Click(object sender, RoutedEventArgs e)
        {
            score1.Text = "0";
            score2.Text = "0";
            score3.Text = "0";
            score4.Text = "0";
        }

        private void copy_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;

            // Splits only at the first "||", into at most two parts. "Red || Blue" gives "Red "
            // and " Blue"; text with no "||" gives one part.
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

            // Generic.aorb "B" takes the part after "||" and any other value takes the part
            // before. With no "||", both give the whole trimmed text.
            if (Generic.aorb == "B")
            {
                gameText = gameInfo.Last().Trim();
                matchText = matchInfo.Last().Trim();
                player1Text = player1Info.Last().Trim();
                player2Text = player2Info.Last().Trim();
                player3Text = player3Info.Last().Trim();
                player4Text = player4Info.Last().Trim();
            }
            else
            {
                gameText = gameInfo[0].Trim();
                matchText = matchInfo[0].Trim();
                player1Text = player1Info[0].Trim();
                player2Text = player2Info[0].Trim();
                player3Text = player3Info[0].Trim();
                player4Text = player4Info[0].Trim();
            }

            // The start is always prefix, game, match and player1. The menu item then adds the
            // rest: cvs joins all four with versus, and c12, c13 and c14 pair player1 with
            // player2, player3 or player4 as a team against the other two.
            string copyText = Generic.prefix + " - " + gameText + " " + matchText + " - " + player1Text + " ";

            switch (menuItem.Name)
            {
                case "cvs":
                    copyText = copyText + Generic.versus + " " + player2Text + " " + Generic.versus + " " + player3Text + " " + Generic.versus + " " + player4Text;
                    break;
                case "c12":
                    copyText = copyText + Generic.teams + " " + player2Text + " " + Generic.versus + " " + player3Text + " " + Generic.teams + " " + player4Text;
                    break;
                case "c13":
                    copyText = copyText + Generic.teams + " " + player3Text + " " + Generic.versus + " " + player2Text + " " + Generic.teams + " " + player4Text;
                    break;
                case "c14":
                    copyText = copyText + Generic.teams + " " + player4Text + " " + Generic.versus + " " + player2Text + " " + Generic.teams + " " + player3Text;
                    break;
            }

            // Characters not allowed in file names become spaces, so the text can also serve as a
            // file name.
            foreach (char c in Path.GetInvalidFileNameChars())
                copyText = copyText.Replace(c, ' ');

            // The non-greedy pattern strips each {{...}} on its own, so "a{{x}}b{{y}}" becomes
            // "ab". It does not span line breaks.
            copyText = Regex.Replace(copyText, "{{.+?}}", "").Trim();                     // Strips everything in brackets {{like so}}
            copyText = Regex.Replace(copyText, @"\s+", " ").Trim();                       // Strips extra spaces

            Clipboard.SetText(copyText);
        }

        /// <summary>
        /// Opens the copy menu placed relative to this control, not the button that was clicked.
        /// </summary>
        private void copyMenu_Click(object sender, RoutedEventArgs e)
        {
            copyMenu.PlacementTarget = this;
            copyMenu.IsOpen = true;
        }

        /// <summary>
        /// The Tag is split on ";" into: the database name, the public list field, then optionally
        /// the combo to edit and more combos to reorder. With no third part, the database name is
        /// also used as the combo name. For a Tag like "player;players;player1;player2", this edits
        /// player1 with players, exports "player", and reorders player2.
        /// </summary>
        private void database_Click(object sender, RoutedEventArgs e)
        {
            string[] database = ((MenuItem)sender).Tag.ToString().Split(';');
            ComboBox dropDown = this.FindName(database.Length > 2 ? database[2] : database[0]) as ComboBox;
            ObservableCollection<string> list = (ObservableCollection<string>)this.GetType().GetField(database[1]).GetValue(this);

            DataEdit dataEdit = new DataEdit(database[1], list);
            dataEdit.Owner = parent;

            if (dataEdit.ShowDialog() == true)
            {
                // The displayed texts are captured before the list is replaced and written back
                // after it, so every box shows the same text as before the edit.
                string text = dropDown.Text;
                string text2 = player2.Text;
                string text3 = player3.Text;
                string text4 = player4.Text;

                Generic.ReplaceCombo(dropDown, list, dataEdit.result);

                player4.Text = text4;
                player3.Text = text3;
                player2.Text = text2;
                dropDown.Text = text;

                // Only the database named in the Tag is written. Fields are not written here.
                Generic.ExportCombo(tabData[2], database[0], dropDown);

                // Combos listed from the fourth part onward are reordered against the same list,
                // so boxes sharing it stay in step.
                if (database.Length > 3)
                    for (int i = 3; i < database.Length; i++)
                    {
                        dropDown = this.FindName(database[i]) as ComboBox;
                        Generic.ReorderCombo(dropDown, list);
                    }
            }
        }
    }
}
