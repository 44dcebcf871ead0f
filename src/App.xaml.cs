using System.Windows;

namespace Scoreboard_Assistant {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
	}
}
