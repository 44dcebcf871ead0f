/*
 * Lets the user pick eight images from one shared list and writes the choices out under the tab's
 * name, tabData[2]. The constructor loads the image list into image1 and each slot's field
 * settings into fields, then points the other seven combo boxes at image1's item source. getList
 * turns the current selections into name/value rows, which save_Click sends to the XML and WSS
 * writers after writing each selected file path. Editing highlights the save button until a save
 * clears it, and the auto-backup box ties exporting field settings to the main window closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Scoreboard_Assistant {
    public partial class ImageSelect8 : UserControl, IGetList {
        /// <summary>
        /// Main window hosting this tab; it is used to register the control by name, find the tab
        /// item, own dialogs and raise Closing.
        /// </summary>
        private MainWindow parent;
        /// <summary>
        /// Tab descriptor shared with the tab item's Tag: index 2 is the key for every import and
        /// output, and index 3 holds the auto-backup flag as "true" or "false".
        /// </summary>
        private String[] tabData;
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();

        /// <summary>
        /// Per-slot settings under the same keys used for output; each inner dictionary is filled
        /// by ImportField, replaced by the defaults dialog and written back by data_Export.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> fields = new Dictionary<String, Dictionary<String, String>>() {
            {"image1", new Dictionary<String, String>()},
            {"image2", new Dictionary<String, String>()},
            {"image3", new Dictionary<String, String>()},
            {"image4", new Dictionary<String, String>()},
            {"image5", new Dictionary<String, String>()},
            {"image6", new Dictionary<String, String>()},
            {"image7", new Dictionary<String, String>()},
            {"image8", new Dictionary<String, String>()},
        };

        public ImageSelect8(MainWindow mainWindow, string[] tabInfo) {
            InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;
            parent.RegisterName(tabData[2] + "_control", this);

            // Any value other than exactly "true" leaves auto-backup unchecked.
            autoBackup.IsChecked = tabData[3] == "true";

            Generic.ImportGrfx(tabData[2], image1, images);
            Generic.ImportField(tabData[2], "image1", fields["image1"]);
            Generic.ImportField(tabData[2], "image2", fields["image2"]);
            Generic.ImportField(tabData[2], "image3", fields["image3"]);
            Generic.ImportField(tabData[2], "image4", fields["image4"]);
            Generic.ImportField(tabData[2], "image5", fields["image5"]);
            Generic.ImportField(tabData[2], "image6", fields["image6"]);
            Generic.ImportField(tabData[2], "image7", fields["image7"]);
            Generic.ImportField(tabData[2], "image8", fields["image8"]);

            // Sharing image1's source means the list is loaded once and all eight slots offer the
            // same entries.
            image2.ItemsSource = image1.ItemsSource;
            image3.ItemsSource = image1.ItemsSource;
            image4.ItemsSource = image1.ItemsSource;
            image5.ItemsSource = image1.ItemsSource;
            image6.ItemsSource = image1.ItemsSource;
            image7.ItemsSource = image1.ItemsSource;
            image8.ItemsSource = image1.ItemsSource;

            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
            image5.SelectedIndex = 0;
            image6.SelectedIndex = 0;
            image7.SelectedIndex = 0;
            image8.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds one row per slot from the selected image's Name and that slot's settings, then a
        /// final visible row; a slot with nothing selected makes the cast yield null and Name
        /// throws NullReferenceException, which save_Click catches.
        /// </summary>
        public List<String[]> getList() {
            List<String[]> data = new List<string[]>();

            Generic.OutputData(data, tabData[2], "image1", ((ImageItem)image1.SelectedItem).Name.ToString(), fields["image1"]);
            Generic.OutputData(data, tabData[2], "image2", ((ImageItem)image2.SelectedItem).Name.ToString(), fields["image2"]);
            Generic.OutputData(data, tabData[2], "image3", ((ImageItem)image3.SelectedItem).Name.ToString(), fields["image3"]);
            Generic.OutputData(data, tabData[2], "image4", ((ImageItem)image4.SelectedItem).Name.ToString(), fields["image4"]);
            Generic.OutputData(data, tabData[2], "image5", ((ImageItem)image5.SelectedItem).Name.ToString(), fields["image5"]);
            Generic.OutputData(data, tabData[2], "image6", ((ImageItem)image6.SelectedItem).Name.ToString(), fields["image6"]);
            Generic.OutputData(data, tabData[2], "image7", ((ImageItem)image7.SelectedItem).Name.ToString(), fields["image7"]);
            Generic.OutputData(data, tabData[2], "image8", ((ImageItem)image8.SelectedItem).Name.ToString(), fields["image8"]);
            data.Add(new String[] { "visible", visible.IsChecked ? "true" : "false" });

            return data;
        }

        private void save_Click(object sender, RoutedEventArgs e) {
            try {
                // File paths go out first under file1 to file8; the same selections then go out as
                // data rows through OutputXml and OutputWss.
                Generic.OutputGrfx(tabData[2], "file1", ((ImageItem)image1.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file2", ((ImageItem)image2.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file3", ((ImageItem)image3.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file4", ((ImageItem)image4.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file5", ((ImageItem)image5.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file6", ((ImageItem)image6.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file7", ((ImageItem)image7.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file8", ((ImageItem)image8.SelectedItem).Path.ToString());

                List<String[]> data = getList();
                Generic.OutputXml(data, tabData[2]);
                Generic.OutputWss(data, tabData[2]);
            }
            catch (NullReferenceException) {
                // Shown when a slot has no selected image; afterwards execution continues past the
                // try and the highlight below is cleared.
                MessageBox.Show(
                    "Unable to save image outputs as no input database exists.\n" +
                    "Please add some PNG images to the \"input\\" + tabData[2] + "\" folder.\n\n" +
                    "Then right click the [Save] button and select [Parse Folder]."
                );
            }
            catch (Exception ex) {
                // Any other failure is shown as it is, and the highlight stays as nothing was saved.
                MessageBox.Show(ex.Message);
                return;
            }
            // Clearing the local value returns the button to the background its style gives it.
            saveButton.ClearValue(Control.BackgroundProperty);
        }

        private void remove_Click(object sender, RoutedEventArgs e) {
            Generic.RemoveClick(parent.tabControl);
        }

        private void parse_Click(object sender, RoutedEventArgs e) {
            // Reloads the list after images have been added, then points every slot at the first
            // entry.
            Generic.ImportGrfx(tabData[2], image1, images);
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
            image5.SelectedIndex = 0;
            image6.SelectedIndex = 0;
            image7.SelectedIndex = 0;
            image8.SelectedIndex = 0;
        }

        /// <summary>
        /// Handles both checking and unchecking, so data_Export runs on window close only while
        /// auto-backup is on.
        /// </summary>
        private void auto_Checked(object sender, RoutedEventArgs e) {
            if (autoBackup.IsChecked) {
                parent.Closing += new CancelEventHandler(data_Closing);
                tabData[3] = "true";
            }
            else {
                // A new delegate for the same method on the same instance compares equal, so this
                // removes the handler added above.
                parent.Closing -= new CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }
            // Stores the updated descriptor on the tab item with the matching name, if one is
            // found, so the flag stays with the tab.
            object tabItem = parent.FindName(tabData[2]);
            if (tabItem is TabItem) {
                ((TabItem)tabItem).Tag = tabData;
            }
        }

        private void data_Click(object sender, RoutedEventArgs e) {
            data_Export();
        }

        private void data_Closing(object sender, CancelEventArgs e) {
            data_Export();
        }

        /// <summary>
        /// Writes all eight field dictionaries back under the tab name.
        /// </summary>
        private void data_Export() {
            Generic.ExportField(tabData[2], "image1", fields["image1"]);
            Generic.ExportField(tabData[2], "image2", fields["image2"]);
            Generic.ExportField(tabData[2], "image3", fields["image3"]);
            Generic.ExportField(tabData[2], "image4", fields["image4"]);
            Generic.ExportField(tabData[2], "image5", fields["image5"]);
            Generic.ExportField(tabData[2], "image6", fields["image6"]);
            Generic.ExportField(tabData[2], "image7", fields["image7"]);
            Generic.ExportField(tabData[2], "image8", fields["image8"]);
        }

        private void textBox_Changed(object sender, RoutedEventArgs e) {
            // Marks unsaved changes.
            saveButton.Background = Generic.gradient;
        }

        private void defaults_Click(object sender, RoutedEventArgs e) {
            // The menu item's Tag must be one of the slot keys image1 to image8, or the lookup
            // throws KeyNotFoundException.
            MenuItem item = (MenuItem)sender;
            FieldEdit fieldsDialog = new FieldEdit(item.Header.ToString(), fields[item.Tag.ToString()]);
            fieldsDialog.Owner = parent;
            if (fieldsDialog.ShowDialog() == true) {
                // Only an accepted dialog replaces the slot's settings; cancelling keeps the old
                // dictionary.
                fields[item.Tag.ToString()] = fieldsDialog.field;
            }
        }
    }
}
