/*
 * Builds one predefined export profile for a fixed CSV target type, optionally tied to an Outlook
 * locale. The constructor stores the type and locale, derives a localized display name from them,
 * and loads the matching predefined header set. It throws if no header set exists for that type
 * and locale. The default codepage is looked up from the same type and locale pair.
 */
using System;

using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
  internal class CsvProfileTo : CsvProfileBase
  {
    private const string MODULENAME = "CsvProfileTo";
    
    // ****************************************
    // *** Fields
    // ****************************************
    public ECsvType CsvType { get; private set; }        
    public CsvHeaders Headers { get; private set; }
    public CCsvOutlookLocale Locale { get; private set; }

    // ****************************************
    // *** Properties
    // ****************************************
    public override int DefaultCodepage { get { return CsvTools.GetDefaultCodepage(CsvType, Locale); } }


    // ****************************************
    // *** Constructor
    // ****************************************

    /// <summary> Predefined CsvType profile </summary>
    public CsvProfileTo(ECsvType eCsvType, CCsvOutlookLocale oLocale = null) : base(ECsvProfile.To)
    {      
      CsvType = eCsvType;
      Headers = new CsvHeaders();      
      Locale = oLocale;
      // The display name is set before the headers load, so it depends only on type and locale; a
      // failed header load still throws afterwards.
      DisplayName = GenerateDisplayName();      
      // A null locale passes a null LID, which asks for the type's headers without a specific
      // locale.
      if (!Headers.LoadPredefined(eCsvType, oLocale == null ? null : oLocale.LID)) { throw new Exception("Invalid CsvType - " + eCsvType.ToString()); }
    }

    // ****************************************
    // *** Custom methods
    // ****************************************

    private string GenerateDisplayName()
    {
      switch (CsvType)
      {
        // Without a locale the generic Outlook name is used; with one, the locale's own display
        // name is formatted into the text.
        case ECsvType.OutlookLoc: return Locale == null ? Globals.Lang.TEXT_CSV_PROFILE_TO_OUTLOOK : string.Format(Globals.Lang.TEXT_CSV_PROFILE_TO_OUTLOOK_L, Locale.DisplayName);
        // Both Outlook 365 variants share one display name, so they can't be told apart by name
        // alone.
        case ECsvType.Outlook365En: case ECsvType.Outlook365Loc: return Globals.Lang.TEXT_CSV_PROFILE_TO_OUTLOOK_365;
        case ECsvType.Nokia: return Globals.Lang.TEXT_CSV_PROFILE_TO_NOKIA;
        case ECsvType.Google: return Globals.Lang.TEXT_CSV_PROFILE_TO_GOOGLE;
        // An unexpected type is asserted and then falls back to the enum member's name.
        default: Globals.Log.Assert(false, MODULENAME, "220"); return CsvType.ToString();
      }
    }
  }
}
