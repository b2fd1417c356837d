/*
 * Defines a Button whose Icon dependency property holds a Geometry for the style looked up for
 * IconButton to draw; the class itself only stores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace vCardWizard.Resources
{

    /// <summary>
    /// A button that shows a geometry icon.
    /// </summary>
    public class IconButton : Button
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(Geometry), typeof(IconButton));

        static IconButton()
        {
            // Without this override the control would use the plain Button style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
        }

        public Geometry Icon
        {
            get { return (Geometry)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
