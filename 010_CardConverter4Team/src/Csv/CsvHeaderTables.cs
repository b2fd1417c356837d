using System;
using System.Collections.Generic;
using System.Text;

namespace CardConverter4Team
{
    /// <summary>
    /// Header tables of the CSV dialects. A simple header code is the column's 1-based position in
    /// the English desktop Outlook export (1 Title ... 92 Web Page); fields Outlook has no column for
    /// continue from 93. Grouped codes are <c>group &lt;&lt; 24 | index &lt;&lt; 8 | prop</c>.
    /// </summary>
    internal static class CsvHeaderTables
    {
        public const int CSV_TITLE = 1, CSV_FIRST_NAME = 2, CSV_MIDDLE_NAME = 3, CSV_LAST_NAME = 4, CSV_SUFFIX = 5,
            CSV_COMPANY = 6, CSV_DEPARTMENT = 7, CSV_JOB_TITLE = 8,
            CSV_BUSINESS_STREET = 9, CSV_BUSINESS_STREET2 = 10, CSV_BUSINESS_STREET3 = 11, CSV_BUSINESS_CITY = 12,
            CSV_BUSINESS_STATE = 13, CSV_BUSINESS_POSTAL_CODE = 14, CSV_BUSINESS_COUNTRY = 15,
            CSV_HOME_STREET = 16, CSV_HOME_STREET2 = 17, CSV_HOME_STREET3 = 18, CSV_HOME_CITY = 19,
            CSV_HOME_STATE = 20, CSV_HOME_POSTAL_CODE = 21, CSV_HOME_COUNTRY = 22,
            CSV_OTHER_STREET = 23, CSV_OTHER_STREET2 = 24, CSV_OTHER_STREET3 = 25, CSV_OTHER_CITY = 26,
            CSV_OTHER_STATE = 27, CSV_OTHER_POSTAL_CODE = 28, CSV_OTHER_COUNTRY = 29,
            CSV_ASSISTANT_PHONE = 30, CSV_BUSINESS_FAX = 31, CSV_BUSINESS_PHONE = 32, CSV_BUSINESS_PHONE2 = 33,
            CSV_CALLBACK = 34, CSV_CAR_PHONE = 35, CSV_COMPANY_MAIN_PHONE = 36, CSV_HOME_FAX = 37, CSV_HOME_PHONE = 38,
            CSV_HOME_PHONE2 = 39, CSV_ISDN = 40, CSV_MOBILE_PHONE = 41, CSV_OTHER_FAX = 42, CSV_OTHER_PHONE = 43,
            CSV_PAGER = 44, CSV_PRIMARY_PHONE = 45, CSV_RADIO_PHONE = 46, CSV_TTYTDD_PHONE = 47, CSV_TELEX = 48,
            CSV_ACCOUNT = 49, CSV_ANNIVERSARY = 50, CSV_ASSISTANT_NAME = 51, CSV_BILLING_INFORMATION = 52,
            CSV_BIRTHDAY = 53, CSV_BUSINESS_POBOX = 54, CSV_CATEGORIES = 55, CSV_CHILDREN = 56, CSV_DIRECTORY_SERVER = 57,
            CSV_EMAIL = 58, CSV_EMAIL_TYPE = 59, CSV_EMAIL_DISPLAY_NAME = 60,
            CSV_EMAIL2 = 61, CSV_EMAIL2_TYPE = 62, CSV_EMAIL2_DISPLAY_NAME = 63,
            CSV_EMAIL3 = 64, CSV_EMAIL3_TYPE = 65, CSV_EMAIL3_DISPLAY_NAME = 66,
            CSV_GENDER = 67, CSV_GOVERNMENT_ID = 68, CSV_HOBBY = 69, CSV_HOME_POBOX = 70, CSV_INITIALS = 71,
            CSV_FREE_BUSY = 72, CSV_KEYWORDS = 73, CSV_LANGUAGE = 74, CSV_LOCATION = 75, CSV_MANAGER_NAME = 76,
            CSV_MILEAGE = 77, CSV_NOTES = 78, CSV_OFFICE_LOCATION = 79, CSV_ORGANIZATIONAL_ID = 80, CSV_OTHER_POBOX = 81,
            CSV_PRIORITY = 82, CSV_PRIVATE = 83, CSV_PROFESSION = 84, CSV_REFERRED_BY = 85, CSV_SENSITIVITY = 86,
            CSV_SPOUSE = 87, CSV_USER1 = 88, CSV_USER2 = 89, CSV_USER3 = 90, CSV_USER4 = 91, CSV_WEB_PAGE = 92,
            CSV_NAME = 93, CSV_NICKNAME = 94, CSV_FIRST_NAME_YOMI = 95, CSV_MIDDLE_NAME_YOMI = 96, CSV_LAST_NAME_YOMI = 97,
            CSV_COMPANY_YOMI = 98, CSV_MAIDEN_NAME = 99, CSV_IM_ADDRESS = 100, CSV_PERSONAL_WEB_PAGE = 101,
            CSV_GROUP_MEMBERSHIP = 102, CSV_FILE_AS = 103, CSV_SCHOOL = 104;

        /// <summary>Desktop Outlook, English: position i holds the header of code i + 1.</summary>
        public static readonly string[] OutlookEn =
        {
            "Title", "First Name", "Middle Name", "Last Name", "Suffix", "Company", "Department", "Job Title",
            "Business Street", "Business Street 2", "Business Street 3", "Business City", "Business State",
            "Business Postal Code", "Business Country/Region",
            "Home Street", "Home Street 2", "Home Street 3", "Home City", "Home State", "Home Postal Code", "Home Country/Region",
            "Other Street", "Other Street 2", "Other Street 3", "Other City", "Other State", "Other Postal Code", "Other Country/Region",
            "Assistant's Phone", "Business Fax", "Business Phone", "Business Phone 2", "Callback", "Car Phone",
            "Company Main Phone", "Home Fax", "Home Phone", "Home Phone 2", "ISDN", "Mobile Phone", "Other Fax",
            "Other Phone", "Pager", "Primary Phone", "Radio Phone", "TTY/TDD Phone", "Telex",
            "Account", "Anniversary", "Assistant's Name", "Billing Information", "Birthday", "Business Address PO Box",
            "Categories", "Children", "Directory Server",
            "E-mail Address", "E-mail Type", "E-mail Display Name", "E-mail 2 Address", "E-mail 2 Type", "E-mail 2 Display Name",
            "E-mail 3 Address", "E-mail 3 Type", "E-mail 3 Display Name",
            "Gender", "Government ID Number", "Hobby", "Home Address PO Box", "Initials", "Internet Free Busy", "Keywords",
            "Language", "Location", "Manager's Name", "Mileage", "Notes", "Office Location", "Organizational ID Number",
            "Other Address PO Box", "Priority", "Private", "Profession", "Referred By", "Sensitivity", "Spouse",
            "User 1", "User 2", "User 3", "User 4", "Web Page",
        };

        /// <summary>Older English spellings of <see cref="OutlookEn"/> columns.</summary>
        static readonly Dictionary<int, string> s_outlookEnAlt = new Dictionary<int, string>
        {
            { CSV_BUSINESS_COUNTRY, "Business Country" }, { CSV_HOME_COUNTRY, "Home Country" }, { CSV_OTHER_COUNTRY, "Other Country" },
        };

        /// <summary>Desktop Outlook, Russian, in the order of <see cref="OutlookEn"/>.</summary>
        public static readonly string[] OutlookRu =
        {
            "Обращение", "Имя", "Отчество", "Фамилия", "Суффикс", "Организация", "Отдел", "Должность",
            "Улица (раб. адрес)", "Улица 2 (раб. адрес)", "Улица 3 (раб. адрес)", "Город (раб. адрес)", "Область (раб. адрес)",
            "Индекс (раб. адрес)", "Страна или регион (раб. адрес)",
            "Улица (дом. адрес)", "Улица 2 (дом. адрес)", "Улица 3 (дом. адрес)", "Город (дом. адрес)", "Область (дом. адрес)",
            "Почтовый индекс (дом. адрес)", "Страна или регион (дом. адрес)",
            "Улица (другой адрес)", "Улица 2 (другой адрес)", "Улица 3 (другой адрес)", "Город (другой адрес)",
            "Область (другой адрес)", "Почтовый индекс (другой адрес)", "Страна или регион (другой адрес)",
            "Телефон помощника", "Рабочий факс", "Рабочий телефон", "Телефон раб. 2", "Обратный вызов", "Телефон в машине",
            "Основной телефон организации", "Домашний факс", "Домашний телефон", "Телефон дом. 2", "ISDN", "Телефон переносной",
            "Другой факс", "Другой телефон", "Пейджер", "Основной телефон", "Радиотелефон", "Телетайп/телефон с титрами", "Телекс",
            "Счет", "Годовщина", "Имя помощника", "Выставление счетов", "День рождения", "Почтовый ящик (раб. адрес)",
            "Категории", "Дети", "Сервер каталогов",
            "Адрес эл. почты", "Тип эл. почты", "Краткое имя эл. почты", "Адрес 2 эл. почты", "Тип 2 эл. почты", "Краткое 2 имя эл. почты",
            "Адрес 3 эл. почты", "Тип 3 эл. почты", "Краткое 3 имя эл. почты",
            "Пол", "Личный код", "Хобби", "Почтовый ящик (дом. адрес)", "Инициалы", "Сведения о доступности в Интернете",
            "Ключевые слова", "Язык", "Местонахождение", "Имя руководителя", "Расстояние", "Заметки", "Расположение",
            "Код организации", "Почтовый ящик (другой адрес)", "Важность", "Частное", "Профессия", "Предложено", "Пометка",
            "Супруг(а)", "Пользователь 1", "Пользователь 2", "Пользователь 3", "Пользователь 4", "Веб-страница",
        };

        /// <summary>Localised desktop Outlook tables: LID (language and Outlook year), ANSI code page, headers.</summary>
        public static readonly (string LID, int Codepage, string[] Headers)[] OutlookLocales =
        {
            ("RU10", 1251, OutlookRu),
        };

        /// <summary>Outlook on the web / Outlook 365 export.</summary>
        static readonly (string, int)[] s_outlook365 =
        {
            ("First Name", CSV_FIRST_NAME), ("Middle Name", CSV_MIDDLE_NAME), ("Last Name", CSV_LAST_NAME), ("Title", CSV_TITLE), ("Suffix", CSV_SUFFIX), ("Nickname", CSV_NICKNAME),
            ("Given Yomi", CSV_FIRST_NAME_YOMI), ("Surname Yomi", CSV_LAST_NAME_YOMI),
            ("E-mail Address", CSV_EMAIL), ("E-mail 2 Address", CSV_EMAIL2), ("E-mail 3 Address", CSV_EMAIL3),
            ("Home Phone", CSV_HOME_PHONE), ("Home Phone 2", CSV_HOME_PHONE2), ("Business Phone", CSV_BUSINESS_PHONE),
            ("Business Phone 2", CSV_BUSINESS_PHONE2), ("Mobile Phone", CSV_MOBILE_PHONE), ("Car Phone", CSV_CAR_PHONE),
            ("Other Phone", CSV_OTHER_PHONE), ("Primary Phone", CSV_PRIMARY_PHONE), ("Pager", CSV_PAGER),
            ("Business Fax", CSV_BUSINESS_FAX), ("Home Fax", CSV_HOME_FAX), ("Other Fax", CSV_OTHER_FAX),
            ("Company Main Phone", CSV_COMPANY_MAIN_PHONE), ("Callback", CSV_CALLBACK), ("Radio Phone", CSV_RADIO_PHONE),
            ("Telex", CSV_TELEX), ("TTY/TDD Phone", CSV_TTYTDD_PHONE), ("IMAddress", CSV_IM_ADDRESS),
            ("Job Title", CSV_JOB_TITLE), ("Department", CSV_DEPARTMENT), ("Company", CSV_COMPANY),
            ("Office Location", CSV_OFFICE_LOCATION), ("Manager's Name", CSV_MANAGER_NAME), ("Assistant's Name", CSV_ASSISTANT_NAME),
            ("Assistant's Phone", CSV_ASSISTANT_PHONE), ("Company Yomi", CSV_COMPANY_YOMI),
            ("Business Street", CSV_BUSINESS_STREET), ("Business City", CSV_BUSINESS_CITY), ("Business State", CSV_BUSINESS_STATE),
            ("Business Postal Code", CSV_BUSINESS_POSTAL_CODE), ("Business Country/Region", CSV_BUSINESS_COUNTRY),
            ("Home Street", CSV_HOME_STREET), ("Home City", CSV_HOME_CITY), ("Home State", CSV_HOME_STATE),
            ("Home Postal Code", CSV_HOME_POSTAL_CODE), ("Home Country/Region", CSV_HOME_COUNTRY),
            ("Other Street", CSV_OTHER_STREET), ("Other City", CSV_OTHER_CITY), ("Other State", CSV_OTHER_STATE),
            ("Other Postal Code", CSV_OTHER_POSTAL_CODE), ("Other Country/Region", CSV_OTHER_COUNTRY),
            ("Personal Web Page", CSV_PERSONAL_WEB_PAGE), ("Spouse", CSV_SPOUSE), ("Schools", CSV_SCHOOL), ("Hobby", CSV_HOBBY),
            ("Location", CSV_LOCATION), ("Web Page", CSV_WEB_PAGE), ("Birthday", CSV_BIRTHDAY), ("Anniversary", CSV_ANNIVERSARY),
            ("Notes", CSV_NOTES),
        };

        /// <summary>Google Contacts: simple headers (name, newer spelling).</summary>
        static readonly (string, string, int)[] s_googleSimple =
        {
            ("Name", null, CSV_NAME), ("Given Name", "First Name", CSV_FIRST_NAME), ("Additional Name", "Middle Name", CSV_MIDDLE_NAME),
            ("Family Name", "Last Name", CSV_LAST_NAME), ("Given Name Yomi", "Phonetic First Name", CSV_FIRST_NAME_YOMI),
            ("Additional Name Yomi", "Phonetic Middle Name", CSV_MIDDLE_NAME_YOMI), ("Family Name Yomi", "Phonetic Last Name", CSV_LAST_NAME_YOMI),
            ("Name Prefix", null, CSV_TITLE), ("Name Suffix", null, CSV_SUFFIX), ("Initials", null, CSV_INITIALS),
            ("Nickname", null, CSV_NICKNAME), ("Maiden Name", null, CSV_MAIDEN_NAME), ("File As", null, CSV_FILE_AS),
            ("Birthday", null, CSV_BIRTHDAY), ("Gender", null, CSV_GENDER), ("Location", null, CSV_LOCATION),
            ("Billing Information", null, CSV_BILLING_INFORMATION), ("Directory Server", null, CSV_DIRECTORY_SERVER),
            ("Mileage", null, CSV_MILEAGE), ("Occupation", null, CSV_PROFESSION), ("Hobby", null, CSV_HOBBY),
            ("Sensitivity", null, CSV_SENSITIVITY), ("Priority", null, CSV_PRIORITY), ("Notes", null, CSV_NOTES),
            ("Language", null, CSV_LANGUAGE), ("Group Membership", "Labels", CSV_GROUP_MEMBERSHIP),
        };

        /// <summary>Google Contacts: groups and their properties, in column order.</summary>
        static readonly (ECsvHeaderGroup, ECsvHeaderGroupProp[])[] s_googleGroups =
        {
            (ECsvHeaderGroup.Email, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.IM, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.IMService, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.Phone, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.Address, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.AdrFormatted, ECsvHeaderGroupProp.AdrStreet,
                ECsvHeaderGroupProp.AdrCity, ECsvHeaderGroupProp.AdrPoBox, ECsvHeaderGroupProp.AdrState, ECsvHeaderGroupProp.AdrPostalCode,
                ECsvHeaderGroupProp.AdrCountry, ECsvHeaderGroupProp.AdrNeighborhood }),
            (ECsvHeaderGroup.Organization, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.OrgName, ECsvHeaderGroupProp.OrgYomiName,
                ECsvHeaderGroupProp.OrgTitle, ECsvHeaderGroupProp.OrgDepartment, ECsvHeaderGroupProp.OrgSymbol,
                ECsvHeaderGroupProp.OrgLocation, ECsvHeaderGroupProp.OrgJobDescription }),
            (ECsvHeaderGroup.Relation, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.ExternalId, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.Website, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.CalendarLink, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.Event, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.CustomField, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
            (ECsvHeaderGroup.Jot, new[] { ECsvHeaderGroupProp.Type, ECsvHeaderGroupProp.Value }),
        };

        /// <summary>Newer Google spellings of grouped organisation columns without an index.</summary>
        static readonly (string, ECsvHeaderGroupProp)[] s_googleOrgAlt =
        {
            ("Organization Name", ECsvHeaderGroupProp.OrgName), ("Organization Title", ECsvHeaderGroupProp.OrgTitle),
            ("Organization Department", ECsvHeaderGroupProp.OrgDepartment),
        };

        /// <summary>Type labels Google uses in each group's "Type" column.</summary>
        static readonly Dictionary<ECsvHeaderGroup, string[]> s_knownTypes = new Dictionary<ECsvHeaderGroup, string[]>
        {
            { ECsvHeaderGroup.Email, new[] { "Home", "Work", "Other" } },
            { ECsvHeaderGroup.IM, new[] { "Home", "Work", "Other" } },
            { ECsvHeaderGroup.Phone, new[] { "Mobile", "Work", "Home", "Main", "Work Fax", "Home Fax", "Other Fax", "Pager",
                "Car", "ISDN", "Callback", "Radio", "Telex", "TTY/TDD", "Assistant", "Company Main", "Other" } },
            { ECsvHeaderGroup.Address, new[] { "Home", "Work", "Other" } },
            { ECsvHeaderGroup.Organization, new[] { "Work", "Other" } },
            { ECsvHeaderGroup.Relation, new[] { "Spouse", "Child", "Manager", "Assistant", "Referred By", "Mother", "Father",
                "Parent", "Brother", "Sister", "Friend", "Relative", "Partner", "Domestic Partner" } },
            { ECsvHeaderGroup.Website, new[] { "Home Page", "Work", "Home", "Blog", "Profile", "FTP", "Other" } },
            { ECsvHeaderGroup.Event, new[] { "Anniversary", "Other" } },
        };

        /// <summary>Nokia PC Suite export.</summary>
        static readonly (string, int)[] s_nokia =
        {
            ("Title", CSV_TITLE), ("First name", CSV_FIRST_NAME), ("Middle name", CSV_MIDDLE_NAME), ("Last name", CSV_LAST_NAME),
            ("Suffix", CSV_SUFFIX), ("Nickname", CSV_NICKNAME), ("Birthday", CSV_BIRTHDAY), ("Anniversary", CSV_ANNIVERSARY),
            ("Notes", CSV_NOTES), ("General mobile", CSV_MOBILE_PHONE), ("General phone", CSV_PRIMARY_PHONE),
            ("General e-mail", CSV_EMAIL), ("General fax", CSV_OTHER_FAX), ("General web address", CSV_WEB_PAGE),
            ("Home phone", CSV_HOME_PHONE), ("Home e-mail", CSV_EMAIL2), ("Home fax", CSV_HOME_FAX),
            ("Home web address", CSV_PERSONAL_WEB_PAGE), ("Home street", CSV_HOME_STREET), ("Home P.O.Box", CSV_HOME_POBOX),
            ("Home postal/ZIP code", CSV_HOME_POSTAL_CODE), ("Home city", CSV_HOME_CITY), ("Home state/province", CSV_HOME_STATE),
            ("Home country/region", CSV_HOME_COUNTRY), ("Business phone", CSV_BUSINESS_PHONE), ("Business e-mail", CSV_EMAIL3),
            ("Business fax", CSV_BUSINESS_FAX), ("Business street", CSV_BUSINESS_STREET), ("Business P.O.Box", CSV_BUSINESS_POBOX),
            ("Business postal/ZIP code", CSV_BUSINESS_POSTAL_CODE), ("Business city", CSV_BUSINESS_CITY),
            ("Business state/province", CSV_BUSINESS_STATE), ("Business country/region", CSV_BUSINESS_COUNTRY),
            ("Company", CSV_COMPANY), ("Department", CSV_DEPARTMENT), ("Job title", CSV_JOB_TITLE), ("Pager", CSV_PAGER),
            ("Car phone", CSV_CAR_PHONE), ("Assistant", CSV_ASSISTANT_NAME), ("Spouse", CSV_SPOUSE), ("Children", CSV_CHILDREN),
        };

        /// <summary>Yahoo export.</summary>
        static readonly (string, int)[] s_yahoo =
        {
            ("First", CSV_FIRST_NAME), ("Middle", CSV_MIDDLE_NAME), ("Last", CSV_LAST_NAME), ("Nickname", CSV_NICKNAME),
            ("Email", CSV_EMAIL), ("Category", CSV_CATEGORIES), ("Messenger ID", CSV_IM_ADDRESS), ("Home", CSV_HOME_PHONE),
            ("Work", CSV_BUSINESS_PHONE), ("Pager", CSV_PAGER), ("Fax", CSV_BUSINESS_FAX), ("Mobile", CSV_MOBILE_PHONE),
            ("Other", CSV_OTHER_PHONE), ("Primary", CSV_PRIMARY_PHONE), ("Alternate Email 1", CSV_EMAIL2),
            ("Alternate Email 2", CSV_EMAIL3), ("Personal Website", CSV_PERSONAL_WEB_PAGE), ("Business Website", CSV_WEB_PAGE),
            ("Title", CSV_JOB_TITLE), ("Company", CSV_COMPANY), ("Work Address", CSV_BUSINESS_STREET), ("Work City", CSV_BUSINESS_CITY),
            ("Work State", CSV_BUSINESS_STATE), ("Work ZIP", CSV_BUSINESS_POSTAL_CODE), ("Work Country", CSV_BUSINESS_COUNTRY),
            ("Home Address", CSV_HOME_STREET), ("Home City", CSV_HOME_CITY), ("Home State", CSV_HOME_STATE),
            ("Home ZIP", CSV_HOME_POSTAL_CODE), ("Home Country", CSV_HOME_COUNTRY), ("Birthday", CSV_BIRTHDAY),
            ("Anniversary", CSV_ANNIVERSARY), ("Custom 1", CSV_USER1), ("Custom 2", CSV_USER2), ("Custom 3", CSV_USER3),
            ("Custom 4", CSV_USER4), ("Comments", CSV_NOTES),
        };

        static readonly Dictionary<ECsvType, CsvHeader[]> s_tables = new Dictionary<ECsvType, CsvHeader[]>();

        /// <summary>The header table of a dialect (empty for dialects without a fixed header set).</summary>
        public static CsvHeader[] Table(ECsvType type)
        {
            lock (s_tables)
            {
                if (s_tables.TryGetValue(type, out CsvHeader[] t)) return t;
                var lst = new List<CsvHeader>();
                switch (type)
                {
                    case ECsvType.Outlook:
                    case ECsvType.Outlook2010:
                        for (int i = 0; i < OutlookEn.Length; i++)
                        {
                            s_outlookEnAlt.TryGetValue(i + 1, out string alt);
                            lst.Add(new CsvHeader(i + 1, OutlookEn[i], alt, null));
                        }
                        break;
                    case ECsvType.Outlook365:
                    case ECsvType.Outlook365En:
                        foreach (var (n, c) in s_outlook365) lst.Add(new CsvHeader(c, n, null, null));
                        break;
                    case ECsvType.Google:
                    case ECsvType.GoogleLegacy:
                        foreach (var (n, alt, c) in s_googleSimple) lst.Add(new CsvHeader(c, n, alt, null));
                        foreach (var (g, props) in s_googleGroups)
                            foreach (var p in props)
                            {
                                string alt = null;
                                foreach (var (an, ap) in s_googleOrgAlt) if (g == ECsvHeaderGroup.Organization && ap == p) alt = an;
                                int code = BuildCode(g, p, 0);
                                lst.Add(new CsvHeader(code, GroupedName(g, p, 0), alt, KnownTypes(code)));
                            }
                        break;
                    case ECsvType.Nokia:
                        foreach (var (n, c) in s_nokia) lst.Add(new CsvHeader(c, n, null, null));
                        break;
                    case ECsvType.Yahoo:
                        foreach (var (n, c) in s_yahoo) lst.Add(new CsvHeader(c, n, null, null));
                        break;
                }
                return s_tables[type] = lst.ToArray();
            }
        }

        /// <summary>The localised Outlook table of a LID, null for an unknown LID.</summary>
        public static CsvHeader[] OutlookLocaleTable(string lid, out int codepage)
        {
            codepage = 0;
            foreach (var (l, cp, headers) in OutlookLocales)
            {
                if (!string.Equals(l, lid, StringComparison.OrdinalIgnoreCase)) continue;
                codepage = cp;
                var t = new CsvHeader[headers.Length];
                for (int i = 0; i < headers.Length; i++) t[i] = new CsvHeader(i + 1, headers[i], null, null);
                return t;
            }
            return null;
        }

        // ---- grouped codes ----

        public static bool IsGrouped(int code) { return (code & unchecked((int)0xFF000000)) != 0; }
        public static ECsvHeaderGroup GroupOf(int code) { return (ECsvHeaderGroup)((uint)code >> 24); }
        public static ECsvHeaderGroupProp PropOf(int code) { return (ECsvHeaderGroupProp)(code & 0xFF); }
        public static int IndexOf(int code) { return (code >> 8) & 0xFFFF; }

        public static int BuildCode(ECsvHeaderGroup group, ECsvHeaderGroupProp prop, int index)
        {
            return ((int)group << 24) | ((index & 0xFFFF) << 8) | ((int)prop & 0xFF);
        }

        static readonly string[] s_groupNames = { null, "E-mail", "IM", "Phone", "Address", "Organization", "Relation",
            "External ID", "Website", "Calendar Link", "Event", "Custom Field", "Jot" };
        static readonly string[] s_propNames = { null, "Type", "Value", "Service", "Formatted", "Street", "City", "PO Box",
            "Region", "Postal Code", "Country", "Extended Address", "Name", "Yomi Name", "Title", "Department", "Symbol",
            "Location", "Job Description" };

        /// <summary>"&lt;Group&gt; &lt;index + 1&gt; - &lt;Prop&gt;", as Google writes it.</summary>
        public static string GroupedName(ECsvHeaderGroup group, ECsvHeaderGroupProp prop, int index)
        {
            return string.Format("{0} {1} - {2}", s_groupNames[(int)group], index + 1, s_propNames[(int)prop]);
        }

        /// <summary>Parses "&lt;Group&gt; &lt;n&gt; - &lt;Prop&gt;"; "Label" is read as "Type".</summary>
        public static bool ParseGroupedName(string name, out ECsvHeaderGroup group, out ECsvHeaderGroupProp prop, out string type, out int index)
        {
            group = ECsvHeaderGroup.Undefined; prop = ECsvHeaderGroupProp.Plain; type = null; index = 0;
            if (string.IsNullOrEmpty(name)) return false;
            int dash = name.IndexOf(" - ", StringComparison.Ordinal);
            if (dash <= 0) return false;
            string left = name.Substring(0, dash).Trim(), right = name.Substring(dash + 3).Trim();
            int sp = left.LastIndexOf(' ');
            if (sp <= 0 || !int.TryParse(left.Substring(sp + 1), out int n) || n < 1 || n > 0xFFFF) return false;
            int g = Array.FindIndex(s_groupNames, s => s != null && string.Equals(s, left.Substring(0, sp).Trim(), StringComparison.OrdinalIgnoreCase));
            if (g <= 0) return false;
            if (string.Equals(right, "Label", StringComparison.OrdinalIgnoreCase)) right = "Type";
            int p = Array.FindIndex(s_propNames, s => s != null && string.Equals(s, right, StringComparison.OrdinalIgnoreCase));
            if (p <= 0) return false;
            group = (ECsvHeaderGroup)g; prop = (ECsvHeaderGroupProp)p; index = n - 1;
            type = prop == ECsvHeaderGroupProp.Type ? right : null;
            return true;
        }

        public static string[] KnownTypes(int code)
        {
            if (!IsGrouped(code)) return null;
            s_knownTypes.TryGetValue(GroupOf(code), out string[] t);
            return t == null ? null : (string[])t.Clone();
        }

        /// <summary>Code of a header name in a table, 0 when the table does not hold it.</summary>
        public static int Lookup(CsvHeader[] table, string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            name = name.Trim();
            foreach (var h in table)
            {
                if (string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase) ||
                    (h.NameAlt != null && string.Equals(h.NameAlt, name, StringComparison.OrdinalIgnoreCase)))
                    return h.Code;
            }
            return 0;
        }
    }
}
