/*
 * A user control that edits four combo-box text fields for one tab of the main window, with
 * tabData[2] as the key for every import, export and registered name. The constructor loads each
 * combo's list and per-field settings through Generic, and getList collects the current texts,
 * settings and a visible flag. Save refreshes the combo lists, then passes that collected list to
 * Generic.OutputXml and OutputWss. Combo lists and field settings are exported on demand or, while
 * auto backup is checked, when the main window closes. The save button's background marks unsaved
 * edits: textBox_Changed sets it and saving clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Scoreboard_Assistant
{
    /// <summary>
    /// TextFields.xaml 的互動邏輯
    /// </summary>
    public partial class TextFields : System.Windows.Controls.UserControl, IGetList
    {
        private MainWindow parent;
        /// <summary>
        /// Index 2 is the tab key and index 3 holds the auto-backup flag as "true" or "false", so
        /// the array needs at least four entries.
        /// </summary>
        private string[] tabData;

        public ObservableCollection<string> texts1 = new ObservableCollection<string>();
        public ObservableCollection<string> texts2 = new ObservableCollection<string>();
        public ObservableCollection<string> texts3 = new ObservableCollection<string>();
        public ObservableCollection<string> texts4 = new ObservableCollection<string>();

        /// <summary>
        /// Settings per field, keyed by "text1" to "text4", the same names the defaults menu items
        /// carry in their Tag.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>> {
            { "text1", new Dictionary<string, string>() },
            { "text2", new Dictionary<string, string>() },
            { "text3", new Dictionary<string, string>() },
            { "text4", new Dictionary<string, string>() }
        };

        public TextFields(MainWindow mainWindow, string[] tabInfo)
        {
            this.InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;
            // Registered as "<key>_control" so the main window can look this control up by name.
            parent.RegisterName(tabData[2] + "_control", this);

            // Any value other than exactly "true" leaves auto backup unchecked.
            autoBackup.IsChecked = (tabData[3] == "true");
            Generic.ImportCombo(tabData[2], "text1", text1, texts1);
            Generic.ImportCombo(tabData[2], "text2", text2, texts2);
            Generic.ImportCombo(tabData[2], "text3", text3, texts3);
            Generic.ImportCombo(tabData[2], "text4", text4, texts4);
            Generic.ImportField(tabData[2], "text1", fields["text1"], text1, label_t1);
            Generic.ImportField(tabData[2], "text2", fields["text2"], text2, label_t2);
            Generic.ImportField(tabData[2], "text3", fields["text3"], text3, label_t3);
            Generic.ImportField(tabData[2], "text4", fields["text4"], text4, label_t4);

            // Resets the save button to its default look so the control starts out as saved.
            saveButton.ClearValue(BackgroundProperty);
        }

        public List<string[]> getList()
        {
            List<string[]> list = new List<string[]>();
            Generic.OutputData(list, tabData[2], "text1", text1.Text, fields["text1"]);
            Generic.OutputData(list, tabData[2], "text2", text2.Text, fields["text2"]);
            Generic.OutputData(list, tabData[2], "text3", text3.Text, fields["text3"]);
            Generic.OutputData(list, tabData[2], "text4", text4.Text, fields["text4"]);
            // The visible flag goes last, after the entries for all four fields.
            list.Add(new string[] { "visible", (visible.IsChecked ? "true" : "false") });

            return list;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            Generic.UpdateCombo(text1, texts1);
            Generic.UpdateCombo(text2, texts2);
            Generic.UpdateCombo(text3, texts3);
            Generic.UpdateCombo(text4, texts4);
            Generic.ReorderCombo(text1, texts1);
            Generic.ReorderCombo(text2, texts2);
            Generic.ReorderCombo(text3, texts3);
            Generic.ReorderCombo(text4, texts4);

            // The list is built after the combo updates so both outputs get the same refreshed
            // data.
            List<string[]> list = getList();
            Generic.OutputXml(list, tabData[2]);
            Generic.OutputWss(list, tabData[2]);

            saveButton.ClearValue(BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            Generic.RemoveClick(parent.tabControl);
        }

        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            if (autoBackup.IsChecked)
            {
                parent.Closing += data_Closing;
                // Storing the flag in tabData lets the tab's Tag carry the current setting.
                tabData[3] = "true";
            }
            else
            {
                parent.Closing -= data_Closing;
                tabData[3] = "false";
            }

            // Copies tabData back to the TabItem named by the key; if none is found, nothing is
            // stored.
            object obj = parent.FindName(tabData[2]);
            if (obj is TabItem) ((TabItem)obj).Tag = tabData;
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Subscribed only while auto backup is checked.
        /// </summary>
        private void data_Closing(object sender, CancelEventArgs e)
        {
            data_Export();
        }

        /// <summary>
        /// Exports combo lists and field settings only; the visible flag and XML output are left to
        /// save_Click.
        /// </summary>
        private void data_Export()
        {
            Generic.ExportCombo(tabData[2], "text1", text1);
            Generic.ExportCombo(tabData[2], "text2", text2);
            Generic.ExportCombo(tabData[2], "text3", text3);
            Generic.ExportCombo(tabData[2], "text4", text4);
            Generic.ExportField(tabData[2], "text1", fields["text1"]);
            Generic.ExportField(tabData[2], "text2", fields["text2"]);
            Generic.ExportField(tabData[2], "text3", fields["text3"]);
            Generic.ExportField(tabData[2], "text4", fields["text4"]);
        }

        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // Header becomes the dialog title and Tag must be a key in fields, otherwise the
            // lookup throws.
            FieldEdit fieldEdit = new FieldEdit(item.Header.ToString(), fields[item.Tag.ToString()]) { Owner = parent };
            if (fieldEdit.ShowDialog() == true)
            {
                // The settings are replaced only when the dialog returns true; a cancel keeps the
                // old ones.
                fields[item.Tag.ToString()] = fieldEdit.field;
            }
        }

        private void database_Click(object sender, RoutedEventArgs e)
        {
            // Tag reads "field;collection" or "field;collection;combo", e.g. "text1;texts1" picks
            // combo text1 and collection texts1; a third part names the combo instead.
            string[] tag = ((MenuItem)sender).Tag.ToString().Split(';');
            ComboBox combo = (tag.Length > 2 ? FindName(tag[2]) : FindName(tag[0])) as ComboBox;
            // GetField by name finds only public fields, so texts1 to texts4 must stay public.
            ObservableCollection<string> values = (ObservableCollection<string>)GetType().GetField(tag[1]).GetValue(this);

            DataEdit dataEdit = new DataEdit(tag[1], values) { Owner = parent };
            if (dataEdit.ShowDialog() == true)
            {
                // The typed text is kept across the item replacement and restored before the list
                // is exported under tag[0].
                string text = combo.Text;
                Generic.ReplaceCombo(combo, values, dataEdit.result);
                combo.Text = text;
                Generic.ExportCombo(tabData[2], tag[0], combo);
            }
        }
    }
}
