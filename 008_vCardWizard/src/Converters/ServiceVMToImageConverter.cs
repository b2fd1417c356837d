/*
 * Maps an EWizardService value to its image through the Globals.WizardService2Image lookup for
 * one-way WPF bindings; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace vCardWizard.Converters
{
  class ServiceVMToImageConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Globals.WizardService2Image[(EWizardService)value];
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
