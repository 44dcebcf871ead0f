/*
 * Samples Windows performance counters for CPU, memory, one chosen logical disk and one chosen
 * network adapter, and shows the values in labels. A 100 ms DispatcherTimer drives the work:
 * updateTimer steps a shared counter from 0 to 10 and wraps, and each time it returns to 0 it
 * reads every counter and refreshes the labels. The save button toggles continuous output, during
 * which the same wrap also sends getList's rows to the XML and WSS writers while an icon turns.
 * formatByteSize and formatCounterString produce the text for both the labels and the output.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;

namespace Scoreboard_Assistant {
    public partial class Monitor : UserControl, IGetList {
        private MainWindow parent;
        private String[] tabData;

        /// <summary>
        /// Set by the save button; while true, each sample is also written out.
        /// </summary>
        private bool write;
        /// <summary>
        /// Shared by sampling, output and the icon rotation; it runs 0 to 10, so one cycle is 11
        /// ticks.
        /// </summary>
        private int counter;

        /// <summary>
        /// Set to null once the tab is removed, so nothing may use it after remove_Click succeeds.
        /// </summary>
        private DispatcherTimer dispatch = new DispatcherTimer();

        /// <summary>
        /// Last sampled values, kept so getList can report them between samples; the disk free
        /// value is stored in bytes, not megabytes.
        /// </summary>
        private Double cpuUseCurrent;
        private Double ramPctCurrent;
        private Double ramUseCurrent;
        private Double ramAvlCurrent;
        private Double hddFreCurrent;
        private Double hddWrtCurrent;
        private Double netSndCurrent;
        private Double netRcvCurrent;

        /// <summary>
        /// Highest send and receive rates seen on the current adapter.
        /// </summary>
        private Double netSndRecord;
        private Double netRcvRecord;

        /// <summary>
        /// The disk and network counters start without an instance name; the selection handlers set
        /// the drive or adapter.
        /// </summary>
        private PerformanceCounter cpuUseCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        private PerformanceCounter ramPctCounter = new PerformanceCounter("Memory", "% Committed Bytes In Use");
        private PerformanceCounter ramUseCounter = new PerformanceCounter("Memory", "Committed Bytes");
        private PerformanceCounter ramAvlCounter = new PerformanceCounter("Memory", "Available Bytes");
        private PerformanceCounter hddFreCounter = new PerformanceCounter("LogicalDisk", "Free Megabytes");
        private PerformanceCounter hddWrtCounter = new PerformanceCounter("LogicalDisk", "Disk Write Bytes/sec");
        private PerformanceCounter netSndCounter = new PerformanceCounter("Network Interface", "Bytes Sent/sec");
        private PerformanceCounter netRcvCounter = new PerformanceCounter("Network Interface", "Bytes Received/sec");

        /// <summary>
        /// Per-output settings under the keys used for export; edited in defaults_Click and saved
        /// by data_Export.
        /// </summary>
        private Dictionary<String, Dictionary<String, String>> fields = new Dictionary<String, Dictionary<String, String>>() {
            {"cpuusage", new Dictionary<String, String>()},
            {"ramusage", new Dictionary<String, String>()},
            {"ramfree", new Dictionary<String, String>()},
            {"diskfree", new Dictionary<String, String>()},
            {"diskwrite", new Dictionary<String, String>()},
            {"netsend", new Dictionary<String, String>()},
            {"netreceive", new Dictionary<String, String>()},
        };

        public Monitor(MainWindow mainWindow, string[] tabInfo) {
            InitializeComponent();

            parent = mainWindow;
            tabData = tabInfo;
            parent.RegisterName(tabData[2] + "_control", this);

            autoBackup.IsChecked = tabData[3] == "true";

            Generic.ImportField(tabData[2], "cpuusage", fields["cpuusage"]);
            Generic.ImportField(tabData[2], "ramusage", fields["ramusage"]);
            Generic.ImportField(tabData[2], "ramfree", fields["ramfree"]);
            Generic.ImportField(tabData[2], "diskfree", fields["diskfree"]);
            Generic.ImportField(tabData[2], "diskwrite", fields["diskwrite"]);
            Generic.ImportField(tabData[2], "netsend", fields["netsend"]);
            Generic.ImportField(tabData[2], "netreceive", fields["netreceive"]);

            PerformanceCounterCategory netCategory = new PerformanceCounterCategory("Network Interface");
            // Fills the pickers with the instance names the system reports and selects the first
            // one.
            netAdapters.ItemsSource = netCategory.GetInstanceNames();
            netAdapters.SelectedIndex = 0;

            PerformanceCounterCategory hddCategory = new PerformanceCounterCategory("LogicalDisk");
            hddDrives.ItemsSource = hddCategory.GetInstanceNames();
            hddDrives.SelectedIndex = 0;

            // With sampling once every 11 ticks, values refresh about every 1.1 s.
            dispatch.Interval = TimeSpan.FromMilliseconds(100);
            dispatch.Tick += updateTimer;
            dispatch.Start();
        }

        /// <summary>
        /// Pairs current and record values with " || " for the memory and network rows; ramfree is
        /// 100 minus the committed percentage, e.g. 62.5 becomes 37.5, alongside available bytes.
        /// Rows come from the last sample, so they can be up to one cycle old.
        /// </summary>
        public List<String[]> getList() {
            List<String[]> data = new List<string[]>();

            Generic.OutputData(data, tabData[2], "cpuusage", formatCounterString(cpuUseCurrent), fields["cpuusage"]);
            Generic.OutputData(data, tabData[2], "ramusage", formatCounterString(ramPctCurrent) + " || " + formatByteSize(ramUseCurrent), fields["ramusage"]);
            Generic.OutputData(data, tabData[2], "ramfree", formatCounterString(100 - ramPctCurrent) + " || " + formatByteSize(ramAvlCurrent), fields["ramfree"]);
            Generic.OutputData(data, tabData[2], "diskfree", formatByteSize(hddFreCurrent), fields["diskfree"]);
            Generic.OutputData(data, tabData[2], "diskwrite", formatByteSize(hddWrtCurrent), fields["diskwrite"]);
            Generic.OutputData(data, tabData[2], "netsend", formatByteSize(netSndCurrent, true) + " || " + formatByteSize(netSndRecord, true), fields["netsend"]);
            Generic.OutputData(data, tabData[2], "netreceive", formatByteSize(netRcvCurrent, true) + " || " + formatByteSize(netRcvRecord, true), fields["netreceive"]);
            data.Add(new String[] { "visible", visible.IsChecked ? "true" : "false" });

            return data;
        }

        private void save_Click(object sender, RoutedEventArgs e) {
            // Resetting counter means the first write comes after a full cycle, because the next
            // tick moves it to 1.
            write = !write;
            counter = 0;
        }

        private void remove_Click(object sender, RoutedEventArgs e) {
            // The timer stops only if the tab was actually removed.
            if (Generic.RemoveClick(parent.tabControl)) {
                dispatch.Stop();
                dispatch = null;
            }
        }

        private void defaults_Click(object sender, RoutedEventArgs e) {
            MenuItem item = (MenuItem)sender;
            // The menu item's Tag must be one of the field keys, or the lookup throws; only an
            // accepted dialog replaces the settings.
            FieldEdit fieldsDialog = new FieldEdit(item.Header.ToString(), fields[item.Tag.ToString()]);
            fieldsDialog.Owner = parent;
            if (fieldsDialog.ShowDialog() == true) {
                fields[item.Tag.ToString()] = fieldsDialog.field;
            }
        }

        private void auto_Checked(object sender, RoutedEventArgs e) {
            // Adds or removes data_Closing on the main window's Closing event and records the flag
            // in tabData[3], then stores tabData on the matching tab item.
            if (autoBackup.IsChecked) {
                parent.Closing += new CancelEventHandler(data_Closing);
                tabData[3] = "true";
            } else {
                parent.Closing -= new CancelEventHandler(data_Closing);
                tabData[3] = "false";
            }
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

        private void data_Export() {
            Generic.ExportField(tabData[2], "cpuusage", fields["cpuusage"]);
            Generic.ExportField(tabData[2], "ramusage", fields["ramusage"]);
            Generic.ExportField(tabData[2], "ramfree", fields["ramfree"]);
            Generic.ExportField(tabData[2], "diskfree", fields["diskfree"]);
            Generic.ExportField(tabData[2], "diskwrite", fields["diskwrite"]);
            Generic.ExportField(tabData[2], "netsend", fields["netsend"]);
            Generic.ExportField(tabData[2], "netreceive", fields["netreceive"]);
        }

        private void updateTimer(object sender, EventArgs e) {
            // The sequence runs 0, 1, ... 10, then back to 0, so counter is 0 once every 11 ticks.
            counter = (counter >= 10) ? 0 : counter + 1;

            if (counter == 0) {
                // Rate counters such as bytes per second need two readings, so the first NextValue
                // call returns 0; later calls give the rate since the previous call, about 1.1 s
                // earlier.
                cpuUseCurrent = cpuUseCounter.NextValue();
                ramPctCurrent = ramPctCounter.NextValue();
                ramUseCurrent = ramUseCounter.NextValue();
                ramAvlCurrent = ramAvlCounter.NextValue();
                // The counter reports megabytes; multiplying by 1048576 gives bytes for
                // formatByteSize, e.g. 2048 MB becomes 2147483648 bytes, shown as "2.0 GB".
                hddFreCurrent = hddFreCounter.NextValue() * 1048576;
                hddWrtCurrent = hddWrtCounter.NextValue();
                netSndCurrent = netSndCounter.NextValue();
                netRcvCurrent = netRcvCounter.NextValue();

                // Records only grow until the adapter changes.
                if (netSndCurrent > netSndRecord) {
                    netSndRecord = netSndCurrent;
                }

                if (netRcvCurrent > netRcvRecord) {
                    netRcvRecord = netRcvCurrent;
                }

                cpuUseText.Content = formatCounterString(cpuUseCurrent) + "%";
                ramUseText.Content = formatCounterString(ramPctCurrent) + "% (" + formatByteSize(ramUseCurrent) + ")";
                ramAvlText.Content = formatCounterString(100 - ramPctCurrent) + "% (" + formatByteSize(ramAvlCurrent) + ")";
                hddFreText.Content = formatByteSize(hddFreCurrent);
                hddWrtText.Content = formatByteSize(hddWrtCurrent) + "/s";
                netSndText.Content = formatByteSize(netSndCurrent, true) + "/s (" + formatByteSize(netSndRecord, true) + ")";
                netRcvText.Content = formatByteSize(netRcvCurrent, true) + "/s (" + formatByteSize(netRcvRecord, true) + ")";
            }

            if (write) {
                // Counter times 36 turns the icon once per cycle, from 0 degrees at counter 0 to
                // 360 at counter 10.
                saveImage.RenderTransform = new RotateTransform(counter * 36);

                if (counter == 0) {
                    // Output runs on the same tick as sampling, so it carries the fresh values.
                    List<String[]> data = getList();
                    Generic.OutputXml(data, tabData[2]);
                    Generic.OutputWss(data, tabData[2]);
                }
            }
        }

        private void hddDrives_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Both disk counters follow the chosen drive.
            hddFreCounter.InstanceName = hddDrives.SelectedItem.ToString();
            hddWrtCounter.InstanceName = hddDrives.SelectedItem.ToString();
        }

        private void netAdapters_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Records belong to one adapter, so they are cleared before switching.
            netSndRecord = 0;
            netRcvRecord = 0;
            netSndCounter.InstanceName = netAdapters.SelectedItem.ToString();
            netRcvCounter.InstanceName = netAdapters.SelectedItem.ToString();
        }

        private string formatCounterString(Double counter) {
            // One decimal place with the current culture's group separators, e.g. 12345.67 becomes
            // 12,345.7 in an English culture.
            return string.Format("{0:n1}", counter);
        }

        /// <summary>
        /// Divides by 1024 while the value is at least 1000, so the shown number stays below 1000;
        /// e.g. 1,500,000 bytes gives 1464.8, then 1.4 with units[2], shown as "1.4 MB". Values
        /// from 1000 to 1023 become just under 1 of the next unit and print as 1.0.
        /// </summary>
        private string formatByteSize(Double bytes, bool bits = false) {
            string[] units = { "b", "kb", "mb", "gb", "tb", "pb" };
            int unitCount = 0;

            // Network rates arrive in bytes; bits mode multiplies by 8, e.g. 125,000 bytes/s
            // becomes 1,000,000 bits, divided once to "976.6 kb".
            bytes = (bits) ? bytes * 8 : bytes;

            while (bytes >= 1000) {
                bytes /= 1024;
                unitCount++;
            }

            // Lowercase units mean bits and uppercase units mean bytes.
            string unitString = " " + ((bits) ? units[unitCount] : units[unitCount].ToUpper());

            return formatCounterString(bytes) + unitString;
        }
    }
}
