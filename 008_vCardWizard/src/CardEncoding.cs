/*
 * Describes one text encoding a card can be saved in: a positive code page, its ISO name, a
 * display name and an ID. The shared UTF8 instance is built on first use and then reused, and
 * ToString supplies the text shown in lists.
 */
using System.Text;

namespace vCardWizard
{
  public class CardEncoding
  {
    public static CardEncoding UTF8 { get { return GetUTF8(); } }
    public const int ID_SYSTEM = -1;
    public int ID { get; private set; }
    public int CodePage { get; private set; }
    public string IsoName { get; private set; }
    public string DisplayName { get; private set; }

    public CardEncoding(int CodePage, string IsoName, string DisplayName, int? ID = null)
    {
      Globals.Log.Assert(CodePage > 0, "CardEncoding", "0");
      // ID falls back to the code page, so new CardEncoding(1252, ...) gets ID 1252 unless an ID
      // is passed.
      this.ID = !ID.HasValue ? CodePage : ID.Value;
      this.CodePage = CodePage;
      this.IsoName = IsoName;
      this.DisplayName = DisplayName;
    }

    private static CardEncoding m_UTF8;
    private static CardEncoding GetUTF8()
    {
      if (m_UTF8 == null)
      {
        m_UTF8 = new CardEncoding(System.Text.Encoding.UTF8.CodePage, "utf-8", Globals.Lang.TEXT_ENCODING_UFT8);
      }
      return m_UTF8;
    }

    public override string ToString()
    {
      if (DisplayName.Length > 0)
        return DisplayName;
      else if (IsoName.Length > 0)
        return IsoName;
      else
        return ID.ToString();
    }
  }
}
