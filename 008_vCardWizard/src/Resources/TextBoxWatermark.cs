/*
 * Defines a TextBox with a Watermark string dependency property, registered to this type, for the
 * style looked up for TextBoxWatermark to show; the class only stores the text.
 */
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard.Resources
{

    /// <summary>
    /// A text box that shows a watermark text.
    /// </summary>
    public class TextBoxWatermark : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(TextBoxWatermark));

        static TextBoxWatermark()
        {
            // Switches the default style lookup from TextBox to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxWatermark), new FrameworkPropertyMetadata(typeof(TextBoxWatermark)));
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }
}
