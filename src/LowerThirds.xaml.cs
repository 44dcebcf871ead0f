/*
 * Keeps a name and a title for one lower-third tab, offering earlier entries in two drop-down
 * lists backed by the names and titles collections. The constructor loads the saved lists and the
 * settings for each output field of the tab named tabData[2]. Save adds the current text to the
 * lists, then passes the rows from getList to the XML and WSS outputs. The fields dictionary holds
 * one settings map per output field, edited through FieldEdit. data_Export stores the lists and
 * maps again; it runs from the menu and, while auto backup is ticked, also when the main window
 * closes.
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
    /// The caption shown under a person speaking: their name and their title or role.
    /// </summary>
    public partial class LowerThirds : System.Windows.Controls.UserControl, IGetList
    {
        private MainWindow parent;
        /// <summary>
        /// tabData[2] is the tab's name, used as the key for every import and export; tabData[3]
        /// holds "true" or "false" for auto backup.
        /// </summary>
        private string[] tabData;

        public ObservableCollection<string> names = new ObservableCollection<string>();
        public ObservableCollection<string> titles = new ObservableCollection<string>();

        private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>> {
            { "name", new Dictionary<string, string>() },
            { "title", new Dictionary<string, string>() }
        };

        public LowerThirds(MainWindow mainWindow, string[] tabInfo)
        {
            this.InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;
            // Registered under the tab's name plus "_control", so code holding the main window can
            // reach this control through FindName.
            parent.RegisterName(tabData[2] + "_control", this);

            autoBackup.IsChecked = (tabData[3] == "true");
            Generic.ImportCombo(tabData[2], "name", name, names);
            Generic.ImportCombo(tabData[2], "title", title, titles);
            Generic.ImportField(tabData[2], "name", fields["name"], name, label_name);
            Generic.ImportField(tabData[2], "title", fields["title"], title, label_title);

            // The button starts without the unsaved-changes highlight that textBox_Changed sets,
            // even if filling the boxes above set it.
            saveButton.ClearValue(BackgroundProperty);
        }

        public List<string[]> getList()
        {
            List<string[]> list = new List<string[]>();
            Generic.OutputData(list, tabData[2], "name", name.Text, fields["name"]);
            Generic.OutputData(list, tabData[2], "title", title.Text, fields["title"]);
            // Rows come out in the order name, title, visible; visible is never given field
            // settings.
            list.Add(new string[] { "visible", (visible.IsChecked ? "true" : "false") });

            return list;
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            // The typed text is added to each list before reordering, so a new entry is offered
            // next time and the lists keep the order ReorderCombo gives them.
            Generic.UpdateCombo(name, names);
            Generic.UpdateCombo(title, titles);
            Generic.ReorderCombo(name, names);
            Generic.ReorderCombo(title, titles);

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
                // While ticked, data_Export also runs when the main window closes; unticking
                // detaches the handler again.
                parent.Closing += data_Closing;
                tabData[3] = "true";
            }
            else
            {
                parent.Closing -= data_Closing;
                tabData[3] = "false";
            }

            // The updated array is stored again as the Tag of the TabItem found by the tab's name.
            object obj = parent.FindName(tabData[2]);
            if (obj is TabItem) ((TabItem)obj).Tag = tabData;
        }

        private void data_Click(object sender, RoutedEventArgs e)
        {
            data_Export();
        }

        private void data_Closing(object sender, CancelEventArgs e)
        {
            data_Export();
        }

        private void data_Export()
        {
            // Saves both lists and both field settings under the tab's name, where the
            // constructor's import calls read them back.
            Generic.ExportCombo(tabData[2], "name", name);
            Generic.ExportCombo(tabData[2], "title", title);
            Generic.ExportField(tabData[2], "name", fields["name"]);
            Generic.ExportField(tabData[2], "title", fields["title"]);
        }

        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            // The menu item's Tag picks the field map and its Header becomes the dialog heading;
            // the map is replaced only when the dialog is confirmed, since FieldEdit edits a copy.
            FieldEdit fieldEdit = new FieldEdit(item.Header.ToString(), fields[item.Tag.ToString()]) { Owner = parent };
            if (fieldEdit.ShowDialog() == true)
            {
                fields[item.Tag.ToString()] = fieldEdit.field;
            }
        }

        private void database_Click(object sender, RoutedEventArgs e)
        {
            // Tag reads "comboName;collectionName"; the collection is a public field found by
            // reflection.
            string[] tag = ((MenuItem)sender).Tag.ToString().Split(';');
            // A third part, when present, names a different combo box to edit, while the list is
            // still exported under the first name.
            ComboBox combo = (tag.Length > 2 ? FindName(tag[2]) : FindName(tag[0])) as ComboBox;
            ObservableCollection<string> values = (ObservableCollection<string>)GetType().GetField(tag[1]).GetValue(this);

            DataEdit dataEdit = new DataEdit(tag[1], values) { Owner = parent };
            if (dataEdit.ShowDialog() == true)
            {
                // The box's text is kept across the list replacement and put back, then the new
                // list is saved at once.
                string text = combo.Text;
                Generic.ReplaceCombo(combo, values, dataEdit.result);
                combo.Text = text;
                Generic.ExportCombo(tabData[2], tag[0], combo);
            }
        }
    }
}
