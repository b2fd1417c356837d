/*
 * The encodings a CSV file can be written in (UTF-8, UTF-16 both ways, the system's code page)
 * with the default of each CSV type, and the Outlook locales whose CSV headers the engine knows.
 */
using System.Collections.Generic;
using System.Text;
using CardConverter4Team;

namespace vCardWizard
{
    static partial class Globals
    {
        public static CsvEncodings CsvEncodings;
        public static CCsvOutlookLocales CsvLocales;
    }

    class CsvEncodings : List<TextEncoding>
    {
        public CsvEncodings()
        {
            Add(new TextEncoding(Encoding.UTF8.CodePage, "utf-8", Globals.Lang.TEXT_CSV_ENCODING_UFT8));
            Add(new TextEncoding(1200, "utf-16", Globals.Lang.TEXT_CSV_ENCODING_UFT16LE, TextEncoding.ID_UTF16LE));
            Add(new TextEncoding(1201, "unicodeFFFE", Globals.Lang.TEXT_CSV_ENCODING_UFT16BE, TextEncoding.ID_UTF16BE));
            Add(new TextEncoding(Encoding.Default.CodePage, string.Empty, Globals.Lang.TEXT_CSV_ENCODING_SYSTEM, TextEncoding.ID_SYSTEM));
        }

        /// <summary> Google files are UTF-8, Nokia and Yahoo UTF-16, Outlook ones in the system's code page. </summary>
        public TextEncoding Default(ECsvType eType)
        {
            switch (eType)
            {
                case ECsvType.Nokia:
                case ECsvType.Yahoo:
                    return FromRealCodepage(1200);
                case ECsvType.Outlook:
                    return FromRealCodepage(0);
                default:
                    return FromRealCodepage(Encoding.UTF8.CodePage);
            }
        }

        /// <summary> The entry of a code page as GetRealCodepage gives it (0 = the system's); a new one for a code page not listed. </summary>
        public TextEncoding FromRealCodepage(int nCodepage)
        {
            TextEncoding oFound = Find(e => e.GetRealCodepage(false) == nCodepage);
            if (oFound != null)
                return oFound;
            Encoding oEncoding = Encoding.GetEncoding(nCodepage);
            return new TextEncoding(nCodepage, oEncoding.WebName, oEncoding.EncodingName);
        }
    }

    class CCsvOutlookLocales : List<CCsvOutlookLocale>
    {
        /// <summary> The localised desktop Outlook files the engine reads: LID (language, Outlook year) and code page. </summary>
        public static readonly KeyValuePair<string, int>[] ENGINE_LOCALES = { new KeyValuePair<string, int>("RU10", 1251) };

        public CCsvOutlookLocales(IEnumerable<KeyValuePair<string, int>> locales)
        {
            foreach (var locale in locales)
            {
                string sLanguage = new System.Globalization.CultureInfo(locale.Key.Substring(0, 2)).DisplayName;
                string sCodepage = Encoding.GetEncoding(locale.Value).EncodingName;
                Add(new CCsvOutlookLocale(locale.Key, string.Format("{0} (Outlook 20{1})", sLanguage, locale.Key.Substring(2)), sLanguage, locale.Value, sCodepage));
            }
        }

        /// <summary> The locale of a LID; null for an unknown one. </summary>
        public CCsvOutlookLocale Find(string sLID)
        {
            return Find(l => string.Compare(l.LID, sLID, true) == 0);
        }
    }
}
