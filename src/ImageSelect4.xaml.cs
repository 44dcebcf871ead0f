/*
 * Lets one tab pick four images from a single list of entries and write them out. The constructor
 * loads the list into image1 through Generic.ImportGrfx, points the other three combo boxes at the
 * same ItemsSource and selects the first entry in each, so an index means the same image in every
 * box. save_Click writes the chosen image files first and then the name/value rows from getList,
 * and parse_Click reloads the list. Field dictionaries, auto-backup and removal follow the same
 * pattern as Counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Collections.ObjectModel;


namespace Scoreboard_Assistant
{
    public partial class ImageSelect4 : UserControl, IGetList
    {
        /// <summary>
        /// Backing collection handed to Generic.ImportGrfx along with image1, both on load and on
        /// every reparse.
        /// </summary>
        public ObservableCollection<ImageItem> images = new ObservableCollection<ImageItem>();
        MainWindow parent;
        string[] tabData;
        
        /// <summary>
        /// Settings dictionary per image slot, keyed "image1" to "image4" as used by the Generic
        /// calls and the defaults menu Tags.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>
        {
            {"image1", new Dictionary<string,string>()},
            {"image2", new Dictionary<string,string>()},
            {"image3", new Dictionary<string,string>()},
            {"image4", new Dictionary<string,string>()}
        };

        
        public ImageSelect4(MainWindow mainWindow, String[] tabInfo)
        {
            InitializeComponent();

            // Store parameters for later use
            parent = mainWindow;
            tabData = tabInfo;
            // Registered as the tab name plus "_control", like the other tab controls.
            parent.RegisterName(tabData[2] + "_control", this);

            // Configure UI from tabData
            autoBackup.IsChecked = (tabData[3] == "true" ? true : false);

            // Import wss form fields
            Generic.ImportGrfx(tabData[2], image1, images);
            Generic.ImportField(tabData[2], "image1", fields["image1"]);
            Generic.ImportField(tabData[2], "image2", fields["image2"]);
            Generic.ImportField(tabData[2], "image3", fields["image3"]);
            Generic.ImportField(tabData[2], "image4", fields["image4"]);

            // Slave all comboBoxes to parent["image1"]
            image2.ItemsSource = image1.ItemsSource;
            image3.ItemsSource = image1.ItemsSource;
            image4.ItemsSource = image1.ItemsSource;

            // Set default choices.
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
        }


        // Create output list
        public List<String[]> getList()
        {
            List<String[]> list = new List<String[]>();

            // Collect data from input elements
            Generic.OutputData(list, tabData[2], "image1", ((ImageItem)image1.SelectedItem).Name.ToString(), fields["image1"]);
            Generic.OutputData(list, tabData[2], "image2", ((ImageItem)image2.SelectedItem).Name.ToString(), fields["image2"]);
            Generic.OutputData(list, tabData[2], "image3", ((ImageItem)image3.SelectedItem).Name.ToString(), fields["image3"]);
            Generic.OutputData(list, tabData[2], "image4", ((ImageItem)image4.SelectedItem).Name.ToString(), fields["image4"]);
            list.Add(new String[] { "visible", (visible.IsChecked ? "true" : "false") });
            return (list);
        }


        // File I/O
        private void save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Write png files
                Generic.OutputGrfx(tabData[2], "file1", ((ImageItem)image1.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file2", ((ImageItem)image2.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file3", ((ImageItem)image3.SelectedItem).Path.ToString());
                Generic.OutputGrfx(tabData[2], "file4", ((ImageItem)image4.SelectedItem).Path.ToString());

                // Write data files
                List<String[]> list = getList();
                Generic.OutputXml(list, tabData[2]);
                Generic.OutputWss(list, tabData[2]);
            }
            catch (NullReferenceException)
            {
                // A null selected image means the input folder held no images.
                MessageBox.Show("Unable to save image outputs as no input database exists.\nPlease add some PNG images to the \"input\\" + tabData[2] + "\" folder.\n\nThen right click the [Save] button and select [Parse Folder].");
            }
            catch (Exception ex)
            {
                // Any other failure is shown as it is, and the highlight stays as nothing was saved.
                MessageBox.Show(ex.Message);
                // Only this branch returns early; after the NullReferenceException message,
                // execution continues and the highlight is cleared.
                return;
            }

            // Reset save button highlight
            saveButton.ClearValue(Control.BackgroundProperty);
        }


        private void remove_Click(object sender, RoutedEventArgs e)
        {
            Generic.RemoveClick(parent.tabControl);
        }


        /// <summary>
        /// Reparses this tab's input and selects the first entry in all four boxes. image2 to
        /// image4 keep the ItemsSource they were given in the constructor.
        /// </summary>
        private void parse_Click(object sender, RoutedEventArgs e)
        {
            // Reload image list
            Generic.ImportGrfx(tabData[2], image1, images);

            // Restore default selections
            image1.SelectedIndex = 0;
            image2.SelectedIndex = 0;
            image3.SelectedIndex = 0;
            image4.SelectedIndex = 0;
        }


        // Events
        private void auto_Checked(object sender, RoutedEventArgs e)
        {
            // Hooks data_Export to the main window's Closing while checked and unhooks it
            // otherwise, recording the state as "true" or "false" in tabData[3].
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
            // The TabItem named tabData[2] receives the updated array as its Tag; other results of
            // the lookup are ignored.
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
        /// Exports only the four slot dictionaries; the current image choices are not passed.
        /// </summary>
        private void data_Export()
        {
            Generic.ExportField(tabData[2], "image1", fields["image1"]);
            Generic.ExportField(tabData[2], "image2", fields["image2"]);
            Generic.ExportField(tabData[2], "image3", fields["image3"]);
            Generic.ExportField(tabData[2], "image4", fields["image4"]);
        }


        private void textBox_Changed(object sender, RoutedEventArgs e)
        {
            // Any change in a linked input highlights save until save_Click clears it.
            saveButton.Background = Generic.gradient;
        }


        private void defaults_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            // Header titles the dialog and Tag picks the slot key. On OK, that slot's dictionary
            // is replaced by the dialog's field.
            FieldEdit feWindow = new FieldEdit(mi.Header.ToString(), fields[mi.Tag.ToString()]);
            feWindow.Owner = parent;
            if (feWindow.ShowDialog() == true)
            {
                fields[mi.Tag.ToString()] = feWindow.field;
            }
        }


        private void swap_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            int tempSwap = 0;

            // Names "iXY" swap slots X and Y by exchanging SelectedIndex, e.g. image1 at 2 and
            // image3 at 5 become 5 and 2 after "i13"; other names do nothing.
            switch (btn.Name.ToString())
            {
                case "i12":
                    tempSwap = image1.SelectedIndex;
                    image1.SelectedIndex = image2.SelectedIndex;
                    image2.SelectedIndex = tempSwap;
                    break;

                case "i13":
                    tempSwap = image1.SelectedIndex;
                    image1.SelectedIndex = image3.SelectedIndex;
                    image3.SelectedIndex = tempSwap;
                    break;

                case "i14":
                    tempSwap = image1.SelectedIndex;
                    image1.SelectedIndex = image4.SelectedIndex;
                    image4.SelectedIndex = tempSwap;
                    break;

                case "i23":
                    tempSwap = image2.SelectedIndex;
                    image2.SelectedIndex = image3.SelectedIndex;
                    image3.SelectedIndex = tempSwap;
                    break;

                case "i24":
                    tempSwap = image2.SelectedIndex;
                    image2.SelectedIndex = image4.SelectedIndex;
                    image4.SelectedIndex = tempSwap;
                    break;

                case "i34":
                    tempSwap = image3.SelectedIndex;
                    image3.SelectedIndex = image4.SelectedIndex;
                    image4.SelectedIndex = tempSwap;
                    break;
            }
        }
    }
}
