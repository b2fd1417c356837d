using System;

namespace CardConverter4Team
{
    /// <summary>CSV dialect. The application spells it several ways; names with one value are the same dialect.</summary>
    public enum ECsvType
    {
        Unknown = 0,
        None = Unknown,
        CET_UNKNOWN = Unknown,

        /// <summary>Desktop Outlook, English or localised headers (the LID tells the language).</summary>
        Outlook = 1,
        OutlookLoc = Outlook,
        cenOutlook = Outlook,
        CET_MS_OUTLOOK_PEOPLE_LOCALIZED = Outlook,
        Outlook2000 = Outlook,
        Outlook2007 = Outlook,
        Outlook2013 = Outlook,

        /// <summary>Google Contacts ("E-mail 1 - Value" style grouped headers).</summary>
        Google = 2,
        cenGeneric = Google,

        GoogleLegacy = 3,
        Nokia = 4,
        Yahoo = 5,

        /// <summary>Outlook on the web / Outlook 365 people export.</summary>
        Outlook365 = 6,
        cenOutlookNew = Outlook365,
        Outlook365Loc = Outlook365,

        Outlook2010 = 7,
        CET_MS_OUTLOOK2010PLUS = Outlook2010,

        Outlook365En = 8,
        Plain = 9,
        Custom = 10,
    }

    /// <summary>Named header tables.</summary>
    public enum ECsvHeaders
    {
        ECsvHeaders_Outlook2010_US = 1,
        ECsvHeaders_Outlook2010_RU = 2,
    }

    /// <summary>Group of a grouped header code (top byte of the code).</summary>
    public enum ECsvHeaderGroup
    {
        Undefined = 0,
        Email = 1,
        IM = 2,
        Phone = 3,
        Address = 4,
        Organization = 5,
        CHG_ORGANIZATION = Organization,
        Relation = 6,
        ExternalId = 7,
        Website = 8,
        CalendarLink = 9,
        Event = 10,
        CustomField = 11,
        Jot = 12,
    }

    /// <summary>Property of a grouped header code (low byte of the code).</summary>
    public enum ECsvHeaderGroupProp
    {
        Plain = 0,
        Type = 1,
        Value = 2,
        IMService = 3,
        AdrFormatted = 4,
        AdrStreet = 5,
        AdrCity = 6,
        AdrPoBox = 7,
        AdrState = 8,
        AdrPostalCode = 9,
        AdrCountry = 10,
        AdrNeighborhood = 11,
        OrgName = 12,
        OrgYomiName = 13,
        OrgTitle = 14,
        OrgDepartment = 15,
        OrgSymbol = 16,
        OrgLocation = 17,
        OrgJobDescription = 18,
    }

    /// <summary>Options of <see cref="CsvContent.Parse(int, int, ECsvParseFlags, object, object)"/>.</summary>
    [Flags]
    public enum ECsvParseFlags
    {
        None = 0,
        /// <summary>Cells to the right of the header row's last column are dropped.</summary>
        TrimByHeaderRow = 1,
        /// <summary>The column count is the header row's width.</summary>
        ColCountByHeaderRow = 2,
        /// <summary>Rows whose cells are all empty are skipped.</summary>
        SkipEmptyRows = 4,
        /// <summary>Spaces around unquoted cells are removed.</summary>
        TrimSpaces = 8,
    }

    /// <summary>Options of <see cref="CsvCells.PlainCsvEx"/>.</summary>
    [Flags]
    public enum EPlainCsvFlags
    {
        None = 0,
        /// <summary>Quotes are ordinary characters.</summary>
        IgnoreEscapeCharacters = 1,
        /// <summary>A line splits at its first separator only (two cells).</summary>
        TreatOnlyFirstSeparatorAsSeparator = 2,
    }

    /// <summary>Options for reading spreadsheet cells.</summary>
    [Flags]
    public enum EXlsFlags
    {
        None = 0,
        /// <summary>Header names get a capital first letter ("Fn", "Org", "Note").</summary>
        Xls_Header_CapitalFirstChars = 1,
        /// <summary>Header names are the language-independent ones.</summary>
        Xls_Header_UseSystemNames = 2,
    }
}
