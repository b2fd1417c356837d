/*
 * Maps a vCard version enum to the text shown for it, for one-way WPF binding. ConvertBack is not
 * supported.
 */
using System;
using System.Windows.Data;

namespace vCardWizard.Converters
{
    public class ECardVersionToTextConverter : IValueConverter
    {
        public static string Convert(ECardVersion eVersion)
        {
            switch(eVersion)
            {
                case ECardVersion.v21:
                    return CardSettingsVM.TEXT_CBO_ITEM_CARD_VERSION_21;
                case ECardVersion.v3:
                    return CardSettingsVM.TEXT_CBO_ITEM_CARD_VERSION_30;
                default:
                    Globals.Log.Assert(false, "ECardVersionToTextConverter.Convert", "value");
                    // Unlisted values are asserted and then formatted from the number itself: a
                    // value of 40 would give "vCard 4.0".
                    return string.Format("vCard {0}.{1}", (int)eVersion / 10, (int)eVersion % 10);
            }
        }
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert((ECardVersion)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
