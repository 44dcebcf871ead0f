using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Scoreboard_Assistant
{
    /// <summary>
    /// Edits the settings of one output field: how Generic.OutputData writes it, how
    /// Generic.OutputImage draws it, and the label and starting text Generic.ImportField sets.
    /// </summary>
    public partial class FieldEdit : Window
    {
        // Each key has a control named "edit_" + key; these values fill the keys a field lacks.
        private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>
        {
            { "format", "none" },
            { "name", "" },
            { "default", "" },
            { "font", "Arial" },
            { "style", "Normal" },
            { "weight", "Normal" },
            { "color", "#FFFFFF" },
            { "glow", "#000000" },
            { "size", "32" },
            { "stroke", "0" },
            { "width", "800" },
            { "height", "60" },
            { "rotate", "0" },
            { "halign", "left" },
            { "valign", "top" }
        };

        public FieldEdit(String title, Dictionary<string, string> source)
        {
            InitializeComponent();
            heading.Content = title;

            // The caller's dictionary is left alone, so cancelling keeps it as it was. Keys this
            // dialog does not know are carried over.
            field = new Dictionary<string, string>(source);
            foreach (KeyValuePair<string, string> item in defaults)
            {
                if (!field.ContainsKey(item.Key))
                {
                    field[item.Key] = (item.Key == "name" ? title : item.Value);
                }
                object box = FindName("edit_" + item.Key);
                if (box is ComboBox) { ((ComboBox)box).SelectedValue = field[item.Key]; }
                else { ((TextBox)box).Text = field[item.Key]; }
            }
        }

        private void save_Click(object sender, RoutedEventArgs e)
        {
            foreach (string key in defaults.Keys)
            {
                object box = FindName("edit_" + key);
                // A list whose stored value is not among its choices keeps that value.
                if (box is ComboBox) { field[key] = ((ComboBox)box).SelectedValue as string ?? field[key]; }
                else { field[key] = ((TextBox)box).Text; }
            }
            DialogResult = true;
        }

        // Export
        public Dictionary<string, string> field { get; private set; }
    }
}
