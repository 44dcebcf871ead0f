/*
 * Shows a wall clock, a stopwatch and a countdown, refreshed by a DispatcherTimer that ticks
 * `frequency` times per second. The constructor loads per-tab field settings and saved format
 * strings from input\<tab>\timer.xml, then starts the tick. Each tick redraws the three labels,
 * and while saving is toggled on, each wrap of `counter` to 0 passes getList output to
 * Generic.OutputXml and OutputWss. data_Export writes the formats back, either on demand or on
 * window closing when auto backup is checked. The shared `counter` drives both the save icon's
 * rotation and the countdown's overrun flashing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;

namespace Scoreboard_Assistant
{
	/// <summary>
	/// Interaction logic for Timer.xaml
	/// </summary>
	public partial class Timer : UserControl, IGetList
	{
		private MainWindow parent;
		/// <summary>
		/// Index 2 is the tab name, used as the registered name prefix, the folder under input and
		/// the output key; index 3 holds the auto backup flag as "true" or "false".
		/// </summary>
		private string[] tabData;
		private bool write;
		/// <summary>
		/// `counter` runs 1..frequency and then wraps to 0, so one cycle is frequency+1 ticks (11
		/// at the default 10).
		/// </summary>
		private int counter; private int frequency = 10;
		private DispatcherTimer dispatch = new DispatcherTimer();
		private Stopwatch watchCounter = new Stopwatch();
		private Stopwatch cdownCounter = new Stopwatch();
		private TimeSpan cdownFrom;
		/// <summary>
		/// Last computed remaining time, negative once the countdown has passed zero; getList reads
		/// it.
		/// </summary>
		private TimeSpan cdownLeft;
		/// <summary>
		/// One settings dictionary per output key; defaults_Click chooses which one to edit by the
		/// menu item's Tag.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>()
		{ { "clock", new Dictionary<string, string>() },
		  { "watch", new Dictionary<string, string>() },
		  { "cdown", new Dictionary<string, string>() } };

		public Timer( MainWindow mainWindow, string[] tabInfo )
		{
			InitializeComponent();

			// First Load
			parent = mainWindow;
			tabData = tabInfo;

			// RegisterName throws if the name is already registered in the parent's namescope, so
			// tab names must be unique.
			parent.RegisterName( tabData[2] + "_control", this );

			// Exceptions Here
			autoBackup.IsChecked = ( tabData[3] == "true" ) ? true : false;

			// Custom Defaults Check
			Generic.ImportField( tabData[2], "clock", fields["clock"], null, label_clock );
			Generic.ImportField( tabData[2], "watch", fields["watch"], null, label_watch );
			Generic.ImportField( tabData[2], "cdown", fields["cdown"], null, label_cdown );

			// Any load or parse failure is ignored; format boxes set before the failure keep their
			// new text and the rest keep their XAML values.
			try
			{
				// Check for Saved File
				XmlDocument import = new XmlDocument();
				import.Load( "input\\" + tabData[2] + "\\timer.xml" );

				clockFormat.Text = Generic.getNodeText( import, "timer/clockFormat", "HH:mm:ss" );
				watchFormat.Text = Generic.getNodeText( import, "timer/watchFormat", "hh\\:mm\\:ss" );
				cdownFormat.Text = Generic.getNodeText( import, "timer/cdownFormat", "hh\\:mm\\:ss" );
				cdownPreset.Text = Generic.getNodeText( import, "timer/cdownPreset", "00:30:00" );
			}
			catch( Exception ) { }

			// Configure Timer Update DispatcherTimer
			dispatch.Interval = TimeSpan.FromMilliseconds( 1000 / frequency );
			// The interval above uses integer division, so 10 per second gives 100 ms and 3 gives
			// 333 ms.
			dispatch.Tick += new EventHandler( updateTimer );
			dispatch.Start();
		}

		public List<string[]> getList()
		{
			List<string[]> data = new List<string[]>();

			// Each value is the display text, " || ", then whole seconds truncated toward zero:
			// seconds since 1970-01-01 computed from local time rather than UTC, stopwatch elapsed
			// seconds, and countdown seconds left (90.7 gives 90; -1.5 gives -1).
			Generic.OutputData( data, tabData[2], "clock", clock.Text + " || " + (int) DateTime.Now.Subtract( new DateTime( 1970, 1, 1 ) ).TotalSeconds, fields["clock"] );
			Generic.OutputData( data, tabData[2], "watch", watch.Text + " || " + (int) watchCounter.Elapsed.TotalSeconds, fields["watch"] );
			Generic.OutputData( data, tabData[2], "cdown", cdown.Text + " || " + (int) cdownLeft.TotalSeconds, fields["cdown"] );
			data.Add( new string[] { "visible", (visible.IsChecked ? "true" : "false" ) } );

			return data;
		}

		#region Menu Override

		private void save_Click( object sender, RoutedEventArgs e )
		{
			// Resetting `counter` makes the first write come only after a full cycle of ticks.
			write = !( write );
			counter = 0;
		}

		private void remove_Click( object sender, RoutedEventArgs e )
		{
			// The tick is stopped only if the tab was actually removed, so no output is written
			// for a closed tab.
			if( Generic.RemoveClick( parent.tabControl ) )
			{
				this.dispatch.Stop();
				this.dispatch = null;
			}
		}

		private void defaults_Click( object sender, RoutedEventArgs e )
		{
			MenuItem item = (MenuItem) sender;
			FieldEdit editor = new FieldEdit( item.Header.ToString(), fields[item.Tag.ToString()] );
			editor.Owner = parent;

			// The chosen set is replaced only when the dialog returns true; cancelling keeps the
			// old settings.
			if( editor.ShowDialog() == true )
			{
				fields[item.Tag.ToString()] = editor.field;
			}
		}

		private void auto_Checked( object sender, RoutedEventArgs e )
		{
			if( autoBackup.IsChecked )
			{
				// Export then also runs when the main window closes. Removing a newly built
				// delegate still works because delegate equality compares target and method.
				parent.Closing += new System.ComponentModel.CancelEventHandler( data_Closing );
				tabData[3] = "true";
			}
			else
			{
				parent.Closing -= new System.ComponentModel.CancelEventHandler( data_Closing );
				tabData[3] = "false";
			}

			// The updated flag array is stored back on the TabItem's Tag.
			object tab = parent.FindName( tabData[2] );
			if( tab is TabItem )
			{
				( (TabItem) tab ).Tag = tabData;
			}
		}

		private void data_Click( object sender, RoutedEventArgs e )
		{
			data_Export();
		}

		private void data_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			data_Export();
		}

		/// <summary>
		/// Field settings are exported first; a failure writing the config shows a message but does
		/// not undo the field exports.
		/// </summary>
		private void data_Export()
		{
			Generic.ExportField( tabData[2], "clock", fields["clock"] );
			Generic.ExportField( tabData[2], "watch", fields["watch"] );
			Generic.ExportField( tabData[2], "cdown", fields["cdown"] );

			// Export Config
			try
			{
				if( !Directory.Exists( "input\\" + tabData[2] ) )
				{
					Directory.CreateDirectory( "input\\" + tabData[2] );
				}

				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = ( "\t" );

				// Creates or overwrites the file; element names match the XPaths read in the
				// constructor.
				using( XmlWriter writer = XmlWriter.Create( "input\\" + tabData[2] + "\\timer.xml", settings ) )
				{
					writer.WriteStartDocument();
					writer.WriteStartElement( "timer" );

					writer.WriteElementString( "clockFormat", clockFormat.Text );
					writer.WriteElementString( "watchFormat", watchFormat.Text );
					writer.WriteElementString( "cdownFormat", cdownFormat.Text );
					writer.WriteElementString( "cdownPreset", cdownPreset.Text );

					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			}
			catch( Exception ) { MessageBox.Show( "Unable to write config. Check file/directory permissions." ); }
		}

		#endregion

		#region Graphics Thread

		private void updateTimer( object sender, EventArgs e )
		{
			// Frames of current second
			counter = ( counter >= frequency ) ? 0 : counter + 1;

			clockUpdate();
			watchUpdate();
			cdownUpdate();

			if( write )
			{
				// Spins the save icon one step per tick, 36 degrees each at frequency 10.
				saveImage.RenderTransform = new RotateTransform( counter * ( 360.0 / frequency ) );
				if( counter == 0 )
				{
					// New Second
					List<string[]> data = getList();
					Generic.OutputXml( data, tabData[2], null );
					Generic.OutputWss( data, tabData[2] );
				}
			}
		}

		#endregion

		#region Frequency Control

		private void frequency_Checked( object sender, RoutedEventArgs e )
		{
			var item = sender as RadioButton;
			// The Tag must parse as a positive integer, since 0 would throw on the division below.
			frequency = int.Parse( item.Tag.ToString() );

			dispatch.Interval = TimeSpan.FromMilliseconds( 1000 / frequency );
			counter = 0;
		}

		#endregion

		#region Clock Control Functions

		private void clockUpdate()
		{
			// An invalid DateTime format throws, and the label shows "Bad Format" on every tick
			// until the format is corrected.
			try { clock.Text = DateTime.Now.ToString( clockFormat.Text ); }
			catch( Exception ) { clock.Text = "Bad Format"; }
		}

		#endregion

		#region Watch Control Functions

		private void watchStart_Click( object sender, RoutedEventArgs e )
		{
			// The button toggles: it starts only from the idle state (stopped and pause disabled),
			// and from running or paused it stops and clears.
			if( !watchCounter.IsRunning && !watchPause.IsEnabled ) { watchEnable(); }
			else { watchDisable(); }
		}

		private void watchReset_Click( object sender, RoutedEventArgs e )
		{
			// When paused or idle, Reset clears everything; when running, it restarts from zero
			// and keeps running.
			if( !watchCounter.IsRunning ) { watchDisable(); }
			else { watchCounter.Restart(); watchUpdate( bypass: true ); }
		}

		private void watchPause_Click( object sender, RoutedEventArgs e )
		{
			// The icon shows the action the button will take next.
			if( watchCounter.IsRunning )
			{ watchCounter.Stop(); watchPauseImage.Source = new BitmapImage( new Uri( "images\\play.png", UriKind.Relative ) ); }
			else { watchCounter.Start(); watchPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) ); }
		}

		private void watchEnable()
		{
			watchReset.IsEnabled = true;
			watchPause.IsEnabled = true;
			watchStart.Content = "Stop";
			// The bypass redraw shows zero before the stopwatch starts.
			watchUpdate( bypass: true );
			watchCounter.Start();
			watchPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) );
		}

		private void watchDisable()
		{
			watchReset.IsEnabled = false;
			watchPause.IsEnabled = false;
			watchStart.Content = "Start";
			watchCounter.Reset();
			watchUpdate( bypass: true );
			watchPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) );
		}

		/// <summary>
		/// `bypass` forces a redraw while stopped, such as after a reset.
		/// </summary>
		private void watchUpdate( bool bypass = false )
		{
			if( watchCounter.IsRunning || bypass )
			{
				// TimeSpan custom formats need escaped colons, as in the default hh\:mm\:ss.
				try { watch.Text = watchCounter.Elapsed.ToString( watchFormat.Text ); }
				catch( Exception ) { watch.Text = "Bad Format"; }
			}
		}

		#endregion

		#region Countdown Control Functions

		private void cdownStart_Click( object sender, RoutedEventArgs e )
		{
			if( !cdownCounter.IsRunning && !cdownPause.IsEnabled )
			{
				try
				{
					// Check time. If throws exception, leave
					cdownFrom = TimeSpan.Parse( cdownPreset.Text );

					cdownEnable();
				}
				catch ( Exception ex ) { MessageBox.Show( "Could not calculate time from string:\n" + ex.Message ); }
			}
			else { cdownDisable(); }
		}

		private void cdownReset_Click( object sender, RoutedEventArgs e )
		{
			if( !cdownCounter.IsRunning ) { cdownDisable(); }
			else { cdownCounter.Restart(); cdownUpdate( bypass: true ); }
		}

		private void cdownPause_Click( object sender, RoutedEventArgs e )
		{
			if( cdownCounter.IsRunning )
			{ cdownCounter.Stop(); cdownPauseImage.Source = new BitmapImage( new Uri( "images\\play.png", UriKind.Relative ) ); }
			else { cdownCounter.Start(); cdownPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) ); }
		}

		private void cdownEnable()
		{
			cdownReset.IsEnabled = true;
			cdownPause.IsEnabled = true;
			cdownStart.Content = "Stop";
			cdownUpdate( bypass: true );
			cdownCounter.Start();
			// The preset box is hidden while running and shown again by cdownDisable.
			cdownPreset.Visibility = Visibility.Hidden;
			cdownPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) );
		}

		private void cdownDisable()
		{
			cdownReset.IsEnabled = false;
			cdownPause.IsEnabled = false;
			cdownStart.Content = "Start";
			cdownCounter.Reset();
			cdownUpdate( bypass: true );
			cdownPreset.Visibility = Visibility.Visible;
			cdownPauseImage.Source = new BitmapImage( new Uri( "images\\pause.png", UriKind.Relative ) );
		}

		private void cdownUpdate( bool bypass = false )
		{
			if( cdownCounter.IsRunning || bypass )
			{

				try
				{
					// A 30-minute preset after 31 minutes gives -1 minute. TimeSpan custom formats
					// print no sign, so the minus is added below.
					cdownLeft = cdownFrom - cdownCounter.Elapsed;
					cdown.Text = cdownLeft.ToString( cdownFormat.Text );

					if( cdownLeft < TimeSpan.Zero )
					{
						cdown.Text = "-" + cdown.Text;
						// Flashes during the overrun: at frequency 10, counter values 5..10 show
						// red on white text, and 0..4 show gray on black. A paused countdown is
						// not redrawn, so the flashing freezes.
						cdownRect.Fill = ( counter >= frequency * 0.5 ) ? Brushes.Red : Brushes.LightGray;
						cdown.Foreground = ( counter >= frequency * 0.5 ) ? Brushes.White : Brushes.Black;
					}
					else
					{
						cdownRect.Fill = Brushes.LightGray;
						cdown.Foreground = Brushes.Black;
					}
				}
				catch( Exception ) { cdown.Text = "Bad Format"; }
			}
		}

		#endregion

		#region On Resized

		/// <summary>
		/// Caps each label at its container's current width.
		/// </summary>
		private void UserControl_SizeChanged( object sender, SizeChangedEventArgs e )
		{
			clock.MaxWidth = clockView.ActualWidth;
			watch.MaxWidth = watchView.ActualWidth;
			cdown.MaxWidth = cdownView.ActualWidth;
		}

		#endregion
	}
}
