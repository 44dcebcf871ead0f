using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace Scoreboard_Assistant {
	/// <summary>
	/// Logic for AddTab window.
	/// </summary>
	public partial class AddTab : Window {
		private MainWindow parent;
		public AddTab(MainWindow mainWindow, String head) {
			InitializeComponent();
			parent = mainWindow;
			label.Content = "Add \"" + head + "\" Tab";
		}

		private void save_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}

		private void head_KeyUp(object sender, KeyEventArgs e) {
			// The regex strips leading digits and symbols and every other non-word character, so
			// "#2 Player Score!" becomes "playerscore"; the result is used as a WPF element name,
			// which cannot start with a digit.
			name_text.Text = Regex.Replace(head_text.Text, @"^[\W\d]+|\W+", "").ToLower();
			save.IsEnabled = name_text.Text != "";
		}

		private void name_KeyUp(object sender, KeyEventArgs e) {
			name_text.Text = Regex.Replace(name_text.Text, @"^[\W\d]+|\W+", "").ToLower();
			// Rewriting Text moves the caret to the start, so it is put back at the end to keep
			// typing natural.
			name_text.CaretIndex = name_text.Text.Length;
			save.IsEnabled = name_text.Text != "";
		}

		public String head {
			get { return head_text.Text; }
		}

		public String name {
			get { return name_text.Text; }
		}
	}
}
