/*
 * Drives a tab of four integer counters, each a text box stepped by up, down and reset buttons or
 * the arrow keys, and each with its own settings dictionary. The constructor takes the tab array,
 * whose element 2 names the tab and element 3 holds the auto-backup flag, and loads the
 * dictionaries through Generic.ImportField. getList turns the counters, the dictionaries and the
 * visible flag into rows, which save_Click passes to both writers. countBox_Changed forces an
 * edited box to a whole number and highlights save until the next save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace Scoreboard_Assistant
{
    public partial class Counter : UserControl, IGetList
    {
        MainWindow parent;
        /// <summary>
        /// Shared with the TabItem's Tag: index 2 is the tab name prefixed to every output, and
        /// index 3 is "true" or "false" for auto-backup.
        /// </summary>
        string[] tabData;
        
        /// <summary>
        /// One settings dictionary per counter. The keys must match the names in the Generic calls
        /// and in the defaults menu Tags, and defaults_Click may swap in a new inner dictionary.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            {"count1", new Dictionary<string,string>()},
            {"count2", new Dictionary<string,string>()},
            {"count3", new Dictionary<string,string>()},
            {"count4", new Dictionary<string,string>()}
        };


        public Counter(MainWindow mainWindow, String[] tabInfo)
        {
            InitializeComponent();

            // Store parameters for later use
            parent = mainWindow;
            tabData = tabInfo;
            // Registered as the tab name plus "_control", e.g. "score_control" for a tab named
            // "score".
            parent.RegisterName(tabData[2] + "_control", this);

            // Configure UI from tabData
            autoBackup.IsChecked = (tabData[3] == "true" ? true : false);

            // Import wss form fields
            Generic.ImportField(tabData[2], "count1", fields["count1"], count1);
            Generic.ImportField(tabData[2], "count2", fields["count2"], count2);
            Generic.ImportField(tabData[2], "count3", fields["count3"], count3);
            Generic.ImportField(tabData[2], "count4", fields["count4"], count4);

            // Set initial default count values
            count1.Text = "0";
            count2.Text = "0";
            count3.Text = "0";
            count4.Text = "0";
        }


        // Create output list
        public List<String[]> getList()
        {
            List<String[]> list = new List<String[]>();

            // Collect data from input elements
            Generic.OutputData(list, tabData[2], "count1", count1.Text, fields["count1"]);
            Generic.OutputData(list, tabData[2], "count2", count2.Text, fields["count2"]);
            Generic.OutputData(list, tabData[2], "count3", count3.Text, fields["count3"]);
            Generic.OutputData(list, tabData[2], "count4", count4.Text, fields["count4"]);
            // The visible row is appended after the four counters as a two-element array, e.g.
            // {"visible", "false"} when unchecked.
            list.Add(new String[] { "visible", (visible.IsChecked ? "true" : "false") });
            return (list);
        }


        // Events
        private void save_Click(object sender, RoutedEventArgs e)
        {
            // One list feeds both Generic.OutputXml and Generic.OutputWss, so both outputs hold
            // the same snapshot.
            List<String[]> list = getList();
            Generic.OutputXml(list, tabData[2]);
            Generic.OutputWss(list, tabData[2]);
            // Clearing the local Background returns the button to its styled look, dropping the
            // highlight set by countBox_Changed.
            saveButton.ClearValue(Control.BackgroundProperty);
        }


        private void remove_Click(object sender, RoutedEventArgs e)
        {
            Generic.RemoveClick(parent.tabControl);
        }


        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Serves both check and uncheck: checking hooks data_Export to the main window's
            // Closing, unchecking unhooks it, and tabData[3] records the state as text.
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

            // Store tab's option state
            dynamic item = parent.FindName(tabData[2]);
            // Only a TabItem found under tabData[2] gets the updated array as its Tag; any other
            // lookup result is ignored.
            if (item is TabItem)
            {
                item.Tag = tabData;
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
        /// Exports only the four settings dictionaries under the tab name and counter key; the
        /// counter values are not passed.
        /// </summary>
        private void data_Export()
        {
            Generic.ExportField(tabData[2], "count1", fields["count1"]);
            Generic.ExportField(tabData[2], "count2", fields["count2"]);
            Generic.ExportField(tabData[2], "count3", fields["count3"]);
            Generic.ExportField(tabData[2], "count4", fields["count4"]);
        }


        private void countBox_Changed(object sender, TextChangedEventArgs e)
        {
            saveButton.Background = Generic.gradient;

            // Allow only 0-9 input in text boxes at all times
            TextBox tb = (TextBox)sender;
            int value;
            // Integers are kept in canonical form, e.g. "007" becomes "7" and "-3" stays; "",
            // "abc" or a number outside Int32 range becomes "0". Once rewritten, the text already
            // has this form, so a further pass leaves it unchanged.
            if (Int32.TryParse(tb.Text, out value))
            {
                tb.Text = value.ToString();
            }
            else
            {
                tb.Text = "0";
            }
        }


        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            // Header titles the dialog and Tag selects the counter key, which throws
            // KeyNotFoundException if it is not one of the four. On OK that entry is replaced by
            // the dialog's field.
            FieldEdit feWindow = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            feWindow.Owner = parent;
            if (feWindow.ShowDialog() == true)
            {
                fields[mi.Tag.ToString()] = feWindow.field;
            }
        }


        private void count_Click(object sender, RoutedEventArgs e)
        {
            // Names encode counter and direction, e.g. "c3d" subtracts one from count3; other
            // names do nothing. Int32.Parse relies on countBox_Changed keeping the text numeric.
            switch (((Button)sender).Name.ToString())
            {
                case "c1u":
                    count1.Text = (Int32.Parse(count1.Text) + 1).ToString();
                    break;

                case "c1d":
                    count1.Text = (Int32.Parse(count1.Text) - 1).ToString();
                    break;

                case "c2u":
                    count2.Text = (Int32.Parse(count2.Text) + 1).ToString();
                    break;

                case "c2d":
                    count2.Text = (Int32.Parse(count2.Text) - 1).ToString();
                    break;

                case "c3u":
                    count3.Text = (Int32.Parse(count3.Text) + 1).ToString();
                    break;

                case "c3d":
                    count3.Text = (Int32.Parse(count3.Text) - 1).ToString();
                    break;

                case "c4u":
                    count4.Text = (Int32.Parse(count4.Text) + 1).ToString();
                    break;

                case "c4d":
                    count4.Text = (Int32.Parse(count4.Text) - 1).ToString();
                    break;
            }
        }


        // Hotkeys
        private void countBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
                    
            // Up adds one and Down subtracts one on the box raising the event, picked by its name.
            if(e.IsDown && e.Key == Key.Up)
            {
                switch (tb.Name.ToString())
                {
                    case "count1":
                        count1.Text = (Int32.Parse(count1.Text) + 1).ToString();
                        break;

                    case "count2":
                        count2.Text = (Int32.Parse(count2.Text) + 1).ToString();
                        break;

                    case "count3":
                        count3.Text = (Int32.Parse(count3.Text) + 1).ToString();
                        break;

                    case "count4":
                        count4.Text = (Int32.Parse(count4.Text) + 1).ToString();
                        break;
                }
            }

            if(e.IsDown && e.Key == Key.Down)
            {
                switch (tb.Name.ToString())
                {
                    case "count1":
                        count1.Text = (Int32.Parse(count1.Text) - 1).ToString();
                        break;

                    case "count2":
                        count2.Text = (Int32.Parse(count2.Text) - 1).ToString();
                        break;

                    case "count3":
                        count3.Text = (Int32.Parse(count3.Text) - 1).ToString();
                        break;

                    case "count4":
                        count4.Text = (Int32.Parse(count4.Text) - 1).ToString();
                        break;
                }
            }
        }

        private void reset_Click(object sender, RoutedEventArgs e)
        {
            // Names "reset1" to "reset4" zero their own counter; other names do nothing.
            switch (((Button)sender).Name.ToString())
            {
                case "reset1":
                    count1.Text = "0";
                    break;

                case "reset2":
                    count2.Text = "0";
                    break;

                case "reset3":
                    count3.Text = "0";
                    break;

                case "reset4":
                    count4.Text = "0";
                    break;
            }
        }
    }
}
