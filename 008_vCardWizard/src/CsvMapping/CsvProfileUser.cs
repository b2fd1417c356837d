/*
 * Holds a user-defined CSV mapping profile: a source layout (type, optional Outlook locale id,
 * header list), a destination layout (type, locale id, codepage, headers) and a list of pairs that
 * link source columns to destination columns. Pairs point at headers by index into SrcHeaders and
 * DstHeaders, so SetSrc, SetDst, ClearSrc and ClearDst all empty Pairs, and both sides must be set
 * before pairs are added. ToCsv and Save write a six-column CSV made of a signature row, keyed
 * property rows and Map rows. Load parses that file into locals, checks it, and then fills the
 * profile. Header names in Map rows carry backslash commands that EncodeHeaderName writes and
 * DecodeHeaderName reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
  class CsvProfileUser : CsvProfileBase
  {
    private const string MODULENAME = "CsvProfileUser";
    /// <summary>
    /// First cell of the first row; Load compares it case-insensitively and answers errNoSignature
    /// on a mismatch.
    /// </summary>
    private const string CSVPROFILE_SIGNATURE = "4Team.vCardWizard.CsvProfile";
    /// <summary>
    /// Keys written in the first cell of each data row; Load matches them case-insensitively and
    /// logs and skips rows with any other key.
    /// </summary>
    private const string CSVPROFILE_SRC_TYPE = "SrcType";
    private const string CSVPROFILE_SRC_OUTLOOK_LID = "SrcOutlookLID";
    private const string CSVPROFILE_SRC_HEADER = "SrcHeader";
    private const string CSVPROFILE_DST_TYPE = "DstType";
    private const string CSVPROFILE_DST_OUTLOOK_LID = "DstOutlookLID";
    private const string CSVPROFILE_DST_CODEPAGE = "DstCodepage";
    private const string CSVPROFILE_DST_HEADER = "DstHeader";
    private const string CSVPROFILE_MAP = "Map";

    /// <summary>
    /// A backslash opens a command inside a Map header name, so a literal backslash in a name is
    /// written doubled and collapsed again on decoding.
    /// </summary>
    private const string BACKSLASH = "\\";
    private const string DOUBLE_BACKSLASH = "\\\\";
    private const string CSVPROFILE_CMD_COLUMN_INDEX = "\\I=";  // \I=columnIndex   (valid only in dedicated property 'Map')
    private const string CSVPROFILE_CMD_MAPPING_MODE = "\\M=";  // \M=mappingMode   (valid only in dedicated property 'Map')
    //
    public const string CSVPROFILE_EXT = ".csvProfile";
    /// <summary>
    /// Wildcard pattern for the profile extension, e.g. "*.csvProfile".
    /// </summary>
    public const string CSVPROFILE_MASK = "*"+CSVPROFILE_EXT;

    public String Filename
    {
      get;
      private set;
    }

    /// <summary>
    /// UTC last-write time of Filename, as recorded by the latest Save or successful Load.
    /// </summary>
    public DateTime FileLMT
    {
      get;
      private set;
    }

    public ECsvType SrcType
    {
      get;
      private set;
    }

    /// <summary>
    /// Kept only for the three Outlook source types; SetSrc stores null for any other type.
    /// </summary>
    public string SrcOutlookLID
    {
      get;
      private set;
    }

    public CsvHeaders SrcHeaders
    {
      get;
      private set;
    }

    public ECsvType DstType
    {
      get;
      private set;
    }

    /// <summary>
    /// The only property with a public setter; ClearDst resets it to UTF-8 and SetDst resets it to
    /// DefaultCodepage.
    /// </summary>
    public int DstCodepage
    {
      get;
      set;
    }

    public string DstOutlookLID
    {
      get;
      private set;
    }

    public CsvHeaders DstHeaders
    {
      get;
      private set;
    }

    /// <summary>
    /// Each pair holds indexes into SrcHeaders and DstHeaders, so the list is cleared whenever
    /// either header set is replaced.
    /// </summary>
    public List<Pair> Pairs
    {
      get;
      private set;
    }

    public CsvProfileUser() :
      base(ECsvProfile.User)
    {
      // Pairs must exist before ClearSrc and ClearDst run, because both call Pairs.Clear().
      Pairs = new List<Pair>();
      ClearSrc();
      ClearDst();
    } //ctor

    /// <summary>
    /// Builds the "vCardWizard\CsvProfiles" folder under the user's Personal folder. A failure to
    /// create it is swallowed, so the returned path may not exist.
    /// </summary>
    public static String GetDefaultDirectory(bool bCreateIfNotExists = true)
    {
      String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "vCardWizard\\" + "CsvProfiles");
      if (bCreateIfNotExists && !Directory.Exists(path))
      {
        try { Directory.CreateDirectory(path); } catch { }
      }
      return (path);
    } //GetDefaultDirectory

    //Clears Source information (type, locale & headers)
    private void ClearSrc()
    {
      // Resets to the enum's zero value rather than to a named member.
      SrcType = 0;
      SrcHeaders = new CsvHeaders();
      SrcOutlookLID = null;
      Pairs.Clear();
    } //ClearSrc

    //Clears Destination information (type, locale, headers & codepage)
    public void ClearDst()
    {
      DstType = 0;
      DstHeaders = new CsvHeaders();
      DstOutlookLID = null;
      DstCodepage = Encoding.UTF8.CodePage;
      Pairs.Clear();
    } //ClearDst

    //Defines Source, throws ArgumentException if colHeaders are null or empty
    public void SetSrc(ECsvType eCsvType, CsvHeaders colHeaders, string sOutlookLID = null)
    {
      // A source without headers is rejected, because pairs are indexed into this list; the
      // exception carries no message.
      if (colHeaders == null || colHeaders.Count == 0) throw new ArgumentException();
      SrcType = eCsvType;
      SrcHeaders = colHeaders;
      // An Outlook locale id is meaningful only for Outlook types; for the others it is dropped
      // even if passed.
      SrcOutlookLID = (eCsvType == ECsvType.Outlook2000 || eCsvType == ECsvType.Outlook2007 || eCsvType == ECsvType.Outlook2013) ? sOutlookLID : null;
      Pairs.Clear();
    } //SetSrc

    //Defines Destination, loads predefined headers if colHeaders are null or empty, throws ArgumentException if they cannot be loaded
    public void SetDst(ECsvType eCsvType, CsvHeaders colHeaders = null, string sOutlookLID = null)
    {
      CCsvOutlookLocale locale = null;
      // With ECsvType.None no headers are required, and DstHeaders becomes an empty collection.
      if (eCsvType != ECsvType.None)
      {
        if (colHeaders == null || colHeaders.Count == 0)
        {
          colHeaders = new CsvHeaders();
          // Predefined headers are chosen by type and locale id; if loading fails, the exception
          // is thrown before any destination state changes.
          if (!colHeaders.LoadPredefined(eCsvType, sOutlookLID)) throw new ArgumentException();
        }
      }
      DstType = eCsvType;
      DstHeaders = colHeaders != null ? colHeaders : new CsvHeaders();
      Pairs.Clear();
      if (eCsvType == ECsvType.Outlook2000 || eCsvType == ECsvType.Outlook2007 || eCsvType == ECsvType.Outlook2013)
      {
        // The locale id is resolved through Globals.CsvLocales; an empty or unknown id leaves
        // locale null, so DstOutlookLID ends up null.
        locale = !string.IsNullOrEmpty(sOutlookLID) ? Globals.CsvLocales.Find(sOutlookLID) : null;
      }
      DstCodepage = DefaultCodepage;
      DstOutlookLID = locale != null ? locale.LID : null;
    } //SetDst

    //Returns default codepage according to defined DstType & DstOutlookLID
    public override int DefaultCodepage
    {
      // Derived on each read from the current DstType and DstOutlookLID through CsvTools.
      get { return (CsvTools.GetDefaultCodepage(DstType, DstOutlookLID)); }
    } //DefaultCodepage

    //Defines a pair by index of Source Header & by Destination Header name, throws ArgumentException on invalid parameters
    //[!] Use dstHeaderName != null for custom named destination header, even the dstHeaderName==existing header name (new header is created in this case)
    //    For predefined destination header use dedicated overrloads
    public void AddPair(int srcHeaderIndex, string dstHeader)
    {
      // dstHeaderIndex stays -1, so the pair names a new destination header by dstHeader instead
      // of pointing at an existing one; the mode stays Set.
      if (srcHeaderIndex < 0 || srcHeaderIndex >= SrcHeaders.Count || string.IsNullOrEmpty(dstHeader)) throw new ArgumentException();
      Pair pair = new Pair(this);
      pair.srcHeaderIndex = srcHeaderIndex;
      pair.dstHeaderName = dstHeader;
      //
      Pairs.Add(pair);
    } //AddPair

    //Defines a pair by indexes of source and destination headers, sets mapping mode to EMappingMode.Set on default, throws ArgumentException on invalid parameters
    //[!] Use overload with string dstType=null for non-grouped destination header (ignored anyway if destination header is not grouped), 
    //                      and pass string dstType by non-null for grouped destination header, also 'dstTypeIndex' can be passed after
    public void AddPair(int srcHeaderIndex, int dstHeaderIndex, EMappingMode mappingMode = EMappingMode.Set)
    {
      // Passes a null type and a type index of -1, the values Pair uses for "none".
      AddPair(srcHeaderIndex, dstHeaderIndex, null, -1, mappingMode);
    } //AddPair
    public void AddPair(int srcHeaderIndex, int dstHeaderIndex, string dstType, int dstTypeIndex = -1, EMappingMode mappingMode = EMappingMode.Set)
    {
      // Only the two header indexes are range-checked; dstType and dstTypeIndex are stored as
      // given.
      if (srcHeaderIndex < 0 || srcHeaderIndex >= SrcHeaders.Count || dstHeaderIndex < 0 || dstHeaderIndex >= DstHeaders.Count) throw new ArgumentException();
      Pair pair = new Pair(this);
      pair.srcHeaderIndex = srcHeaderIndex;
      pair.dstHeaderIndex = dstHeaderIndex;
      pair.dstHeaderType = dstType;
      pair.dstHeaderTypeIndex = dstTypeIndex;
      pair.eMode = mappingMode;
      //
      Pairs.Add(pair);
    } //AddPair

    //Saves content into file with specified filename, sets Filename & DisplayName
    public void Save(String sFilename)
    {
      // The file is written as UTF-8. Filename, FileLMT and DisplayName change only after the
      // write succeeds; I/O exceptions propagate to the caller.
      File.WriteAllText(sFilename, ToCsv(), Encoding.UTF8);
      Filename = sFilename;
      FileLMT = File.GetLastWriteTimeUtc(sFilename);
      DisplayName = System.IO.Path.GetFileNameWithoutExtension(sFilename);
    } //Save

    //Reads current Filename's last write timestamp into DateTime object
    public DateTime? ReadFileLMT()
    {
      try
      {
        // Any failure, including a null or missing Filename, is caught and returns null.
        return (File.GetLastWriteTimeUtc(Filename));
      }
      catch { }
      return (null);
    } //ReadFileLMT

    //Returns CSV string (uses CsvTools class, uses system separator)
    public String ToCsv()
    {
      StringBuilder s;
      string sSep;
      Dictionary<string, int> dicSrcHeads, dicDstHeads;
      //
      sSep = CsvTools.SystemSeparator.ToString();
      //
      s = new StringBuilder(16384);
      // Each dictionary counts how many headers share a lowercase name. A count above 1 makes a
      // name ambiguous, and Map rows then add a \I= index. Example: source headers "Name", "name",
      // "Phone" give name=2 and phone=1, so a pair on index 1 is written as "name\I=1".
      dicSrcHeads = new Dictionary<string, int>();
      dicDstHeads = new Dictionary<string, int>();
      //Count use of Source Headers
      for (int i = 0; i < SrcHeaders.Count; i++)
      {
        string key = SrcHeaders[i].Name.ToLower();
        int idx;
        if (!dicSrcHeads.TryGetValue(key, out idx))
        {
          idx = 0;
        }
        dicSrcHeads[key] = ++idx;
      }
      //Count use of Destination Headers, don't count grouped headers if DstType==Custom (they use one main header without column)
      for (int i = 0; i < DstHeaders.Count; i++)
      {
        CsvHeader h = DstHeaders[i];
        // For Custom, grouped destination headers are written as group rows and referenced by
        // group name, so they are left out of the duplicate count.
        if (DstType != ECsvType.Custom || !h.IsGrouped)
        {
          // SavedName is also used when writing, so the counts are keyed by the same strings the
          // file holds.
          string key = SavedName(h).ToLower();
          int idx;
          if (!dicDstHeads.TryGetValue(key, out idx))
          {
            idx = 0;
          }
          dicDstHeads[key] = ++idx;
        }
      }
      //Add header
      s.Append(CSVPROFILE_SIGNATURE);
      // Every row is padded to six cells; here the signature plus five separators.
      for (int i = 1; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      //Add static data (optional locale parameter for non-outlook types are omitted)
      s.Append(CSVPROFILE_SRC_TYPE + sSep + CsvTools.EscapeString(CsvTools.CsvType2String(SrcType), ECsvTextQualifer.DoubleQuotes, sSep));
      // The key and value fill two cells, so four more separators bring the row to six.
      for (int i = 2; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      s.Append(CSVPROFILE_SRC_OUTLOOK_LID + sSep + CsvTools.EscapeString(SrcOutlookLID, ECsvTextQualifer.DoubleQuotes, sSep));
      for (int i = 2; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      //Add complete Source Headers
      for (int i = 0; i < SrcHeaders.Count; i++)
      {
        s.Append(CSVPROFILE_SRC_HEADER + sSep + CsvTools.EscapeString(SrcHeaders[i].Name, ECsvTextQualifer.DoubleQuotes, sSep));
        for (int k = 2; k < 6; k++) s.Append(sSep);
        s.Append("\r\n");
      }
      //Add static data (optional locale parameter for non-outlook types are omitted)
      s.Append(CSVPROFILE_DST_TYPE + sSep + CsvTools.EscapeString(CsvTools.CsvType2String(DstType), ECsvTextQualifer.DoubleQuotes, sSep));
      for (int i = 2; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      s.Append(CSVPROFILE_DST_OUTLOOK_LID + sSep + CsvTools.EscapeString(DstOutlookLID, ECsvTextQualifer.DoubleQuotes, sSep));
      for (int i = 2; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      s.Append(CSVPROFILE_DST_CODEPAGE + sSep + CsvTools.EscapeString(DstCodepage.ToString(), ECsvTextQualifer.DoubleQuotes, sSep));
      for (int i = 2; i < 6; i++) s.Append(sSep);
      s.Append("\r\n");
      //Add complete Destination Headers
      for (int i = 0; i < DstHeaders.Count; i++)
      {
        CsvHeader h = DstHeaders[i];
        // idx counts the cells already used, so the padding loop still ends at six cells.
        int idx = 2;
        if (DstType != ECsvType.Custom || !h.IsGrouped)
        {
          s.Append(CSVPROFILE_DST_HEADER + sSep + CsvTools.EscapeString(SavedName(h), ECsvTextQualifer.DoubleQuotes, sSep));
        }
        else
        {
          // A grouped Custom header is written as group name plus group property name in the third
          // cell; Load rebuilds it as "<group> 1 - <property>".
          s.Append(CSVPROFILE_DST_HEADER + sSep + CsvTools.EscapeString(h.GroupName, ECsvTextQualifer.DoubleQuotes, sSep) + sSep + CsvTools.EscapeString(h.GroupPropName, ECsvTextQualifer.DoubleQuotes, sSep));
          idx++;
        }
        for (int k = idx; k < 6; k++) s.Append(sSep);
        s.Append("\r\n");
      }
      //Add mappings
      for (int i = 0; i < Pairs.Count; i++)
      {
        Pair p = Pairs[i];
        CsvHeader srcHeader, dstHeader;
        string sSrcName, sDstName;
        int? nSrcIndex, nDstIndex;
        string sMapType, sMapTypeName, sMapTypeIdx;
        int idx;
        //
        srcHeader = p.srcHeader;
        dstHeader = p.dstHeader;
        //
        sSrcName = srcHeader.Name;
        // A source index is written only when the name is ambiguous; otherwise Load finds the
        // column by name.
        nSrcIndex = dicSrcHeads[sSrcName.ToLower()] > 1 ? p.srcHeaderIndex : (int?)null;
        //
        sDstName = dstHeader != null ? SavedName(dstHeader) : p.dstHeaderName;
        nDstIndex = null;
        sMapType = string.Empty;
        sMapTypeName = string.Empty;
        sMapTypeIdx = string.Empty;
        //
        sSrcName = EncodeHeaderName(sSrcName, nSrcIndex);
        if (DstType != ECsvType.Custom || dstHeader == null || !dstHeader.IsGrouped)
        {
          if (dstHeader != null)
          {
            // A custom name that is absent from the dictionary counts as 0, so it never gets an
            // index.
            if (!dicDstHeads.TryGetValue(sDstName.ToLower(), out idx))
            {
              idx = 0;
            }
            if (idx > 1)
            {
              nDstIndex = p.dstHeaderIndex;
            }
          }
          // The mapping mode is appended as \M= only when its numeric value is nonzero.
          sDstName = EncodeHeaderName(sDstName, nDstIndex, p.eMode);
        }
        else
        {
          // The grouped form has no place for \M=, so only EMappingMode.Set is expected here.
          Globals.Log.Assert(p.eMode == EMappingMode.Set, "CsvProfileUser.ToCsv", "513");
          // Map row for a grouped Custom header: group name, group property, pair type, and a type
          // index only when above 0.
          sDstName = EncodeHeaderName(dstHeader.GroupName, null);
          sMapType = dstHeader.GroupPropName;
          sMapTypeName = p.dstHeaderType;
          sMapTypeIdx = p.dstHeaderTypeIndex > 0 ? p.dstHeaderTypeIndex.ToString() : String.Empty;
        }
        //
        s.Append(CSVPROFILE_MAP);
        // Map row layout: key, source name, destination name, group property, type, type index;
        // always six cells.
        s.Append(sSep + CsvTools.EscapeString(sSrcName, ECsvTextQualifer.DoubleQuotes, sSep));
        s.Append(sSep + CsvTools.EscapeString(sDstName, ECsvTextQualifer.DoubleQuotes, sSep));
        s.Append(sSep + CsvTools.EscapeString(sMapType, ECsvTextQualifer.DoubleQuotes, sSep));
        s.Append(sSep + CsvTools.EscapeString(sMapTypeName, ECsvTextQualifer.DoubleQuotes, sSep));
        s.Append(sSep + CsvTools.EscapeString(sMapTypeIdx, ECsvTextQualifer.DoubleQuotes, sSep));
        s.Append("\r\n");
      }
      return (s.ToString());
    } //ToCsv

    //Result of LoadFromCsv
    public enum ELoadResult
    {
      /// <summary>
      /// Negative values are failures; only OK is zero.
      /// </summary>
      OK = 0,
      errUnknown = -1,
      errEmpty = -2,
      errNoSignature = -3,
      errInvalid = -4,
      errInvalidLocale = -5,
      errSharingViolation = -6,
    } //end of enum ELoadResult

    //Loads from CSV file, sets Filename & DisplayName
    public ELoadResult Load(String sFilename)
    {
      DateTime tLMT;
      CardConverter4Team.CsvCells cells = null;
      ECsvType? eSrcType;
      CCsvOutlookLocale locSrcOutlook;
      List<string> lstSrcHeader;
      ECsvType? eDstType;
      CCsvOutlookLocale locDstOutlook;
      int? nDstCodepage;
      List<string> lstDstHeaderFull;
      List<string> lstDstColName;
      List<string> lstDstGroupName;
      List<Pair> lstPairs;
      //
      eSrcType = null;
      locSrcOutlook = null;
      lstSrcHeader = new List<string>();
      eDstType = null;
      locDstOutlook = null;
      nDstCodepage = null;
      lstDstHeaderFull = new List<string>();
      lstDstColName = new List<string>();
      lstDstGroupName = new List<string>();
      lstPairs = new List<Pair>();
      //
      try
      {
        CsvFileInfo csvInfo;
        int hr;
        //
        csvInfo = new CsvFileInfo();
        hr = -1;
        // A sharing violation is reported on its own; any other load failure shows up as null or
        // empty cells.
        cells = CsvTools.LoadCsvCells(sFilename, out hr, csvInfo, null, false);
        if (hr == CsvTools.HRESULT_ERROR_SHARING_VIOLATION) return (ELoadResult.errSharingViolation);
        if (cells == null || cells.RowCount <= 0 || cells.ColCount <= 0) return (ELoadResult.errEmpty);
        //
        tLMT = File.GetLastWriteTimeUtc(sFilename);
        for (int iRow = 0; iRow < cells.RowCount; iRow++)
        {
          string[] row = (string[])cells.row[iRow];
          int rowCount = row != null ? row.Length : 0;
          if (iRow == 0)
          {
            string s = rowCount == 0 ? null : row[0];
            // The first row must begin with the signature; nothing after it is read otherwise.
            if (!string.IsNullOrEmpty(s) && string.Compare(s, CSVPROFILE_SIGNATURE, true) == 0) continue;
            return (ELoadResult.errNoSignature);
          }
          else
          {
            // Rows with fewer than two cells or an empty key are skipped rather than rejected.
            if (rowCount == 0 || rowCount < 2) continue;
            string s, val;
            s = row[0];
            val = (row[1] == null) ? string.Empty : row[1];
            //
            if (string.IsNullOrEmpty(s)) continue;
            //
            if (string.Compare(s, CSVPROFILE_SRC_TYPE, true) == 0)
            {
              // A second SrcType row is an error. Locale and header rows depend on an earlier type
              // row, so SrcType must come first.
              if (eSrcType != null) return (ELoadResult.errInvalid);
              eSrcType = CsvTools.String2CsvType(val);
              if (eSrcType == null) return (ELoadResult.errInvalid);
            }
            else if (string.Compare(s, CSVPROFILE_SRC_OUTLOOK_LID, true) == 0)
            {
              if (eSrcType == null) return (ELoadResult.errInvalid);
              if (locSrcOutlook != null) return (ELoadResult.errInvalid);
              // An empty locale row is accepted and does not count as set, so a later non-empty
              // row is still allowed.
              if (string.IsNullOrEmpty(val)) continue;
              locSrcOutlook = Globals.CsvLocales.Find(val);
              // A locale id missing from Globals.CsvLocales yields errInvalidLocale instead of
              // errInvalid.
              if (locSrcOutlook == null) return (ELoadResult.errInvalidLocale);
            }
            else if (string.Compare(s, CSVPROFILE_SRC_HEADER, true) == 0)
            {
              if (eSrcType == null) return (ELoadResult.errInvalid);
              lstSrcHeader.Add(val);
            }
            else if (string.Compare(s, CSVPROFILE_DST_TYPE, true) == 0)
            {
              if (eDstType != null) return (ELoadResult.errInvalid);
              eDstType = CsvTools.String2CsvType(val);
              if (eDstType == null) return (ELoadResult.errInvalid);
            }
            else if (string.Compare(s, CSVPROFILE_DST_OUTLOOK_LID, true) == 0)
            {
              if (eDstType == null) return (ELoadResult.errInvalid);
              if (locDstOutlook != null) return (ELoadResult.errInvalid);
              if (string.IsNullOrEmpty(val)) continue;
              locDstOutlook = Globals.CsvLocales.Find(val);
              if (locDstOutlook == null) return (ELoadResult.errInvalidLocale);
            }
            else if (string.Compare(s, CSVPROFILE_DST_CODEPAGE, true) == 0)
            {
              if (eDstType == null) return (ELoadResult.errInvalid);
              if (nDstCodepage != null) return (ELoadResult.errInvalid);
              int v;
              // The codepage must be a non-negative integer; it is stored without further checks.
              if (!int.TryParse(val, out v) || v < 0) return (ELoadResult.errInvalid);
              nDstCodepage = v;
            }
            else if (string.Compare(s, CSVPROFILE_DST_HEADER, true) == 0)
            {
              if (eDstType == null) return (ELoadResult.errInvalid);
              if (eDstType != ECsvType.Custom)
              {
                //No separator is defined (we need only column name)
                lstDstHeaderFull.Add(val);
              }
              else
              {
                string sFullName, sColName, sPropName;
                //
                sColName = null;
                // For Custom, a third cell marks a grouped header. Example:
                // "DstHeader;E-mail;Value" gives full name "E-mail 1 - Value", column "E-mail" and
                // group "Value".
                sPropName = rowCount < 3 ? null : row[2];
                //
                if (string.IsNullOrEmpty(sPropName))
                {
                  sFullName = val;
                }
                else
                {
                  sColName = val;
                  sFullName = sColName + " 1 - " + sPropName;
                }
                //
                lstDstHeaderFull.Add(sFullName);
                // These two lists stay parallel to lstDstHeaderFull only for Custom; Map lookups
                // read them only in that case.
                lstDstColName.Add(sColName);
                lstDstGroupName.Add(sPropName);
              }
            }
            else if (string.Compare(s, CSVPROFILE_MAP, true) == 0)
            {
              // A Map row needs both types defined above it, and it resolves names against the
              // header rows read so far, so header rows must precede Map rows.
              if (eSrcType == null || eDstType == null) return (ELoadResult.errInvalid);
              if (rowCount < 3) return (ELoadResult.errInvalid);
              int idxSrcHeader;
              string sSrcHeader;
              int idxDstHeader;
              EMappingMode eMode;
              string sDstColumn;
              string sDstColumnShrt;
              string sDstHeader;
              string sDstProp;
              string sDstPropIndex;
              int? nDstPropIndex;
              Pair pair;
              //
              idxSrcHeader = -1;
              // A malformed \ command makes the decode return null, which is rejected just below.
              sSrcHeader = DecodeHeaderName(row[1], out idxSrcHeader);
              idxDstHeader = -1;
              eMode = EMappingMode.Set;
              // A non-empty fourth cell selects the grouped form, where the third cell is the
              // group column; otherwise the third cell is a full header name.
              sDstColumn = rowCount > 3 ? row[3] : null;
              sDstColumnShrt = string.IsNullOrEmpty(sDstColumn) ? null : DecodeHeaderName(row[2], out idxDstHeader, out eMode);
              sDstHeader = !string.IsNullOrEmpty(sDstColumn) ? null : DecodeHeaderName(row[2], out idxDstHeader, out eMode);
              sDstProp = rowCount > 4 ? row[4] : null;
              sDstPropIndex = rowCount > 5 ? row[5] : null;
              nDstPropIndex = -1;
              if (sSrcHeader == null || (sDstHeader == null && (string.IsNullOrEmpty(sDstColumnShrt) || string.IsNullOrEmpty(sDstColumn)))) return (ELoadResult.errInvalid);
              if (!string.IsNullOrEmpty(sDstPropIndex))
              {
                int v = -1;
                // A type index, when present, must be at least 1; when absent it stays -1.
                if (!int.TryParse(sDstPropIndex, out v) || v < 1) return (ELoadResult.errInvalid);
                nDstPropIndex = v;
              }
              // Without an \I= index, the first case-insensitive name match is taken.
              if (idxSrcHeader < 0)
              {
                for (int i = 0; i < lstSrcHeader.Count; i++)
                {
                  if (string.Compare(lstSrcHeader[i], sSrcHeader, true) == 0) { idxSrcHeader = i; break; }
                }
                if (idxSrcHeader < 0) return (ELoadResult.errInvalid); //invalid src column index & string
              }
              if (idxDstHeader < 0)
              {
                if (eDstType.Value != ECsvType.Custom || string.IsNullOrEmpty(sDstColumn))
                {
                  for (int i = 0; i < lstDstHeaderFull.Count; i++)
                  {
                    if (string.Compare(lstDstHeaderFull[i], sDstHeader, true) == 0) { idxDstHeader = i; break; }
                  }
                  // An unknown destination name is not an error: the pair keeps index -1 and
                  // becomes a custom header under that name.
                  if (idxDstHeader < 0) //Header does not exist?
                  {
                    if (string.IsNullOrEmpty(sDstHeader)) return (ELoadResult.errInvalid); //Must specify new header name
                    //Use new name, and mark it as custom
                    idxDstHeader = -1;
                  }
                }
                else
                {
                  for (int i = 0; i < lstDstHeaderFull.Count; i++)
                  {
                    // Grouped Custom columns match on both the column name and the group property.
                    if (string.Compare(lstDstColName[i], sDstColumnShrt, true) == 0 && string.Compare(lstDstGroupName[i], sDstColumn, true) == 0) { idxDstHeader = i; break; }
                  }
                  if (idxDstHeader < 0) return (ELoadResult.errInvalid); //Column does not exist?
                }
              }
              //
              pair = new Pair(this);
              pair.srcHeaderIndex = idxSrcHeader;
              pair.dstHeaderIndex = idxDstHeader;
              // The name is stored only for unresolved pairs; resolved pairs rely on the index.
              pair.dstHeaderName = idxDstHeader >= 0 ? null : sDstHeader;
              pair.dstHeaderType = sDstProp;
              pair.dstHeaderTypeIndex = nDstPropIndex.Value;
              pair.eMode = eMode;
              //
              lstPairs.Add(pair);
            }
            else
            {
              // Unknown keys are logged and skipped, so the load continues.
              Globals.Log.Error("CsvProfileUser.LoadFromCsv", 0, "Skipping Unknown Prop=" + s, sFilename);
            }
          } //if (iRow)...else...
        } //for(int iRow = 0; iRow < cells.RowCount; iRow++)
        //Make sure that minimal necessity is specified
        if (eSrcType == null) return (ELoadResult.errInvalid);
        // A locale read for a non-Outlook type is silently dropped.
        if (locSrcOutlook != null && eSrcType.Value != ECsvType.Outlook2000 && eSrcType.Value != ECsvType.Outlook2007 && eSrcType.Value != ECsvType.Outlook2013)
        {
          locSrcOutlook = null;
        }
        if (lstSrcHeader.Count == 0) return (ELoadResult.errInvalid);
        if (eDstType == null) return (ELoadResult.errInvalid);
        if (locDstOutlook != null && eDstType.Value != ECsvType.Outlook2000 && eDstType.Value != ECsvType.Outlook2007 && eDstType.Value != ECsvType.Outlook2013)
        {
          locDstOutlook = null;
        }
        if (lstDstHeaderFull.Count == 0 && eDstType.Value != ECsvType.None) return (ELoadResult.errInvalid);
        if (lstPairs.Count == 0) return (ELoadResult.errInvalid);
        //Define values
        Filename = sFilename;
        FileLMT = tLMT;
        DisplayName = System.IO.Path.GetFileNameWithoutExtension(sFilename);
        //Source
        CsvFileInfo si = new CsvFileInfo();
        SrcType = eSrcType.Value;
        SrcOutlookLID = locSrcOutlook != null ? locSrcOutlook.LID : null;
        // LoadFromList reports the type and locale it detects in si; the assert below only logs
        // when they differ from the stored values.
        if (!SrcHeaders.LoadFromList(lstSrcHeader, false, si))
        {
          return (ELoadResult.errUnknown);
        }
        Globals.Log.Assert(SrcType == si.CsvType && (SrcOutlookLID ?? string.Empty) == (si.OutlookLID ?? string.Empty), "CsvProfileUser.LoadFromCsv", "711");
        //Destination
        CsvFileInfo di = new CsvFileInfo();
        DstType = eDstType.Value;
        // With no codepage row, the default comes from the type and the resolved locale object.
        DstCodepage = nDstCodepage != null ? nDstCodepage.Value : CsvTools.GetDefaultCodepage(eDstType.Value, locDstOutlook);
        DstOutlookLID = locDstOutlook != null ? locDstOutlook.LID : null;
        // Destination headers are loaded only when some were listed; a None profile can have none.
        if (lstDstHeaderFull.Count > 0 && !DstHeaders.LoadFromList(lstDstHeaderFull, true, di))
        {
          return (ELoadResult.errUnknown);
        }
        Globals.Log.Assert(DstType == di.CsvType && (DstOutlookLID ?? string.Empty) == (di.OutlookLID ?? string.Empty), "CsvProfileUser.LoadFromCsv", "723");
        //Pairs
        Pairs = lstPairs;
        //
        return (ELoadResult.OK);
      }
      catch (Exception x)
      {
        // Any exception is logged and reported as errUnknown instead of propagating.
        Globals.Log.Error("CsvProfileUser.LoadFromCsv", x);
        return (ELoadResult.errUnknown);
      }
      finally
      {
        // Runs on every exit, including the early error returns inside the try.
        Globals.ReleaseComObject(cells);
      }
    } //Load

    //Name a destination header is saved under: a grouped one by its first column ("E-mail 1 - Value"), so that loading finds its group again
    private static string SavedName(CsvHeader h)
    {
      // Index 0 goes to BuildHeaderName for every grouped header.
      return h.IsGrouped ? CsvTools.BuildHeaderName(h.GroupCode, h.GroupPropCode, 0) : h.Name;
    } //SavedName

    //Escapes backslashes in header name and appends optional column index & mapping mode commands
    private string EncodeHeaderName(string sHeaderName, int? pnColumnIndex, EMappingMode? peMappingMode = null)
    {
      // Example: "A\B" with index 3 and mode 1 becomes "A\\B\I=3\M=1". Source names pass no mode,
      // so they never carry \M=.
      string s = sHeaderName.Replace(BACKSLASH, DOUBLE_BACKSLASH);
      if (pnColumnIndex != null)
      {
        s = s + CSVPROFILE_CMD_COLUMN_INDEX + pnColumnIndex.Value.ToString();
      }
      // A mode with numeric value 0 is omitted; decoding then falls back to EMappingMode.Set.
      if (peMappingMode != null && (int)peMappingMode.Value != 0)
      {
        s = s + CSVPROFILE_CMD_MAPPING_MODE + ((int)peMappingMode.Value).ToString();
      }
      return (s);
    } //EncodeHeaderName

    //Decodes header name (see EncodeHeaderName), returns null on invalid command
    private string DecodeHeaderName(string sName, out int nColumnIndex)
    {
      EMappingMode eMode;
      // Parses and discards any mapping mode, for source names.
      return (DecodeHeaderName(sName, out nColumnIndex, out eMode));
    } //DecodeHeaderName
    private string DecodeHeaderName(string sName, out int nColumnIndex, out EMappingMode eMappingMode)
    {
      nColumnIndex = -1;
      eMappingMode = EMappingMode.Set;
      // Empty input returns an empty string, not null, so callers treat it as a name rather than a
      // decode error.
      if (string.IsNullOrEmpty(sName)) return (string.Empty);
      //
      int pos = sName.IndexOf(BACKSLASH);
      while (pos >= 0)
      {
        // The backslash is escaped when a doubled backslash starts exactly at pos.
        if (pos == sName.IndexOf(DOUBLE_BACKSLASH, pos))
        {
          //Escaped backslash, keep single one
          sName = sName.Remove(pos, BACKSLASH.Length);
          pos += BACKSLASH.Length;
        }
        else
        {
          // A command runs to the next backslash or to the end of the name. Example:
          // "A\\B\I=3\M=1" gives "A\B", index 3 and mode 1.
          int next = sName.IndexOf(BACKSLASH, pos + BACKSLASH.Length);
          int len = (next < 0 ? sName.Length : next) - pos;
          string sCmd = sName.Substring(pos, len);
          if (sCmd.StartsWith(CSVPROFILE_CMD_COLUMN_INDEX, StringComparison.OrdinalIgnoreCase))
          {
            if (!int.TryParse(sCmd.Substring(CSVPROFILE_CMD_COLUMN_INDEX.Length), out nColumnIndex) || nColumnIndex < 0)
            {
              Globals.Log.Error("CsvProfileUser.DecodeHeaderName", "invalid column index in cmd(" + sCmd + ")");
              return (null);
            }
          }
          else if (sCmd.StartsWith(CSVPROFILE_CMD_MAPPING_MODE, StringComparison.OrdinalIgnoreCase))
          {
            int mode;
            if (!int.TryParse(sCmd.Substring(CSVPROFILE_CMD_MAPPING_MODE.Length), out mode))
            {
              Globals.Log.Error("CsvProfileUser.DecodeHeaderName", "invalid mapping mode in cmd(" + sCmd + ")");
              return (null);
            }
            // The mode is stored before the range check, so a rejected value stays in the out
            // parameter; only 0 and 1 are accepted.
            eMappingMode = (EMappingMode)mode;
            if (mode < 0 || mode > 1)
            {
              Globals.Log.Error("CsvProfileUser.DecodeHeaderName", "unknown mapping mode in cmd(" + sCmd + ")");
              return (null);
            }
          }
          else
          {
            Globals.Log.Error("CsvProfileUser.DecodeHeaderName", "unknown cmd(" + sCmd + ")");
            return (null);
          }
          // The command text is removed, so pos now points at whatever followed it.
          sName = sName.Remove(pos, len);
        }
        // pos may sit at the end after a removal, so the search stops there.
        pos = pos >= sName.Length ? -1 : sName.IndexOf(BACKSLASH, pos);
      }
      return (sName);
    } //DecodeHeaderName

    //Single pair of source and destination properties
    public class Pair
    {
      /// <summary>
      /// Index into the parent's SrcHeaders.
      /// </summary>
      public int srcHeaderIndex;
      /// <summary>
      /// -1 means the destination is a new header named by dstHeaderName.
      /// </summary>
      public int dstHeaderIndex;
      public string dstHeaderName;
      public string dstHeaderType;
      /// <summary>
      /// Values of 0 or below mean no type index; only positive values are saved or shown.
      /// </summary>
      public int dstHeaderTypeIndex;
      public EMappingMode eMode;
      //
      private CsvProfileUser m_parent;
      /// <summary>
      /// Resolved on each access against the parent's current headers; an out-of-range index gives
      /// null.
      /// </summary>
      public CsvHeader srcHeader { get { return ((m_parent != null && srcHeaderIndex >= 0 && srcHeaderIndex < m_parent.SrcHeaders.Count) ? m_parent.SrcHeaders[srcHeaderIndex] : null); } }
      public CsvHeader dstHeader { get { return ((m_parent != null && dstHeaderIndex >= 0) ? ((dstHeaderIndex < m_parent.DstHeaders.Count) ? m_parent.DstHeaders[dstHeaderIndex] : null) : null); } }
      //
      public Pair(CsvProfileUser parent)
      {
        m_parent = parent;
        srcHeaderIndex = -1;
        dstHeaderIndex = -1;
        dstHeaderName = null;
        dstHeaderType = null;
        dstHeaderTypeIndex = -1;
        eMode = EMappingMode.Set;
      }
      //Returns string representation of the pair: SrcHeader -> DstHeader [Type] [Type Index]
      public override string ToString()
      {
        string sSrc = string.Empty, sDst = string.Empty;
        // Without a parent no headers can be resolved, so the default object text is returned.
        if (m_parent == null) return (base.ToString());
        // Example output: "Name" -> "Full Name", with the type and [index] appended for grouped
        // Custom destinations; unresolved ends print "error".
        sSrc = (srcHeader == null) ? "error" : ("\"" + srcHeader.Name + "\"");
        if (dstHeaderIndex < 0)
        {
          sDst = string.IsNullOrEmpty(dstHeaderName) ? "error" : ("\"" + dstHeaderName + "\"");
        }
        else
        {
          sDst = (dstHeader == null) ? "error" : ("\"" + dstHeader.Name + "\"");
        }
        if (m_parent.DstType == ECsvType.Custom && dstHeader != null && dstHeader.IsGrouped)
        {
          sDst = sDst + " \"" + (dstHeaderType != null ? dstHeaderType : String.Empty) + "\"";
          if (dstHeaderTypeIndex > 0) sDst = sDst + " [" + dstHeaderTypeIndex.ToString() + "]";
        }
        return (string.Format("{0} -> {1}", sSrc, sDst));
      } //ToString
    } //end of Pair class

  } //end of CsvProfileUser class
} //end of namespace
