/*
 * Static helpers for a WPF scoreboard tool that turn field text into output files, keep combo box
 * lists, and save and load per-tab settings. OutputData splits a field's text on "||" into full, A
 * and B parts. It appends them as ID/value rows to a caller's list and writes text or PNG files
 * under output\<tab>. OutputXml and OutputWss take rows of that same shape and are gated by the
 * static enableXml and enableWss flags. Export methods write the files under input\<tab> that the
 * Import methods read back. Shared state lives in static properties, which creating an instance
 * resets to defaults.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls;

using Fleck;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;

namespace Scoreboard_Assistant
{
    class Generic
    {
        /// <summary>
        /// Although these are static properties, every new instance overwrites them, so
        /// constructing a second Generic discards prefix, versus and teams values set earlier and
        /// nulls the WebSocket server and client list.
        /// </summary>
        public Generic()
        {
            // Initialize things
            prefix = "Recording";
            versus = "VS";
            teams = "&";
            websocket = null;
            wsclients = null;
        }

        public static string socket { set; get; }
        public static string prefix { set; get; }
        public static string versus { set; get; }
        public static string teams { set; get; }
        public static string aorb { set; get; }
        /// <summary>
        /// Gates OutputXml; while false, that method returns before touching the disk.
        /// </summary>
        public static bool enableXml { set; get; }
        /// <summary>
        /// Gates OutputWss; while false, no rows are appended and nothing is sent.
        /// </summary>
        public static bool enableWss { set; get; }

        public static WebSocketServer websocket { set; get; }
        /// <summary>
        /// Connected clients; OutputWss locks on this list before copying it.
        /// </summary>
        public static List<IWebSocketConnection> wsclients { set; get; }

        /* Replace values */
        public static void ReplaceCombo(ComboBox combo, ObservableCollection<string> list, string text)
        {
            // Go through each line and add to list
            list.Clear();
            // Rebuilds the list from multi-line text, one entry per line, through the same trim
            // and duplicate checks as manual entry, then sorts once at the end.
            using (StringReader sr = new StringReader(text))
            {
                string line = String.Empty;
                while ((line = sr.ReadLine()) != null)
                {
                    // Blank lines and repeats are dropped here, so "A\n\nA\nB" yields A and B.
                    Generic.UpdateCombo(combo, list, line);
                }
                // The assignment inside ReorderCombo does not reach this caller's list variable.
                Generic.ReorderCombo(combo, list);
            }
        }


        /* Update combo box */
        public static void UpdateCombo(ComboBox combo, ObservableCollection<string> list, string text = null)
        {
            // Get text from source or text source
            string value = text != null ? text.Trim() : combo.Text.Trim();

            // Add to list
            if (value.Length > 0 && !list.Contains(value))
                list.Add(value);
        }

        /// <summary>
        /// The combo gets a new collection sorted with the default string comparer.
        /// </summary>
        public static void ReorderCombo(ComboBox combo, ObservableCollection<string> list)
        {
            // Re-order combo box
            list = new ObservableCollection<string>(list.OrderBy(i => i));
            combo.ItemsSource = list;
        }

        



        /* Output data */
        public static void OutputData(List<string[]> list, string tabID, string fieldID, string text,
            Dictionary<string, string> field)
        {
            // Extra text
            string[] atext = text.Split(new string[] { "||" }, 2, StringSplitOptions.None);
            // Stays empty unless the text contains "||", so the B output is an empty string rather
            // than null.
            string btext = "";

            // Set data
            list.Add(new string[] { fieldID, text });
            // Splitting with a count of 2 keeps any further "||" in the B part: "Home || Away ||
            // X" gives A "Home" and B "Away || X".
            list.Add(new string[] { fieldID + "A", atext[0].Trim() });

            // Row IDs are fieldID, fieldID+"A" and fieldID+"B"; OutputWss turns rows into
            // dictionary keys, so these IDs must not collide with other fields' IDs.
            if (text.Contains("||"))
            {
                // Set extra data
                btext = atext.Last().Trim();
                list.Add(new string[] { fieldID + "B", btext });
            }
            else
            {
                // Set empty data
                list.Add(new string[] { fieldID + "B", "" });
            }


            // Any failure here, including a missing "format" key, is shown in a message box, as the
            // text and image writers show their own errors.
            try
            {
                // Create paths
                if (!Directory.Exists(@"output"))
                {
                    Directory.CreateDirectory(@"output");
                }
                // A format of "none" still adds the rows above, but creates no tab folder and
                // writes no files.
                if (field["format"] != "none" && !Directory.Exists(@"output\" + tabID))
                {
                    Directory.CreateDirectory(@"output\" + tabID);
                }

                // Output data
                switch (field["format"])
                {
                    // Text
                    case "text":
                        // Each field produces three files, e.g. "score.txt", "score.A.txt" and
                        // "score.B.txt", holding the full text and both halves.
                        OutputText(@"output\" + tabID + @"\" + fieldID, text);
                        OutputText(@"output\" + tabID + @"\" + fieldID + ".A", atext[0].Trim());
                        OutputText(@"output\" + tabID + @"\" + fieldID + ".B", btext);
                        break;

                    // Image
                    case "image":
                        // The B image is still rendered when btext is empty, giving a blank canvas
                        // of the configured size.
                        OutputImage(@"output\" + tabID + @"\" + fieldID, text, field);
                        OutputImage(@"output\" + tabID + @"\" + fieldID + ".A", atext[0].Trim(), field);
                        OutputImage(@"output\" + tabID + @"\" + fieldID + ".B", btext, field);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void OutputText(string output, string text)
        {
            // Attempt to save data
            try
            {
                // Check if safe to write content
                using (StreamWriter sw = new StreamWriter(output + ".txt"))
                {
                    // The StreamWriter replaces any existing file, so each call leaves only the
                    // latest value.
                    sw.Write(text);
                }
            }
            catch (Exception ex)
            {
                // There was a problem outputting
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Renders text onto a transparent width×height PNG using style keys from the field
        /// dictionary. Any missing key or unparsable value throws and is reported in a message box,
        /// with no PNG data written.
        /// </summary>
        public static void OutputImage(string output, string text, Dictionary<string, string> field)
        {
            // Attempt to save data
            try
            {
                // Check if safe to write content
                using (FileStream fsr = new FileStream(output + ".png", FileMode.Create))
                {
                    // Image creation
                    CultureInfo culture = CultureInfo.InvariantCulture;
                    FlowDirection flow = FlowDirection.LeftToRight;

                    // Font, colour and number settings are plain strings parsed here with WPF
                    // converters; numbers use the invariant culture, so "1.5" always means one and
                    // a half.
                    FontFamily family = new FontFamily(field["font"]);
                    FontStyle style = (FontStyle)new FontStyleConverter().ConvertFromString(field["style"]);
                    FontWeight weight = (FontWeight)new FontWeightConverter().ConvertFromString(field["weight"]);
                    FontStretch stretch = FontStretches.Normal;
                    Typeface typeface = new Typeface(family, style, weight, stretch);

                    Brush color = (Brush)new BrushConverter().ConvertFromString(field["color"]);
                    Brush glowcolor = (Brush)new BrushConverter().ConvertFromString(field["glow"]);
                    double size = Convert.ToDouble(field["size"], culture);
                    double stroke = Convert.ToDouble(field["stroke"], culture);

                    double width = Convert.ToDouble(field["width"], culture);
                    double height = Convert.ToDouble(field["height"], culture);
                    double rotate = Convert.ToDouble(field["rotate"], culture);

                    // Output to image
                    DrawingVisual drawingVisual = new DrawingVisual();
                    RenderTargetBitmap rtb;
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // Formatted text
                        FormattedText ftext = new FormattedText(text, culture, flow, typeface, size, color);
                        // Text wider than width wraps onto further lines, and lines past height
                        // are cut off.
                        ftext.MaxTextWidth = width;
                        ftext.MaxTextHeight = height;

                        // Set origin
                        Point point = new Point(0, 0);
                        // The rotation pivot follows the alignment: top-left by default, otherwise
                        // the box centre or far edge on each axis.
                        double rotx = 0, roty = 0;

                        // Alignment X
                        switch (field["halign"])
                        {
                            case "center":
                                // With width 400 and a text width of 100, centring puts the text
                                // at X 150 and the pivot at 200.
                                point.X = (width - ftext.Width) / 2;
                                rotx = width / 2;
                                break;
                            case "right":
                                // Right alignment puts the text's right edge on the box edge; a
                                // text wider than the box gives a negative X.
                                point.X = width - ftext.Width;
                                rotx = width;
                                break;
                        }

                        // Alignment Y
                        switch (field["valign"])
                        {
                            case "center":
                                point.Y = (height - ftext.Height) / 2;
                                roty = height / 2;
                                break;
                            case "bottom":
                                point.Y = height - ftext.Height;
                                roty = height;
                                break;
                        }

                        // Rotate image
                        drawingContext.PushTransform(new RotateTransform(rotate, rotx, roty));

                        // Draw outline
                        if (stroke > 0)
                        {
                            Geometry geometry = ftext.BuildGeometry(point);
                            drawingContext.DrawGeometry(null, new Pen(glowcolor, stroke), geometry);
                        }

                        // Draw text
                        drawingContext.DrawText(ftext, point);
                    }

                    // Render graphics
                    rtb = new RenderTargetBitmap((int)width, (int)height, 96f, 96f, PixelFormats.Default);
                    rtb.Render(drawingVisual);

                    // Encode PNG image
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(fsr);
                }
            }
            catch (Exception ex)
            {
                // There was a problem outputting
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the rows as child elements of a root named after tabID, so every tab ID and row
        /// ID must be a valid XML name. Nothing here catches exceptions, so any failure reaches the
        /// caller.
        /// </summary>
        public static void OutputXml(List<string[]> list, string tabID, Dictionary<string, List<string[]>> subLists = null)
        {
            // Check if we can write
            if (!enableXml)
            {
                return;
            }

            // Create paths
            if (!Directory.Exists(@"output"))
            {
                Directory.CreateDirectory(@"output");
            }

            // Encoding options
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("\t");

            // Create XML
            using (XmlWriter writer = XmlWriter.Create(@"output\" + tabID + ".xml", settings))
            {
                writer.WriteStartDocument();

                // Begin document
                writer.WriteStartElement(tabID);

                // Fields
                foreach (string[] row in list)
                {
                    // Each row becomes one element, e.g. {"score", "3"} gives <score>3</score>.
                    writer.WriteElementString(row[0], row[1]);
                }

                // Sub-lists
                if (subLists != null)
                {
                    foreach (var item in subLists)
                    {
                        // Each sub-list becomes a nested element named by its key, holding its own
                        // rows.
                        writer.WriteStartElement(item.Key);

                        foreach (string[] row in item.Value)
                        {
                            writer.WriteElementString(row[0], row[1]);
                        }

                        writer.WriteEndElement();
                    }
                }

                // Time guide
                writer.WriteElementString("time", DateTime.Now.Ticks.ToString());

                // End document
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }


        }


        /// <summary>
        /// Sends every row to each connected client as one flat JSON object, e.g.
        /// {"score":"3","time":"...","tabID":"main"}.
        /// </summary>
        public static void OutputWss(List<string[]> list, string tabID)
        {
            // Check if we can write
            if (!enableWss)
            {
                return;
            }

            // These rows are appended to the caller's list, so they remain in it after the call
            // returns.
            list.Add(new string[] { "time", DateTime.Now.Ticks.ToString() });
            list.Add(new string[] { "tabID", tabID });

            // ToDictionary throws on a repeated key, so every field ID in the list must be
            // distinct, including the added "time" and "tabID" rows.
            // The list is copied under its lock, as clients join and leave on the server's threads.
            List<IWebSocketConnection> clients;
            lock (wsclients) { clients = wsclients.ToList(); }
            foreach (var item in clients)
            {
                // Serialisation runs once per client, and a repeated key fails here for the first
                // client, before any client is sent the message.
                item.Send(JsonConvert.SerializeObject(list.ToDictionary(p => p[0], p => p[1])));

            }
        }





        /* Interaction with graphics */
        public static void OutputGrfx(string tabID, string fieldID, string source)
        {
            // Attempt to copy data
            try
            {
                // Create paths
                if (!Directory.Exists(@"output\" + tabID))
                {
                    Directory.CreateDirectory(@"output\" + tabID);
                }

                // Copy file
                string dest = @"output\" + tabID + @"\" + fieldID + ".png";
                File.Copy(source, dest, true);
            }
            catch (Exception ex)
            {
                // There was a problem outputting
                MessageBox.Show(ex.Message);
            }
        }




        /* Imports */
        // Import combo input
        public static void ImportCombo(string tabID, string fieldID, ComboBox combo, ObservableCollection<string> list)
        {
            // Attempt to load data
            try
            {
                // Check if safe to read
                using (StreamReader sr = new StreamReader(@"input\" + tabID + @"\" + fieldID + ".txt"))
                {
                    // Read line by line
                    string line = String.Empty;
                    // Peek returns -1 at end of stream, so the loop stops after the last line.
                    while (sr.Peek() > -1)
                    {
                        line = sr.ReadLine();
                        list.Add(line);
                    }
                }
            }
            catch (Exception) { }

            // Set source
            combo.ItemsSource = list;
        }


        // Import field settings
        public static void ImportField(string tabID, string fieldID, Dictionary<string, string> field,
            dynamic source = null, dynamic label = null)
        {
            // Attempt to load settings
            try
            {
                // Check if safe to read
                XmlDocument doc = new XmlDocument();
                doc.Load(@"input\" + tabID + @"\" + fieldID + ".xml");
                // A file without a <config> root makes SelectSingleNode return null, so the loop
                // throws and the catch below ends the import.
                foreach (XmlNode node in doc.SelectSingleNode("/config").ChildNodes)
                {
                    // Set value in lookup
                    field[node.Name] = node.InnerText;
                }


                // Set default text
                if (source != null)
                {
                    // Default textbox value
                    source.Text = field["default"];
                }

                // Set label text
                if (label != null)
                {
                    // Label value
                    label.Content = field["name"];
                }
            }
            catch (Exception) { }
        }

        // Import GRFX source
        public static void ImportGrfx(string tabID, ComboBox combo, ObservableCollection<ImageItem> items)
        {
            // Cleared first, so the combo lists exactly the images found by this call, or none if
            // the folder is missing.
            items.Clear();

            // Attempt to load data
            try
            {
                // Get all files fitting specified patterns
                string[] filters = { "*.png", "*.jpg", "*.gif" };
                // Images are found under the executable's folder, while the other input paths here
                // are relative to the working directory.
                string exeloc = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string[] files = { };
                foreach (var filter in filters)
                {
                    string[] found = Directory.GetFiles(System.IO.Path.Combine(exeloc, @"input\" + tabID), filter);
                    files = files.Concat(found).ToArray();
                }
                // Results from the three patterns are merged and then sorted together, so PNG, JPG
                // and GIF files appear in one alphabetical list.
                Array.Sort(files);

                foreach (string file in files)
                {
                    // Attempt to copy files to prevent LOCK;
                    string tempPath = System.IO.Path.GetTempFileName();
                    // Each image is copied to a new temp file and the item points at the copy, so
                    // the file in the input folder is not held open.
                    System.IO.File.Copy(file, tempPath, true);

                    ImageItem item = new ImageItem();
                    item.Path = tempPath;
                    // The last four characters are dropped from the file name, so "logo.png" is
                    // shown as "logo".
                    item.Name = System.IO.Path.GetFileName(file).Remove(System.IO.Path.GetFileName(file).Length - 4);
                    items.Add(item);
                }
            }
            catch (Exception) { }

            // Set source
            combo.ItemsSource = items;
        }



        /* Exports */
        public static void ExportCombo(string tabID, string fieldID, ComboBox combo)
        {
            // Export any data
            try
            {
                // Saves the combo's items one per line in input\<tab>\<field>.txt, the file
                // ImportCombo reads.
                if (!Directory.Exists(@"input\" + tabID))
                {
                    Directory.CreateDirectory(@"input\" + tabID);
                }

                // Check if safe to write content
                using (StreamWriter sw = new StreamWriter(@"input\" + tabID + @"\" + fieldID + ".txt"))
                {
                    // The foreach casts each item to string, so a non-string item throws and the
                    // export stops with a message.
                    foreach (string item in combo.Items)
                    {
                        // Empty entries are skipped, so they do not come back as blank lines on
                        // import.
                        if (item.Length > 0)
                        {
                            sw.WriteLine(item.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // There was a problem outputting
                MessageBox.Show("Unable to export data:\n" + ex.Message);
            }
        }


        /// <summary>
        /// Writes every dictionary entry as an element under &lt;config&gt;, producing the file
        /// ImportField reads back, so keys must be valid XML names.
        /// </summary>
        public static void ExportField(string tabID, string fieldID, Dictionary<string, string> fields)
        {
            // Export any data
            try
            {
                if (!Directory.Exists(@"input\" + tabID))
                {
                    Directory.CreateDirectory(@"input\" + tabID);
                }

                // Encoding options
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("\t");

                // Create XML
                using (XmlWriter writer = XmlWriter.Create(@"input\" + tabID + @"\" + fieldID + ".xml", settings))
                {
                    writer.WriteStartDocument();

                    // Begin document
                    writer.WriteStartElement("config");

                    foreach (KeyValuePair<string, string> item in fields)
                    {
                        writer.WriteElementString(item.Key, item.Value);
                    }

                    // End document
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // There was a problem outputting
                MessageBox.Show("Unable to export data:\n" + ex.Message);
            }
        }




        /* Controls */
        public static bool RemoveClick(TabControl tabControl)
        {
            // Confirm removal
            MessageBoxResult mbresult = MessageBox.Show("Are you sure you wish to remove this tab?",
                "Remove Tab", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Process result
            if (mbresult == MessageBoxResult.Yes)
            {
                // A tab must be selected; the cast and the Name lookups assume SelectedItem is a
                // TabItem.
                TabItem tabitem = (TabItem)tabControl.SelectedItem;
                // Unregisters the tab's name and its "_extra" and "_control" companions from the
                // control's name scope before removing the tab.
                tabControl.UnregisterName(tabitem.Name);
                tabControl.UnregisterName(tabitem.Name + "_extra");
                tabControl.UnregisterName(tabitem.Name + "_control");

                tabControl.Items.Remove(tabControl.SelectedItem);

                return true;
            }

            return false;
        }

        /* Helper functions */
        public static string getNodeText(XmlNode node, string text, string defo = "")
        {
            if (node.SelectSingleNode(text) != null)
            {
                return node.SelectSingleNode(text).InnerText;
            }
            else
            {
                return defo;
            }   
        }

        /// <summary>
        /// Returns the value of the named attribute, or defo when the node lacks it.
        /// </summary>
        public static string getNodeAttr(XmlNode node, string text, string defo = "")
        {
            if (node.Attributes.GetNamedItem(text) != null)
            {
                return node.Attributes.GetNamedItem(text).Value;
            }
            else
            {
                return defo;
            }
        }

        /// <summary>
        /// Determine whether a JObject has the specified property.
        /// </summary>
        /// <param name="jObject">JObject to check for the prescence of the property</param>
        /// <param name="jProp">Name of the property to check for</param>
        /// <returns></returns>
        public static bool JSONPropertyExists(dynamic jObject, string jProp)
        {
            // A JObject's keys are its own properties; other objects are looked up by reflection.
            return jObject is JObject ? ((JObject)jObject).Property(jProp) != null : jObject.GetType().GetProperty(jProp) != null;
        }


        /* Data */
        public static LinearGradientBrush gradient =
            new LinearGradientBrush(Colors.MistyRose, Colors.SandyBrown, new Point(0, 0), new Point(0, 1));
    }
}
