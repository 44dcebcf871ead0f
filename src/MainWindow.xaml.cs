/*
 * Builds the main window from config.xml and writes it back when the window closes. The
 * constructor restores the window position from user settings, copies the settings section into
 * the checkboxes and the static fields on Generic, and rebuilds each saved tab through
 * process_addTab. Every tab carries a four-string tag (head, type, name, auto); config_Save writes
 * that tag back out in the same shape, so tag order and config layout must stay in step. When
 * enabled, a WebSocket server answers a message naming a tab with that tab's getList data as JSON.
 */
using Fleck;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Scoreboard_Assistant {
	/// <summary>
	/// App logic for the primary window.
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// When true, MainWindow_Moved pulls the window flush to any work-area edge it comes within
		/// 20 units of.
		/// </summary>
		private bool snapto;
		public MainWindow() {
			InitializeComponent();
			// Height is not restored or saved, so the window takes its height from the XAML.
			Top = Scoreboard_Assistant.Properties.Settings.Default.Top;
			Left = Scoreboard_Assistant.Properties.Settings.Default.Left;
			Width = Scoreboard_Assistant.Properties.Settings.Default.Width;

			try {
				XmlDocument doc = new XmlDocument();
				// With no resolver, the loader fetches no external DTDs or entities named in the
				// file.
				doc.XmlResolver = null;
				doc.Load("config.xml");

				XmlNode set = doc.SelectSingleNode("/config/settings");
				// Convert.ToBoolean accepts "true"/"false" in any case, which matches the
				// "True"/"False" that config_Save writes; any other text throws and falls to the
				// catch below.
				config_EnableXml.IsChecked = Generic.enableXml = Convert.ToBoolean(Generic.getNodeText(set, "enableXml", "true"));
				// Going through the property rather than the field starts the WebSocket server
				// during startup when the setting is on.
				config_EnableWss.IsChecked = this.EnableWss = Convert.ToBoolean(Generic.getNodeText(set, "enableWss", "false"));
				config_OnTop.IsChecked = Topmost = Convert.ToBoolean(Generic.getNodeText(set, "ontop", "false"));
				config_SnapTo.IsChecked = snapto = Convert.ToBoolean(Generic.getNodeText(set, "snapto", "false"));
				Generic.prefix = Generic.getNodeText(set, "prefix", "Recording");
				Generic.versus = Generic.getNodeText(set, "versus", "VS");
				Generic.teams = Generic.getNodeText(set, "teams", "&");
				Generic.aorb = Generic.getNodeText(set, "aorb", "A");

				Title = "Scoreboard Assistant (" + Generic.prefix + ")";

				// Each item rebuilds one tab, and items are added in file order, so the saved
				// order is kept; a duplicate name is rejected by process_addTab with a message.
				foreach (XmlNode node in doc.SelectSingleNode("/config/tabs").SelectNodes("item")) {
					string node_head = Generic.getNodeText(node, "head", "");
					string node_type = Generic.getNodeAttr(node, "type", "");
					string node_name = Generic.getNodeAttr(node, "name", "");
					string node_auto = Generic.getNodeAttr(node, "auto", "");
					process_addTab(node_head, node_type, node_name, node_auto);
				}
				// process_addTab selects each new tab, so without this the last loaded tab would
				// be selected.
				tabControl.SelectedIndex = 0;

			} catch(Exception) {
				// Any failure, from a missing file to a bad boolean, lands here; tabs added before
				// the failure stay, and the defaults below replace whatever text settings were
				// read.
				MessageBox.Show("Unable to load configuration file.\nLaunching with generic scoreboard.", "Config Missing", MessageBoxButton.OK, MessageBoxImage.Warning);
				process_addTab("Scoreboard", "trophy2", "versus", "true");
				Generic.prefix = "Recording";
				Generic.versus = "VS";
				Generic.teams = "&";
				Generic.aorb = "A";
			}
		}

		private void MainWindow_Closing(object sender, CancelEventArgs e) {
			config_Save("config.xml");
			// RestoreBounds holds the normal-state bounds, so a maximized or minimized window
			// still stores a usable position.
			Scoreboard_Assistant.Properties.Settings.Default.Top = this.RestoreBounds.Top;
			Scoreboard_Assistant.Properties.Settings.Default.Left = this.RestoreBounds.Left;
			Scoreboard_Assistant.Properties.Settings.Default.Width = this.RestoreBounds.Width;
			Scoreboard_Assistant.Properties.Settings.Default.Save();
		}

		private void MainWindow_Moved(object sender, EventArgs e) {
			if(snapto) {
				double snap = 20.0;
				double width = System.Windows.SystemParameters.WorkArea.Width;
				double height = System.Windows.SystemParameters.WorkArea.Height;
				double myw = this.ActualWidth;
				double myh = this.ActualHeight;
				string product;
				using(Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion")) {
					product = (string)key.GetValue("ProductName");
				}
				// On Windows 10 the window is treated as 7 units smaller and its left edge snaps
				// to -7; for example, with a 1920-wide work area and a 400-wide window, Left past
				// 1507 snaps to 1527 instead of 1520.
				if(product.StartsWith("Windows 10")) {
					myw -= 7.0;
					myh -= 7.0;
					if(this.Left < snap) {
						this.Left = -7.0;
					}
				} else if(this.Left < snap) {
					this.Left = 0.0;
				}
				if(this.Top < snap) {
					this.Top = 0.0;
				}
				// Right and bottom snaps place the window's far edge on the work-area edge, e.g.
				// width 1920, window 400: any Left above 1500 becomes 1520.
				if(this.Left > width - myw - snap) {
					this.Left = width - myw;
				}
				if(this.Top > height - myh - snap) {
					this.Top = height - myh;
				}
			}
		}

		/// <summary>
		/// Starts a drag only while the left button is down, passing the tab itself as the drag
		/// data so TabItem_Drop can read it back by type.
		/// </summary>
		private void TabItem_Drag(object sender, MouseEventArgs e) {
			TabItem tabItem = e.Source as TabItem;
			if(tabItem == null) { return; }
			if(Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed) {
				// DoDragDrop blocks until the drop finishes, so TabItem_Drop runs before this
				// returns.
				DragDrop.DoDragDrop(tabItem, tabItem, DragDropEffects.All);
			}
		}

		/// <summary>
		/// Swaps the dragged tab with the one dropped on and selects the dragged tab at its new
		/// place.
		/// </summary>
		private void TabItem_Drop(object sender, DragEventArgs e) {
			TabItem tabItemTarget = TabItem_Target(e.OriginalSource);
			if(tabItemTarget != null) {
				TabItem tabItemSource = e.Data.GetData(typeof(TabItem)) as TabItem;
				if(!tabItemTarget.Equals(tabItemSource)) {
					// Both indices are taken before any removal; the remove-then-insert pairs then
					// swap positions, e.g. [A,B,C] with A dropped on C gives [B,C,A], then
					// [C,B,A].
					int sourceIndex = tabControl.Items.IndexOf(tabItemSource);
					int targetIndex = tabControl.Items.IndexOf(tabItemTarget);
					tabControl.Items.Remove(tabItemSource);
					tabControl.Items.Insert(targetIndex, tabItemSource);
					tabControl.Items.Remove(tabItemTarget);
					tabControl.Items.Insert(sourceIndex, tabItemTarget);
					tabControl.SelectedIndex = targetIndex;
				}
			}
		}

		/// <summary>
		/// The drop's original source is usually an element inside the header, such as the image or
		/// text, so the visual tree is climbed until a TabItem is found; null means the drop missed
		/// every tab.
		/// </summary>
		private TabItem TabItem_Target(object originalSource) {
			DependencyObject src = originalSource as DependencyObject;
			while(src != null) {
				TabItem tab = src as TabItem;
				if(tab != null) {
					return tab;
				}
				src = VisualTreeHelper.GetParent(src);
			}
			return null;
		}

		private void addButton_Click(object sender, RoutedEventArgs e) {
			// Opens the add menu as a popup anchored to the window.
			addMenu.PlacementTarget = this;
			addMenu.IsOpen = true;
		}

		private void addButton_item_Click(object sender, RoutedEventArgs e) {
			MenuItem mi = (MenuItem)sender;
			// The menu item's Tag supplies the type key used by process_addTab's switch, and its
			// Header becomes the dialog label.
			string mode = mi.Tag.ToString();
			AddTab AddTabWin = new AddTab(this, mi.Header.ToString());
			AddTabWin.Owner = this;
			if(AddTabWin.ShowDialog() == true) {
				// Tabs added from the menu always get auto set to "true".
				process_addTab(AddTabWin.head, mode, AddTabWin.name, "true");
			}
		}

		/// <summary>
		/// Backed by Generic.enableWss; setting true starts the server only if none is running, and
		/// setting false closes every client and disposes the server.
		/// </summary>
		public Boolean EnableWss {
			get {
				return Generic.enableWss;
			}
			set {
				if(value == true) {
					if(Generic.websocket == null) {
						try {
							Generic.wsclients = new List<IWebSocketConnection>();
							// Listens on every local interface at port 58341;
							// RestartAfterListenError lets the server restart its listener after a
							// listen error.
							Generic.websocket = new WebSocketServer("ws://0.0.0.0:58341");
							Generic.websocket.RestartAfterListenError = true;
							Generic.websocket.Start(socket => {
								// Clients join and leave on the server's threads, so the list is
								// changed and copied under its lock.
								socket.OnOpen = () => {
									lock(Generic.wsclients) { Generic.wsclients.Add(socket); }
								};
								socket.OnClose = () => {
									lock(Generic.wsclients) { Generic.wsclients.Remove(socket); }
								};
								socket.OnMessage = message => {
									// Fleck raises messages off the UI thread, so the tab lookup
									// and getList run through the Dispatcher.
									Dispatcher.Invoke(new Action(() => {
										foreach(TabItem tabitem in tabControl.Items) {
											// The message text must equal a tab's Name exactly; a
											// message matching no tab gets no reply.
											if (tabitem.Name == message) {
												List<String[]> list = ((IGetList)tabitem.Content).getList();
												// The time value is DateTime.Now in ticks, and tabID
												// echoes the tab name so a client can tell replies
												// apart.
												list.Add(new string[] { "time", DateTime.Now.Ticks.ToString() });
												list.Add(new string[] { "tabID", tabitem.Name });
												// Each string pair becomes one JSON property from
												// p[0] to p[1]; ToDictionary throws on a repeated
												// key, so getList must not return "time" or "tabID"
												// itself.
												socket.Send(JsonConvert.SerializeObject(list.ToDictionary(p => p[0], p => p[1])));
											}
										}
									}));
								};
							});
						} catch(Exception e) {
							MessageBox.Show(e.Message);
						}
					}
				} else {
					if(Generic.websocket != null) {
						List<IWebSocketConnection> clients;
						// Close fires OnClose, which removes from the same list, so the loop runs
						// over a copy taken under the lock.
						lock(Generic.wsclients) { clients = Generic.wsclients.ToList(); }
						foreach(IWebSocketConnection con in clients) {
							con.Close();
						}
						// Clearing after closing covers any client whose OnClose had not removed
						// it yet.
						lock(Generic.wsclients) { Generic.wsclients.Clear(); }
						Generic.websocket.Dispose();
						Generic.websocket = null;
					}
				}
				Generic.enableWss = value;
			}
		}

		/// <summary>
		/// Creates and registers one tab, building its header and choosing its content control from
		/// type; an unrecognised type leaves the tab with no content.
		/// </summary>
		private void process_addTab(String head, String type, String name, String auto) {
			foreach(TabItem tab in tabControl.Items) {
				// Tab names must be unique because they are registered with RegisterName and are
				// the key WebSocket clients send.
				if(tab.Name.ToString() == name) {
					MessageBox.Show("A tab with this name already exists!");
					return;
				}
			}
			// The tag is shared with the content control and read back by config_Save as head,
			// type, name, auto in that order.
			String[] tag = new String[] { head, type, name, auto };

			TabItem tabItem = new TabItem();
			tabItem.Tag = tag;
			tabItem.Name = name;
			tabItem.IsSelected = true;
			// RegisterName throws on a name that is not a valid element name, which is why AddTab
			// strips leading digits and non-word characters.
			this.RegisterName(tabItem.Name, tabItem);

			StackPanel header = new StackPanel();
			header.Orientation = Orientation.Horizontal;
			TextBlock extraInfo = new TextBlock();
			extraInfo.Name = name + "_extra";
			// The header icon is loaded from images/ next to the program, named after the type,
			// e.g. images/trophy2.png.
			header.Children.Add(new Image {
				Source = new BitmapImage(new Uri("images/" + type + ".png", UriKind.Relative)),
				Margin = new Thickness(0, 0, 5, 0),
				Height = 10
			});
			header.Children.Add(new TextBlock {
				Text = head
			});
			header.Children.Add(extraInfo);
			// The "_extra" text block is registered by name so it can be found by name later.
			this.RegisterName(extraInfo.Name, extraInfo);
			tabItem.Header = header;
			switch(type) {
				case "trophy2":
					tabItem.Content = new Scoreboard2(this, tag);
					break;
				case "trophy2i":
					tabItem.Content = new Scoreboard2i(this, tag);
					break;
				case "trophy2ii":
					tabItem.Content = new Scoreboard2ii(this, tag);
					break;
				case "trophy2iii":
					tabItem.Content = new Scoreboard2iii(this, tag);
					break;
				case "trophy4":
					tabItem.Content = new Scoreboard4(this, tag);
					break;
				case "trophy4i":
					tabItem.Content = new Scoreboard4i(this, tag);
					break;
				case "trophy4ii":
					tabItem.Content = new Scoreboard4ii(this, tag);
					break;
				case "text":
					tabItem.Content = new TextFields(this, tag);
					break;
				case "talk":
					tabItem.Content = new LowerThirds(this, tag);
					break;
				case "image4":
					tabItem.Content = new ImageSelect4(this, tag);
					break;
				case "image8":
					tabItem.Content = new ImageSelect8(this, tag);
					break;
				case "counter":
					tabItem.Content = new Counter(this, tag);
					break;
				case "timer":
					tabItem.Content = new Timer(this, tag);
					break;
				case "music":
					tabItem.Content = new Music(this, tag);
					break;
				case "monitor":
					tabItem.Content = new Monitor(this, tag);
					break;
				case "beam":
					tabItem.Content = new Beam(this, tag);
					break;
				case "hitbox":
					tabItem.Content = new Hitbox(this, tag);
					break;
				case "twitch":
					tabItem.Content = new Twitch(this, tag);
					break;
				case "youtube":
					tabItem.Content = new YouTube(this, tag);
					break;
				case "challonge":
					tabItem.Content = new Challonge(this, tag);
					break;
				case "twitter":
					tabItem.Content = new Twitter(this, tag);
					break;
				case "riotlol":
					tabItem.Content = new RiotLoL(this, tag);
					break;
			}
			tabControl.Items.Add(tabItem);
		}

		private void copyText_Click(object sender, RoutedEventArgs e) {
			// The dialog gets the four current caption strings and, on OK, all four are replaced
			// and the title is refreshed with the new prefix.
			CopyEdit window = new CopyEdit(Generic.prefix, Generic.versus, Generic.teams, Generic.aorb);
			window.Owner = this;
			if(window.ShowDialog() == true) {
				Generic.prefix = window.pre;
				Generic.versus = window.vrs;
				Generic.teams = window.tms;
				Generic.aorb = window.aob;
				this.Title = "Scoreboard Assistant (" + Generic.prefix + ")";
			}
		}

		private void config_Click(object sender, RoutedEventArgs e) {
			// Each click reapplies all four options from the menu checkboxes; the EnableWss setter
			// does nothing extra when asked to start a server that is already running.
			Generic.enableXml = config_EnableXml.IsChecked;
			this.EnableWss = config_EnableWss.IsChecked;
			this.Topmost = config_OnTop.IsChecked;
			snapto = config_SnapTo.IsChecked;
		}

		/// <summary>
		/// Writes settings then tabs in the layout the constructor reads, so a saved file
		/// round-trips; booleans are written as "True" or "False".
		/// </summary>
		private void config_Save(String file) {
			try {
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";

				using(XmlWriter writer = XmlWriter.Create(file, settings)) {
					writer.WriteStartDocument();
					writer.WriteStartElement("config");
					writer.WriteStartElement("settings");
					writer.WriteElementString("enableXml", Generic.enableXml.ToString());
					writer.WriteElementString("enableWss", Generic.enableWss.ToString());
					writer.WriteElementString("ontop", this.Topmost.ToString());
					writer.WriteElementString("snapto", snapto.ToString());
					writer.WriteElementString("prefix", Generic.prefix);
					writer.WriteElementString("versus", Generic.versus);
					writer.WriteElementString("teams", Generic.teams);
					writer.WriteElementString("aorb", Generic.aorb);
					writer.WriteEndElement();
					writer.WriteStartElement("tabs");
					foreach(TabItem tabitem in tabControl.Items) {
						writer.WriteStartElement("item");
						// The tag indices here must match the array built in process_addTab.
						String[] tag = tabitem.Tag as String[];
						writer.WriteAttributeString("type", tag[1].ToString());
						writer.WriteAttributeString("name", tag[2].ToString());
						writer.WriteAttributeString("auto", tag[3].ToString());
						writer.WriteElementString("head", tag[0].ToString());
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}
			} catch(Exception e) {
				MessageBox.Show(e.Message);
				MessageBox.Show("Unable to write config. Check file/directory permissions.");
			}
		}

		/// <summary>
		/// Exports the current state through the same writer used on close, to a file the user
		/// picks.
		/// </summary>
		private void config_Export(object sender, RoutedEventArgs e) {
			Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
			dialog.OverwritePrompt = true;
			dialog.AddExtension = true;
			dialog.DefaultExt = "xml";
			dialog.Filter = "XML Files(*.xml)|*.xml";
			if(dialog.ShowDialog() == true) {
				config_Save(dialog.FileName);
			}
		}

		private void config_Import(object sender, RoutedEventArgs e) {
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = "XML Files(*.xml)|*.xml";
			if(dialog.ShowDialog() == true) {
				try {
					// The imported file overwrites config.xml, and a fresh instance is launched to
					// load it.
					File.Copy(dialog.FileName, "config.xml", true);
					Process.Start(Application.ResourceAssembly.Location);
					// Killing skips the Closing handler, which would otherwise save the current
					// state over the file just imported.
					Process.GetCurrentProcess().Kill();
				}catch(Exception) {
					MessageBox.Show("Unable to write config. Check file/directory permissions.");
				}
			}
		}

		/// <summary>
		/// Shows the About window modally over this one.
		/// </summary>
		private void about_Click(object sender, RoutedEventArgs e) {
			About aboutWin = new About();
			aboutWin.Owner = this;
			aboutWin.ShowDialog();
		}
	}
}
