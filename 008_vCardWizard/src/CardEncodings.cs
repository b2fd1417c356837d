/*
 * The encodings a vCard file can be written in, UTF-8 first as the default, and the system's
 * code page.
 */
using System.Collections.Generic;
using System.Text;

namespace vCardWizard
{
    class CardEncodings : List<TextEncoding>
    {
        public TextEncoding Default { get { return this[0]; } }

        public CardEncodings()
        {
            Add(TextEncoding.UTF8);
            Add(new TextEncoding(Encoding.Default.CodePage, string.Empty, Globals.Lang.TEXT_ENCODING_SYSTEM, TextEncoding.ID_SYSTEM));
            foreach (int nCodepage in new[] { 1250, 1251, 1252, 1253, 1254, 1257, 28591, 28592, 20866, 932, 936, 949, 950 })
            {
                try
                {
                    Encoding oEncoding = Encoding.GetEncoding(nCodepage);
                    Add(new TextEncoding(nCodepage, oEncoding.WebName, oEncoding.EncodingName));
                }
                catch (System.Exception)
                {
                    // this system lacks the code page: it isn't offered
                }
            }
        }

        /// <summary> The entry of a code page, null when it isn't in the list. </summary>
        public TextEncoding Find(int nCodepage)
        {
            return Find(e => e.ID == nCodepage) ?? Find(e => e.CodePage == nCodepage);
        }
    }
}
