using System;
using System.Windows;

namespace Scoreboard_Assistant
{
    /// <summary>
    /// Edits the words the copy buttons put together: the recording title prefix, the word
    /// between opponents, the joiner of team-mates, and which side of "||" is copied.
    /// </summary>
    public partial class CopyEdit : Window
    {
        public CopyEdit(String prefixText, String versusText, String teamsText, String aorbText)
        {
            InitializeComponent();
            prefix.Text = prefixText;
            versus.Text = versusText;
            teams.Text = teamsText;
            aorb.SelectedValue = (aorbText == "B" ? "B" : "A");
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        // Export
        public String pre { get { return prefix.Text; } }
        public String vrs { get { return versus.Text; } }
        public String tms { get { return teams.Text; } }
        public String aob { get { return (string)aorb.SelectedValue; } }
    }
}
