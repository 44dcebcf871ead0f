/*
 * Dialog that shows a string collection as editable text, one entry per line, and returns the raw
 * edited text once Save sets DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;


namespace Scoreboard_Assistant
{
    public partial class DataEdit : Window
    {
        public DataEdit(String title, ObservableCollection<String> database)
        {            
            InitializeComponent();
            field.Content = title;

            // Create sorted, case-insensitive alphabetical copy of database collection
            database = new ObservableCollection<String>(
                       from i in database
                       orderby i ascending
                       select i);

            // Export database to text box, one per line
            foreach (String item in database)
            {
                // Entries are sorted with the default string comparer, and each is followed by a
                // newline, so {"b","a"} shows as "a", "b" and a trailing empty line. The caller's
                // collection is not reordered.
                text.Text += item + Environment.NewLine;
            }
            
        }


        // Events
        private void save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }



        // Export
        public String result
        {
            get { return text.Text; }
        }
    }
}
