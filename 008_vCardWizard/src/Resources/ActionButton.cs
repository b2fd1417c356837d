/*
 * Defines a Button that carries an extra FrameworkElement in its Icon dependency property, for the
 * control's style to place; the class itself draws nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace vCardWizard.Resources
{

    public class ActionButton : Button
    {

        public const string IconPropertyName = "Icon";

        public static readonly DependencyProperty IconProperty =
           DependencyProperty.Register(IconPropertyName, typeof(FrameworkElement), typeof(ActionButton));

        public FrameworkElement Icon
        {
            get { return (FrameworkElement)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        static ActionButton()
        {
            // Makes WPF look up the default style keyed by ActionButton rather than the one keyed
            // by Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ActionButton),
                 new FrameworkPropertyMetadata(typeof(ActionButton)));
        }
    }
}
