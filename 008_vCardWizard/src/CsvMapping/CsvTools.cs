/*
 * Loads CSV files into parsed cells and holds the conversions the CSV mapping code shares: quoting
 * and separator rules for writing rows, packing of grouped header codes, and name/code lookups for
 * groups, properties, CSV types and code pages. LoadCsvCells detects type, separator, code page
 * and locale into a CsvFileInfo, then loads and parses the content through Globals.CardConverter
 * and hands the cells to the caller. EscapeString and Cells2Row build output rows. Header codes
 * pack group, index and property into one int, and the name builders and the two lazily built
 * reverse dictionaries share one set of string constants.
 */
using System;
using System.Text;
using CardConverter4Team;

namespace vCardWizard.CsvMapping
{
    static class CsvTools
    {
        private const string MODULENAME = "CsvTools";

        public const int CSV_UNKNOWN = 0;
        public const int CSV_TITLE = 1;
        public const int CSV_JOB_TITLE = 8;
        public const int CSV_MOBILE_PHONE = 41;
        public const int CSV_EMAIL = 58;
        public const int CSV_NOTES = 78;
        public const int CSV_ANNIVERSARY = 50;
        public const int CSV_BIRTHDAY = 53;
        public const int CSV_GROUP_MEMBERSHIP = 102;

        /// <summary>
        /// Kept as a negative int because LoadCsvCells reports exceptions as negative HRESULTs in
        /// hr, so a caller can compare hr directly with this value.
        /// </summary>
        public const int HRESULT_ERROR_SHARING_VIOLATION = unchecked((int)0x80070020); // ERROR_SHARING_VIOLATION

        /// <summary>
        /// Header code layout: group in the top byte, a 16-bit index in bits 8 to 23, property in
        /// the low byte; the combined ID mask keeps group and property so SetGroupIndex can swap
        /// only the index.
        /// </summary>
        private const int _CSV_HEADER_N_MASK_ID_HI = unchecked((int)0xFF000000);
        private const int _CSV_HEADER_N_MASK_INDEX = unchecked((int)0x00FFFF00);
        private const int _CSV_HEADER_N_MASK_ID_LO = unchecked((int)0x000000FF);
        private const int _CSV_HEADER_N_MASK_ID = unchecked((int)0xFF0000FF);

        /// <summary>
        /// Flag sets passed unchanged to CsvContent.Parse; LoadCsvCells uses the first when
        /// bTrimCellsbyHeaderRow is true and the second otherwise.
        /// </summary>
        private const ECsvParseFlags PARSE_FLAGS_TRIM_BY_HEADER = (ECsvParseFlags)15;
        private const ECsvParseFlags PARSE_FLAGS_DEFAULT = (ECsvParseFlags)12;

        /// <summary>
        /// Returns the parsed cells, or null when the file is not CSV, has no content, or parses to
        /// zero rows or columns; in those cases hr is 0, while an exception gives null with a
        /// negative hr. fiOut, when given, is cleared and then filled with the detection results,
        /// so the caller can read them even when null is returned. The returned cells are not
        /// released here, so releasing them is left to the caller.
        /// </summary>
        public static CardConverter4Team.CsvCells LoadCsvCells(string sFilename, out int hr, CsvFileInfo fiOut = null, Int32? pcMaxRows = null, bool bTrimCellsbyHeaderRow = true, int nDefaultCodepage = 0)
        {
            ECsvParseFlags dwFlags = bTrimCellsbyHeaderRow ? PARSE_FLAGS_TRIM_BY_HEADER : PARSE_FLAGS_DEFAULT;
            CsvContent csvContent = null;
            CardConverter4Team.CsvCells csvCells = null;
            // Cleared only just before the successful return, so every early return and every
            // exception path releases the parsed cells in finally.
            bool bCleanup = true;

            hr = -1;

            // A caller-supplied CsvFileInfo is cleared first so nothing from an earlier load
            // remains in it.
            if (fiOut == null)
            {
                fiOut = new CsvFileInfo();
            }
            else
            {
                fiOut.Clear();
            }

            try
            {
                bool bNoCsv;
                string sError;

                // Detection writes straight into fiOut's members through out arguments, which C#
                // allows only for fields, so Separator, Codepage, OutlookLID and HasCustomHeaders
                // have to stay fields.
                fiOut.CsvType = Globals.CardConverter.AutodetectCsv3(sFilename, out bNoCsv, out fiOut.Separator, out sError, out fiOut.Codepage, out fiOut.OutlookLID, out fiOut.HasCustomHeaders);
                // From here on hr is 0, so a null result without an exception means no usable CSV
                // rather than an error.
                hr = 0;

                if (bNoCsv)
                {
                    return null;
                }

                // A detected code page wins; nDefaultCodepage is used only when detection reports
                // 0.
                csvContent = Globals.CardConverter.LoadCsvContent(sFilename, fiOut.Codepage != 0 ? fiOut.Codepage : nDefaultCodepage);
                if (csvContent.ContentLength == 0)
                {
                    return null;
                }
                csvContent.Separators = (ECsvSeparators)fiOut.Separator;
                csvContent.OutlookLID = fiOut.OutlookLID;
                csvCells = csvContent.Parse(pcMaxRows == null ? -1 : (Int32)pcMaxRows, 0, dwFlags, Type.Missing, Type.Missing);
                if (csvCells == null || csvCells.RowCount <= 0 || csvCells.ColCount <= 0)
                {
                    return null;
                }
                bCleanup = false;

                return csvCells;
            }
            catch (Exception exc)
            {
                int? nHResult = Globals.GetExceptionHResult(exc);

                // Keeps only a negative HRESULT: an exception carrying 0x80070020 comes back as
                // HRESULT_ERROR_SHARING_VIOLATION, while a missing or non-negative HRESULT becomes
                // -1, so hr is negative on every exception path.
                hr = nHResult == null || (int)nHResult >= 0 ? -1 : (int)nHResult;
                Globals.Log.Error(MODULENAME + ".LoadCsvCells", exc);
                return null;
            }
            finally
            {
                if (bCleanup)
                {
                    Globals.ReleaseComObject(csvCells);
                }
                // The loaded content is released on every path, success included, because only the
                // parsed cells leave this method.
                Globals.ReleaseComObject(csvContent);
            }
        }

        /// <summary>
        /// SingleQuote maps to an apostrophe; any other value is asserted to be DoubleQuotes and,
        /// once past the assertion, yields a double quote.
        /// </summary>
        public static char TextQualifer2Char(ECsvTextQualifer e)
        {
            if (e == ECsvTextQualifer.SingleQuote)
            {
                return '\'';
            }
            Globals.Log.Assert(e == ECsvTextQualifer.DoubleQuotes, MODULENAME, "94");
            return '"';
        }

        /// <summary>
        /// Returns the current culture's list separator only when it is a comma, semicolon or tab;
        /// any other separator, or an exception while reading culture data, falls back to a comma.
        /// A culture whose list separator is ";" yields ';'.
        /// </summary>
        public static char SystemSeparator
        {
            get
            {
                try
                {
                    string sSeparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    if (sSeparator == ",")
                        return ',';
                    if (sSeparator == ";")
                        return ';';
                    if (sSeparator == "\t")
                        return '\t';
                }
                catch { }

                return ',';
            }
        }

        /// <summary>
        /// Concatenates the flagged separators in the fixed order comma, semicolon, tab, space,
        /// then appends each custom character not yet present. Example: Comma|Tab with sCustom
        /// ";,|" starts as comma and tab, adds ';', skips the repeated ',' and ends with '|'.
        /// </summary>
        public static string Separators2String(ECsvSeparators e, string sCustom = null)
        {
            string s = string.Empty;

            if ((e & ECsvSeparators.Comma) != 0)
            {
                s += "," ;
            }
            if ((e & ECsvSeparators.Semicolon) != 0)
            {
                s += ";";
            }
            if ((e & ECsvSeparators.Tab) != 0)
            {
                s += "\t";
            }
            if ((e & ECsvSeparators.Space) != 0)
            {
                s += " ";
            }
            if (!string.IsNullOrEmpty(sCustom))
            {
                for (int i = 0; i < sCustom.Length; i++)
                {
                    bool b = false;

                    // The search stops at the first match; because s grows as characters are
                    // added, duplicates inside sCustom itself are dropped too.
                    for (int j = 0; !b && j < s.Length; j++)
                    {
                        b = (sCustom[i] == s[j]);
                    }
                    if (!b)
                    {
                        s += sCustom[i].ToString();
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// Wraps value in the qualifier when forced or when it contains CR, LF, semicolon, comma,
        /// either quote character, any character of sSeparators, a leading space or tab, or (for
        /// two or more characters) a trailing space or tab. Only the chosen qualifier is doubled
        /// inside, so with DoubleQuotes a"b becomes "a""b" and it's becomes "it's". null is treated
        /// as empty, and an empty value stays unquoted unless forced.
        /// </summary>
        public static string EscapeString(string value, ECsvTextQualifer eTextQualifer, string sSeparators, bool bForce = false)
        {
            char quote = TextQualifer2Char(eTextQualifer);
            bool needsEscaping = false;

            if (value == null)
            {
                value = string.Empty;
            }

            // sSeparators is read only when forcing is off and the fixed characters don't match,
            // and then it must not be null because ToCharArray is called on it.
            if (bForce)
            {
                needsEscaping = true;
            }
            else if (value.IndexOfAny("\r\n;,\"'".ToCharArray()) >= 0)
            {
                needsEscaping = true;
            }
            else if (value.IndexOfAny(sSeparators.ToCharArray()) >= 0)
            {
                needsEscaping = true;
            }
            else if (value.Length >= 1 && (value[0] == ' ' || value[0] == '\t') ||
                     value.Length >= 2 && (value[value.Length - 1] == ' ' || value[value.Length - 1] == '\t'))
            {
                needsEscaping = true; //Avoid leading/trailing spaces
            }
            else
            {
                needsEscaping = false;
            }

            if (needsEscaping)
            {
                string s = quote.ToString();

                if (value.IndexOf(quote) >= 0)
                {
                    // Doubling lets a reader tell an embedded qualifier from the closing one.
                    value = value.Replace(s, s + s);
                }

                value = string.Format("{0}{1}{0}", s, value);
            }

            return value;
        }

        /// <summary>
        /// Joins the escaped cells with sSeparator, which also serves as the separator set for
        /// escaping. Example: ["a", "b,c"] with ";" gives a;"b,c" because the comma is in the fixed
        /// trigger set. A null array yields an empty string, and null cells become empty, quoted
        /// only when bForceEscape is true.
        /// </summary>
        public static string Cells2Row(string[] arCells, ECsvTextQualifer eTextQualifer, string sSeparator, bool bForceEscape)
        {
            string sRow = string.Empty;
            int i, nCount = arCells == null ? 0 : arCells.Length;

            for (i = 0; i < nCount; i++)
            {
                sRow += string.Format("{0}{1}", i == 0 ? string.Empty : sSeparator, EscapeString(arCells[i] ?? string.Empty, eTextQualifer, sSeparator, bForceEscape));
            }

            return sRow;
        }

        /// <summary>
        /// True when the masked top byte is a positive int, which holds for group values 1 to 0x7F;
        /// 0 gives false, and so does a top byte of 0x80 or more, since the masked value is then
        /// negative.
        /// </summary>
        public static bool IsGroupedHeader(int eHeaderCode)
        {
            return ((eHeaderCode & _CSV_HEADER_N_MASK_ID_HI) > 0);
        }

        public static ECsvHeaderGroup GetGroupCode(int eHeaderCode)
        {
            // Casting to uint before the shift keeps the sign bit from spreading, so 0x03000205
            // gives group 3 and a top byte of 0x80 gives 0x80 rather than a negative number.
            return (ECsvHeaderGroup)((int)((uint)(eHeaderCode & _CSV_HEADER_N_MASK_ID_HI) >> 24));
        }

        public static ECsvHeaderGroupProp GetGroupPropCode(int eHeaderCode)
        {
            // Ungrouped codes have no property part, so -1 is returned; 0x00000205 gives -1 even
            // though its low byte is 5.
            if (IsGroupedHeader(eHeaderCode))
            {
                return (ECsvHeaderGroupProp)(eHeaderCode & _CSV_HEADER_N_MASK_ID_LO);
            }

            return (ECsvHeaderGroupProp)(-1);
        }

        public static Int32 GetGroupIndex(int eHeaderCode)
        {
            // Example: 0x03000205 masks to 0x00000200 and shifts right by 8 to index 2.
            return (eHeaderCode & (_CSV_HEADER_N_MASK_INDEX)) >> 8;
        }

        public static Int32 SetGroupIndex(int eHeaderCode, Int32 nIndex)
        {
            // Keeps group and property bits and replaces the index; an index wider than 16 bits is
            // cut by the mask, so SetGroupIndex(0x03000205, 7) gives 0x03000705 and an index of
            // 0x10000 becomes 0.
            return (eHeaderCode & _CSV_HEADER_N_MASK_ID) | ((nIndex << 8) & _CSV_HEADER_N_MASK_INDEX);
        }

        public static int BuildHeaderCode(ECsvHeaderGroup eGroup, ECsvHeaderGroupProp eProp, int nIndex=0)
        {
            // & binds tighter than |, so each part is masked before combining; group 3, property
            // 5, index 2 gives 0x03000000 | 0x00000200 | 0x00000005 = 0x03000205, which the
            // getters above split back into 3, 2 and 5.
            return ((int)eGroup << 24) & _CSV_HEADER_N_MASK_ID_HI |
                   ((nIndex << 8) & _CSV_HEADER_N_MASK_INDEX) |
                   ((int)eProp) & _CSV_HEADER_N_MASK_ID_LO;
        }

        /// <summary>
        /// Returns null when either part has no name; the Value property yields just the group
        /// name, such as "Phone", while other properties are appended, such as "Address City".
        /// </summary>
        public static string BuildHeaderDisplayName(ECsvHeaderGroup eGroup, ECsvHeaderGroupProp eProp)
        {
            string sGroup = GroupCode2Name(eGroup);
            string sGroupProp = GroupPropCode2Name(eProp);

            if (string.IsNullOrEmpty(sGroup) || string.IsNullOrEmpty(sGroupProp))
            {
                return null;
            }
            if (eProp == ECsvHeaderGroupProp.Value)
            {
                return sGroup;
            }

            return sGroup + " " + sGroupProp;
        }

        /// <summary>
        /// Shows the zero-based index as one-based: Phone, Value, 0 gives "Phone 1 - Value"; a
        /// negative index or an unnamed part yields null.
        /// </summary>
        public static string BuildHeaderName(ECsvHeaderGroup eGroup, ECsvHeaderGroupProp eProp, Int32 indexZB)
        {
            string sGroup = GroupCode2Name(eGroup);
            string sGroupProp = GroupPropCode2Name(eProp);

            if (string.IsNullOrEmpty(sGroup) || string.IsNullOrEmpty(sGroupProp) || indexZB < 0)
            {
                return null;
            }
            return string.Format("{0} {1} - {2}", sGroup, indexZB+1, sGroupProp);
        }

        public static string BuildHeaderInnerName(int code)
        {
            return BuildHeaderInnerName(GetGroupCode(code), GetGroupPropCode(code));
        }
        /// <summary>
        /// Same pattern as BuildHeaderName with '*' in place of the index, giving "Phone * -
        /// Value". Through the int overload above, an ungrouped code yields null because its
        /// property part is -1.
        /// </summary>
        public static string BuildHeaderInnerName(ECsvHeaderGroup eGroup, ECsvHeaderGroupProp eProp)
        {
            string sGroup = GroupCode2Name(eGroup);
            string sGroupProp = GroupPropCode2Name(eProp);

            if (string.IsNullOrEmpty(sGroup) || string.IsNullOrEmpty(sGroupProp))
            {
                return null;
            }
            return string.Format("{0} {1} - {2}", sGroup, '*', sGroupProp);
        }

        private const string STR_GROUP_EMAIL = "E-mail";
        private const string STR_GROUP_IM = "IM";
        private const string STR_GROUP_PHONE = "Phone";
        private const string STR_GROUP_ADDRESS = "Address";
        private const string STR_GROUP_ORGANIZATION = "Organization";
        private const string STR_GROUP_RELATION = "Relation";
        private const string STR_GROUP_EXTERNAL_ID = "External ID";
        private const string STR_GROUP_WEBSITE = "Website";
        private const string STR_GROUP_CALENDAR_LINK = "Calendar Link";
        private const string STR_GROUP_EVENT = "Event";
        private const string STR_GROUP_CUSTOM_FIELD = "Custom Field";
        private const string STR_GROUP_JOT = "Jot";

        private const string STR_GROUPPROP_TYPE = "Type";
        private const string STR_GROUPPROP_VALUE = "Value";
        private const string STR_GROUPPROP_IM_SERVICE = "Service";
        private const string STR_GROUPPROP_ADR_FORMATTED = "Formatted";
        private const string STR_GROUPPROP_ADR_STREET = "Street";
        private const string STR_GROUPPROP_ADR_CITY = "City";
        private const string STR_GROUPPROP_ADR_POBOX = "PO Box";
        private const string STR_GROUPPROP_ADR_STATE = "Region";
        private const string STR_GROUPPROP_ADR_POSTALCODE = "Postal Code";
        private const string STR_GROUPPROP_ADR_COUNTRY = "Country";
        private const string STR_GROUPPROP_ADR_NEIGHBORHOOD = "Extended Address";
        private const string STR_GROUPPROP_ORG_NAME = "Name";
        private const string STR_GROUPPROP_ORG_YOMINAME = "Yomi Name";
        private const string STR_GROUPPROP_ORG_TITLE = "Title";
        private const string STR_GROUPPROP_ORG_DEPARTMENT = "Department";
        private const string STR_GROUPPROP_ORG_SYMBOL = "Symbol";
        private const string STR_GROUPPROP_ORG_LOCATION = "Location";
        private const string STR_GROUPPROP_ORG_JOBDESC = "Job Description";

        /// <summary>
        /// Undefined yields null without an assertion; any unlisted value asserts and also yields
        /// null, so callers see null in both cases.
        /// </summary>
        public static string GroupCode2Name(ECsvHeaderGroup eGroup)
        {
            switch (eGroup)
            {
                case ECsvHeaderGroup.Undefined: return null;
                case ECsvHeaderGroup.Email: return STR_GROUP_EMAIL;
                case ECsvHeaderGroup.IM: return STR_GROUP_IM;
                case ECsvHeaderGroup.Phone: return STR_GROUP_PHONE;
                case ECsvHeaderGroup.Address: return STR_GROUP_ADDRESS;
                case ECsvHeaderGroup.Organization: return STR_GROUP_ORGANIZATION;
                case ECsvHeaderGroup.Relation: return STR_GROUP_RELATION;
                case ECsvHeaderGroup.ExternalId: return STR_GROUP_EXTERNAL_ID;
                case ECsvHeaderGroup.Website: return STR_GROUP_WEBSITE;
                case ECsvHeaderGroup.CalendarLink: return STR_GROUP_CALENDAR_LINK;
                case ECsvHeaderGroup.Event: return STR_GROUP_EVENT;
                case ECsvHeaderGroup.CustomField: return STR_GROUP_CUSTOM_FIELD;
                case ECsvHeaderGroup.Jot: return STR_GROUP_JOT;
                default:
                    Globals.Log.Assert(false, MODULENAME, "83");
                    break;
            }
            return null;
        }

        static System.Collections.Generic.Dictionary<string, ECsvHeaderGroup> m_mapGroupName2Code;
        /// <summary>
        /// Builds the name-to-group dictionary on first use from the same constants as
        /// GroupCode2Name, keyed in upper case so lookups ignore case: "phone" and "PHONE" both
        /// give Phone.
        /// </summary>
        public static ECsvHeaderGroup GroupName2Code(string sGroup)
        {
            if (m_mapGroupName2Code == null)
            {
                m_mapGroupName2Code = new System.Collections.Generic.Dictionary<string, ECsvHeaderGroup>();

                m_mapGroupName2Code[STR_GROUP_EMAIL.ToUpper()] = ECsvHeaderGroup.Email;
                m_mapGroupName2Code[STR_GROUP_IM.ToUpper()] = ECsvHeaderGroup.IM;
                m_mapGroupName2Code[STR_GROUP_PHONE.ToUpper()] = ECsvHeaderGroup.Phone;
                m_mapGroupName2Code[STR_GROUP_ADDRESS.ToUpper()] = ECsvHeaderGroup.Address;
                m_mapGroupName2Code[STR_GROUP_ORGANIZATION.ToUpper()] = ECsvHeaderGroup.Organization;
                m_mapGroupName2Code[STR_GROUP_RELATION.ToUpper()] = ECsvHeaderGroup.Relation;
                m_mapGroupName2Code[STR_GROUP_EXTERNAL_ID.ToUpper()] = ECsvHeaderGroup.ExternalId;
                m_mapGroupName2Code[STR_GROUP_WEBSITE.ToUpper()] = ECsvHeaderGroup.Website;
                m_mapGroupName2Code[STR_GROUP_CALENDAR_LINK.ToUpper()] = ECsvHeaderGroup.CalendarLink;
                m_mapGroupName2Code[STR_GROUP_EVENT.ToUpper()] = ECsvHeaderGroup.Event;
                m_mapGroupName2Code[STR_GROUP_CUSTOM_FIELD.ToUpper()] = ECsvHeaderGroup.CustomField;
                m_mapGroupName2Code[STR_GROUP_JOT.ToUpper()] = ECsvHeaderGroup.Jot;
            }

            ECsvHeaderGroup cGroup = ECsvHeaderGroup.Undefined;

            // A null or empty name keeps Undefined; for an unknown name TryGetValue overwrites
            // cGroup with the enum's default value.
            if (!string.IsNullOrEmpty(sGroup))
            {
                m_mapGroupName2Code.TryGetValue(sGroup.ToUpper(), out cGroup);
            }
            return cGroup;
        }


        /// <summary>
        /// Mirrors GroupCode2Name for properties: -1, the no-property value, maps to null quietly,
        /// while an unlisted value asserts and also yields null.
        /// </summary>
        public static string GroupPropCode2Name(ECsvHeaderGroupProp eProp)
        {
            switch (eProp)
            {
                case (ECsvHeaderGroupProp)(-1): return null;
                case ECsvHeaderGroupProp.Type: return STR_GROUPPROP_TYPE;
                case ECsvHeaderGroupProp.Value: return STR_GROUPPROP_VALUE;
                case ECsvHeaderGroupProp.IMService: return STR_GROUPPROP_IM_SERVICE;
                case ECsvHeaderGroupProp.AdrFormatted: return STR_GROUPPROP_ADR_FORMATTED;
                case ECsvHeaderGroupProp.AdrStreet: return STR_GROUPPROP_ADR_STREET;
                case ECsvHeaderGroupProp.AdrCity: return STR_GROUPPROP_ADR_CITY;
                case ECsvHeaderGroupProp.AdrPoBox: return STR_GROUPPROP_ADR_POBOX;
                case ECsvHeaderGroupProp.AdrState: return STR_GROUPPROP_ADR_STATE;
                case ECsvHeaderGroupProp.AdrPostalCode: return STR_GROUPPROP_ADR_POSTALCODE;
                case ECsvHeaderGroupProp.AdrCountry: return STR_GROUPPROP_ADR_COUNTRY;
                case ECsvHeaderGroupProp.AdrNeighborhood: return STR_GROUPPROP_ADR_NEIGHBORHOOD;
                case ECsvHeaderGroupProp.OrgName: return STR_GROUPPROP_ORG_NAME;
                case ECsvHeaderGroupProp.OrgYomiName: return STR_GROUPPROP_ORG_YOMINAME;
                case ECsvHeaderGroupProp.OrgTitle: return STR_GROUPPROP_ORG_TITLE;
                case ECsvHeaderGroupProp.OrgDepartment: return STR_GROUPPROP_ORG_DEPARTMENT;
                case ECsvHeaderGroupProp.OrgSymbol: return STR_GROUPPROP_ORG_SYMBOL;
                case ECsvHeaderGroupProp.OrgLocation: return STR_GROUPPROP_ORG_LOCATION;
                case ECsvHeaderGroupProp.OrgJobDescription: return STR_GROUPPROP_ORG_JOBDESC;
                default:
                    Globals.Log.Assert(false, MODULENAME, "482");
                    break;
            }
            return null;
        }

        static System.Collections.Generic.Dictionary<string, ECsvHeaderGroupProp> m_mapGroupPropName2Code;
        public static ECsvHeaderGroupProp GroupPropName2Code(string sProp)
        {
            if (m_mapGroupPropName2Code == null)
            {
                m_mapGroupPropName2Code = new System.Collections.Generic.Dictionary<string, ECsvHeaderGroupProp>();

                m_mapGroupPropName2Code[STR_GROUPPROP_TYPE.ToUpper()] = ECsvHeaderGroupProp.Type;
                m_mapGroupPropName2Code[STR_GROUPPROP_VALUE.ToUpper()] = ECsvHeaderGroupProp.Value;
                m_mapGroupPropName2Code[STR_GROUPPROP_IM_SERVICE.ToUpper()] = ECsvHeaderGroupProp.IMService;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_FORMATTED.ToUpper()] = ECsvHeaderGroupProp.AdrFormatted;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_STREET.ToUpper()] = ECsvHeaderGroupProp.AdrStreet;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_CITY.ToUpper()] = ECsvHeaderGroupProp.AdrCity;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_POBOX.ToUpper()] = ECsvHeaderGroupProp.AdrPoBox;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_STATE.ToUpper()] = ECsvHeaderGroupProp.AdrState;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_POSTALCODE.ToUpper()] = ECsvHeaderGroupProp.AdrPostalCode;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_COUNTRY.ToUpper()] = ECsvHeaderGroupProp.AdrCountry;
                m_mapGroupPropName2Code[STR_GROUPPROP_ADR_NEIGHBORHOOD.ToUpper()] = ECsvHeaderGroupProp.AdrNeighborhood;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_NAME.ToUpper()] = ECsvHeaderGroupProp.OrgName;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_YOMINAME.ToUpper()] = ECsvHeaderGroupProp.OrgYomiName;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_TITLE.ToUpper()] = ECsvHeaderGroupProp.OrgTitle;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_DEPARTMENT.ToUpper()] = ECsvHeaderGroupProp.OrgDepartment;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_SYMBOL.ToUpper()] = ECsvHeaderGroupProp.OrgSymbol;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_LOCATION.ToUpper()] = ECsvHeaderGroupProp.OrgLocation;
                m_mapGroupPropName2Code[STR_GROUPPROP_ORG_JOBDESC.ToUpper()] = ECsvHeaderGroupProp.OrgJobDescription;
            }

            ECsvHeaderGroupProp cProp = (ECsvHeaderGroupProp)(-1);

            if (!string.IsNullOrEmpty(sProp))
            {
                // The reset is needed because a failed TryGetValue sets cProp to the enum's
                // default value, so without it unknown names would not give -1 the way null and
                // empty names do.
                if (!m_mapGroupPropName2Code.TryGetValue(sProp.ToUpper(), out cProp))
                {
                    cProp = (ECsvHeaderGroupProp)(-1);
                }
            }
            return cProp;
        }

        /// <summary>
        /// These strings are the ones String2CsvType reads back: GoogleLegacy and Google both give
        /// "Office365", which reads back as Google, and Yahoo gives "Google", which reads back as
        /// Yahoo.
        /// </summary>
        public static string CsvType2String(ECsvType eCsvType)
        {
            switch (eCsvType)
            {
                case ECsvType.Unknown: return "Unknown";
                case ECsvType.Outlook: return "Outlook";
                case ECsvType.GoogleLegacy: return "Office365";
                case ECsvType.Google: return "Office365";
                case ECsvType.Nokia: return "Nokia";
                case ECsvType.Yahoo: return "Google";
                case ECsvType.Outlook365: return "Outlook365";
                default:
                    Globals.Log.Assert(false, MODULENAME, "605");
                    return eCsvType.ToString().Substring(6); //does the job
            }
        }

        public static ECsvType? String2CsvType(string sCsvType)
        {
            // Matching ignores case and null is treated as empty; any unmatched string, empty
            // included, returns null rather than Unknown.
            switch ((sCsvType ?? string.Empty).ToLower())
            {
                case "unknown": return ECsvType.Unknown;
                case "outlook": return ECsvType.Outlook;
                case "office365": return ECsvType.Google;
                case "nokia": return ECsvType.Nokia;
                case "google": return ECsvType.Yahoo;
                case "outlook365": return ECsvType.Outlook365;
                default: return null;
            }
        }

        public static int GetDefaultCodepage(ECsvType csvType, string sLID)
        {
            // A null or empty LID passes a null locale, which for Outlook makes the result 0.
            return GetDefaultCodepage(csvType, string.IsNullOrEmpty(sLID) ? null : Globals.CsvLocales.Find(sLID));
        }

        public static int GetDefaultCodepage(ECsvType csvType, CCsvOutlookLocale locale)
        {
            // Only Outlook depends on the locale; the Google types use UTF-8 (65001), Nokia and
            // Yahoo UTF-16 little-endian (1200), and Outlook365, Unknown or any other value
            // asserts and falls back to UTF-8.
            switch (csvType)
            {
                case ECsvType.Outlook: //code page depends on Outlook version/lid
                    if (locale == null)
                    {
                        // 0 means no code page is preset, matching how LoadCsvCells treats a
                        // detected 0 and how Codepage2Encoding maps 0 to Encoding.Default.
                        return 0; //no pre-claim...
                    }
                    return locale.Codepage;
                case ECsvType.GoogleLegacy: return System.Text.Encoding.UTF8.CodePage;
                case ECsvType.Google: return System.Text.Encoding.UTF8.CodePage;
                case ECsvType.Nokia: return System.Text.Encoding.Unicode.CodePage;
                case ECsvType.Yahoo: return System.Text.Encoding.Unicode.CodePage;
                default:
                    Globals.Log.Assert(false, MODULENAME + ".GetDefaultCodepage", "550");
                    return System.Text.Encoding.UTF8.CodePage;
            }
        }
        /// <summary>
        /// A code page of 0 or below, or one that GetEncoding rejects (logged), gives
        /// Encoding.Default; 65001 gives UTF-8.
        /// </summary>
        public static Encoding Codepage2Encoding(int codepage)
        {
            Encoding encoding = null;

            if (codepage > 0) //Default=0
            {
                try
                {
                    encoding = Encoding.GetEncoding(codepage);
                }
                catch (Exception exc)
                {
                    Globals.Log.Error(MODULENAME + ".Codepage2Encoding", exc);
                }
            }

            return encoding ?? Encoding.Default;
        }
    }
}
