/*
 * Provides a tab control that keeps the main window and the tab data given to it; of its click
 * handlers only remove has a body, and it hands the main window's tab control to
 * Generic.RemoveClick.
 */
using System.Windows.Controls;
using System.Windows;

namespace Scoreboard_Assistant
{
    public partial class Ustream : UserControl
    {
        private MainWindow parent;
        private string[] tabData;

        public Ustream(MainWindow mainWindow, string[] tabInfo)
        {
            InitializeComponent();
            parent = mainWindow;
            tabData = tabInfo;
        }

        private void login_Click(object sender, RoutedEventArgs e)
        {
        }

        private void logout_Click(object sender, RoutedEventArgs e)
        {
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            // Only the tab control is passed, so Generic.RemoveClick must work out which tab to
            // remove from it.
            Generic.RemoveClick(parent.tabControl);
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
