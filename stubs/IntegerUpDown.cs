// Stand-in for the IntegerUpDown control of the Extended WPF Toolkit (Xceed), which NuGet does
// not serve here: a text box whose Value follows its Text, kept at or above Minimum.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(int?), typeof(IntegerUpDown),
            new PropertyMetadata(null, ValueChanged, CoerceValue));

        public int? Minimum
        {
            get { return (int?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The whole number in the box, or null while the box holds none.
        /// </summary>
        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int number;
            Value = int.TryParse(Text, out number) ? number : (int?)null;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            int? minimum = ((IntegerUpDown)d).Minimum;
            return (value != null && minimum != null && (int)value < minimum) ? minimum : value;
        }

        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown box = (IntegerUpDown)d;
            int number;
            int? shown = int.TryParse(box.Text, out number) ? number : (int?)null;
            if (shown != (int?)e.NewValue)
            {
                box.Text = e.NewValue == null ? "" : e.NewValue.ToString();
            }
        }
    }
}
