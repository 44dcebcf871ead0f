/*
 * Shows the about window and fills its version line from the version number stored in the running
 * assembly.
 */
using System.Reflection;
using System.Windows;

namespace Scoreboard_Assistant
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            version.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
