/*
 * Pseudo-profiles that stand for wizard choices rather than a predefined CSV layout. The
 * constructor only assigns a localized display name for the chosen kind, and the default codepage
 * is always UTF-8.
 */
namespace vCardWizard.CsvMapping
{
  internal class CsvProfileVirtual : CsvProfileBase
  {
    // ****************************************
    // *** Fields, Properties
    // ****************************************
    public ECsvProfileVirtual eType { get; private set; }

    /// <summary> UTF8 as default for CSV profiles </summary>
    public override int DefaultCodepage { get { return System.Text.Encoding.UTF8.CodePage; } }

    // ****************************************
    // *** Constructor, destructor, init and reset
    // ****************************************
    
    public CsvProfileVirtual(ECsvProfileVirtual eType) : base(ECsvProfile.Virtual)
    {
      // The enum name is assigned first so that a value not handled by the switch keeps a readable
      // name after the assertion.
      DisplayName = eType.ToString();
      this.eType = eType;

      switch (eType)
      { 
        case ECsvProfileVirtual.ToCustom: DisplayName = Globals.Lang.TEXT_CSV_PROFILE_TO_CUSTOM; break;
        case ECsvProfileVirtual.ToSelf: DisplayName = Globals.Lang.TEXT_CSV_PROFILE_TO_SELF; break;
        case ECsvProfileVirtual.ToNew: DisplayName = Globals.Lang.TEXT_CSV_PROFILE_TO_NEW; break;
        default: Globals.Log.Assert(false, "CsvProfileVirtual", "Unknown eType = " + eType.ToString()); break;
      }
    }
  }
}
