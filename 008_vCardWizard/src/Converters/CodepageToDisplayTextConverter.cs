/*
 * Turns a code page number into the display name of the matching entry in Globals.CardEncodings
 * for one-way WPF bindings. An unknown code page is logged and shown as its plain number.
 */
using System;
using System.Windows.Data;

namespace vCardWizard.Converters
{
  class CodepageToDisplayTextConverter : IValueConverter
  {

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Convert((int)value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Bindings using this converter are one-way only.
      throw new NotSupportedException();
    }

    public static string Convert(int nCodepage)
    {
      var oCE = Globals.CardEncodings.Find(nCodepage);
      if (oCE == null)
      {
        Globals.Log.ErrorFormat("CodepageToDisplayTextConverter.Convert", 0, "Unknown codepage({0})", nCodepage);
        return nCodepage.ToString();
      }
      return oCE.DisplayName;
    }
  }
}
