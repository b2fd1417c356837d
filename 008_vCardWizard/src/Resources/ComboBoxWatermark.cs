/*
 * Defines a ComboBox with a Watermark string dependency property. The class only stores the text;
 * any display of it comes from the style looked up for this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard.Resources
{

    /// <summary>
    /// A combo box that shows a watermark text.
    /// </summary>
    public class ComboBoxWatermark : ComboBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(ComboBoxWatermark));

        static ComboBoxWatermark()
        {
            // Points the default style lookup at ComboBoxWatermark instead of ComboBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxWatermark), new FrameworkPropertyMetadata(typeof(ComboBoxWatermark)));
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }
}
