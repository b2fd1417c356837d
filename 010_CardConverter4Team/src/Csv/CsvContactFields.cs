using System;
using System.Collections.Generic;
using System.Globalization;
using static CardConverter4Team.CsvHeaderTables;

namespace CardConverter4Team
{
    /// <summary>Reads and writes the contact field of each header code.</summary>
    internal static class CsvContactFields
    {
        static string ListSeparator { get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; } }

        // ---- simple codes ----

        static readonly Dictionary<int, (Func<CardContact, string> Get, Action<CardContact, string> Set)> s_fields =
            new Dictionary<int, (Func<CardContact, string>, Action<CardContact, string>)>
        {
            { CSV_TITLE, (c => c.Title, (c, v) => c.Title = v) },
            { CSV_FIRST_NAME, (c => c.FirstName, (c, v) => c.FirstName = v) },
            { CSV_MIDDLE_NAME, (c => c.MiddleName, (c, v) => c.MiddleName = v) },
            { CSV_LAST_NAME, (c => c.LastName, (c, v) => c.LastName = v) },
            { CSV_SUFFIX, (c => c.Suffix, (c, v) => c.Suffix = v) },
            { CSV_COMPANY, (c => c.CompanyName, (c, v) => c.CompanyName = v) },
            { CSV_DEPARTMENT, (c => c.Department, (c, v) => c.Department = v) },
            { CSV_JOB_TITLE, (c => c.JobTitle, (c, v) => c.JobTitle = v) },
            { CSV_ACCOUNT, (c => c.Account, (c, v) => c.Account = v) },
            { CSV_ANNIVERSARY, (c => FormatDate(c.AnniversaryIsEmpty, c.Anniversary), (c, v) => { if (ParseDate(v, out DateTime d)) c.AddAnniversaryDate(d); }) },
            { CSV_ASSISTANT_NAME, (c => c.AssistantName, (c, v) => c.AddRelatedName(v, EContactRelatedName.Assistant)) },
            { CSV_BILLING_INFORMATION, (c => c.BillingInformation, (c, v) => c.BillingInformation = v) },
            { CSV_BIRTHDAY, (c => FormatDate(c.BirthdayIsEmpty, c.Birthday), (c, v) => { if (ParseDate(v, out DateTime d)) c.Birthday = d; }) },
            { CSV_CATEGORIES, (c => c.Categories, (c, v) => c.Categories = v) },
            { CSV_CHILDREN, (c => c.Children, (c, v) => { foreach (string s in Split(v, ListSeparator)) c.AddRelatedName(s, EContactRelatedName.Children); }) },
            { CSV_GENDER, (c => c.Gender == EContactGender.Unspecified ? null : c.Gender.ToString(), (c, v) => c.Gender = ParseGender(v)) },
            { CSV_GOVERNMENT_ID, (c => c.GovernmentIDNumber, (c, v) => c.GovernmentIDNumber = v) },
            { CSV_HOBBY, (c => c.Hobby, (c, v) => c.Hobby = v) },
            { CSV_FREE_BUSY, (c => c.InternetFreeBusyAddress, (c, v) => c.InternetFreeBusyAddress = v) },
            { CSV_KEYWORDS, (c => c.Keyword, (c, v) => c.Keyword = v) },
            { CSV_LOCATION, (c => c.Location, (c, v) => c.Location = v) },
            { CSV_MANAGER_NAME, (c => c.ManagerName, (c, v) => c.AddRelatedName(v, EContactRelatedName.Manager)) },
            { CSV_MILEAGE, (c => c.Mileage, (c, v) => c.Mileage = v) },
            { CSV_NOTES, (c => c.Body, (c, v) => c.Body = v) },
            { CSV_ORGANIZATIONAL_ID, (c => c.OrganizationalIDNumber, (c, v) => c.OrganizationalIDNumber = v) },
            { CSV_PRIVATE, (c => c.Sensitivity == EContactSensitivity.Private ? "True" : null, (c, v) => { if (IsTrue(v)) c.Sensitivity = EContactSensitivity.Private; }) },
            { CSV_PROFESSION, (c => c.Profession, (c, v) => c.Profession = v) },
            { CSV_REFERRED_BY, (c => c.ReferredBy, (c, v) => c.ReferredBy = v) },
            { CSV_SENSITIVITY, (c => c.Sensitivity == EContactSensitivity.Normal ? null : c.Sensitivity.ToString(), (c, v) => { var e = ParseSensitivity(v); if (e != EContactSensitivity.Normal) c.Sensitivity = e; }) },
            { CSV_SPOUSE, (c => c.Spouse, (c, v) => c.AddRelatedName(v, EContactRelatedName.Spouse)) },
            { CSV_USER1, (c => c.User1, (c, v) => c.User1 = v) },
            { CSV_USER2, (c => c.User2, (c, v) => c.User2 = v) },
            { CSV_USER3, (c => c.User3, (c, v) => c.User3 = v) },
            { CSV_USER4, (c => c.User4, (c, v) => c.User4 = v) },
            { CSV_WEB_PAGE, (c => c.BusinessHomePage, (c, v) => c.AddUrl(v, EContactUrl.Business)) },
            { CSV_NAME, (c => c.FormattedName, (c, v) => c.FormattedName = v) },
            { CSV_NICKNAME, (c => c.NickName, (c, v) => c.NickName = v) },
            { CSV_FIRST_NAME_YOMI, (c => c.PhoneticFirstName, (c, v) => c.PhoneticFirstName = v) },
            { CSV_MIDDLE_NAME_YOMI, (c => c.PhoneticMiddleName, (c, v) => c.PhoneticMiddleName = v) },
            { CSV_LAST_NAME_YOMI, (c => c.PhoneticLastName, (c, v) => c.PhoneticLastName = v) },
            { CSV_COMPANY_YOMI, (c => c.YomiCompany, (c, v) => c.YomiCompany = v) },
            { CSV_MAIDEN_NAME, (c => c.MaidenName, (c, v) => c.MaidenName = v) },
            { CSV_IM_ADDRESS, (c => c.IMAddress, (c, v) => c.AddIMAddress(v)) },
            { CSV_PERSONAL_WEB_PAGE, (c => c.PersonalHomePage, (c, v) => c.AddUrl(v, EContactUrl.Personal)) },
            { CSV_GROUP_MEMBERSHIP, (c => GroupsOf(c.Categories), (c, v) => c.Categories = CategoriesOf(v)) },
            { CSV_FILE_AS, (c => c.FileAs, null) },
            { CSV_SCHOOL, (c => c.School, (c, v) => c.School = v) },
        };

        // Telephone columns (in the order a second business / home number follows the first).
        static readonly (int Code, EContactTelephone Type, Func<CardContact, string> Get)[] s_phones =
        {
            (CSV_ASSISTANT_PHONE, EContactTelephone.Assistant, c => c.AssistantTelephoneNumber),
            (CSV_BUSINESS_FAX, EContactTelephone.BusinessFax, c => c.BusinessFaxNumber),
            (CSV_BUSINESS_PHONE, EContactTelephone.Business, c => c.BusinessTelephoneNumber),
            (CSV_BUSINESS_PHONE2, EContactTelephone.Business, c => c.Business2TelephoneNumber),
            (CSV_CALLBACK, EContactTelephone.Callback, c => c.CallbackTelephoneNumber),
            (CSV_CAR_PHONE, EContactTelephone.Car, c => c.CarTelephoneNumber),
            (CSV_COMPANY_MAIN_PHONE, EContactTelephone.CompanyMain, c => c.CompanyMainTelephoneNumber),
            (CSV_HOME_FAX, EContactTelephone.HomeFax, c => c.HomeFaxNumber),
            (CSV_HOME_PHONE, EContactTelephone.Home, c => c.HomeTelephoneNumber),
            (CSV_HOME_PHONE2, EContactTelephone.Home, c => c.Home2TelephoneNumber),
            (CSV_ISDN, EContactTelephone.ISDN, c => c.ISDNNumber),
            (CSV_MOBILE_PHONE, EContactTelephone.Mobile, c => c.MobileTelephoneNumber),
            (CSV_OTHER_FAX, EContactTelephone.OtherFax, c => c.OtherFaxNumber),
            (CSV_OTHER_PHONE, EContactTelephone.Other, c => c.OtherTelephoneNumber),
            (CSV_PAGER, EContactTelephone.Pager, c => c.PagerNumber),
            (CSV_PRIMARY_PHONE, EContactTelephone.Primary, c => c.PrimaryTelephoneNumber),
            (CSV_RADIO_PHONE, EContactTelephone.Radio, c => c.RadioTelephoneNumber),
            (CSV_TTYTDD_PHONE, EContactTelephone.TTYTTD, c => c.TTYTDDTelephoneNumber),
            (CSV_TELEX, EContactTelephone.Telex, c => c.TelexNumber),
        };

        // Google phone type labels, by EContactTelephone value.
        static readonly string[] s_phoneLabels = { null, "Work", "Work Fax", "Home", "Home Fax", "Mobile", "Car", "Pager", "ISDN",
            "Main", "Other", "Other Fax", "Assistant", "Company Main", "Callback", "Radio", "TTY/TDD", "Telex" };

        // Address columns: street, street 2, street 3, city, state, postal code, country, PO box.
        static readonly (EContactAddress Type, int[] Codes, string Label)[] s_addresses =
        {
            (EContactAddress.Business, new[] { CSV_BUSINESS_STREET, CSV_BUSINESS_STREET2, CSV_BUSINESS_STREET3, CSV_BUSINESS_CITY,
                CSV_BUSINESS_STATE, CSV_BUSINESS_POSTAL_CODE, CSV_BUSINESS_COUNTRY, CSV_BUSINESS_POBOX }, "Work"),
            (EContactAddress.Home, new[] { CSV_HOME_STREET, CSV_HOME_STREET2, CSV_HOME_STREET3, CSV_HOME_CITY,
                CSV_HOME_STATE, CSV_HOME_POSTAL_CODE, CSV_HOME_COUNTRY, CSV_HOME_POBOX }, "Home"),
            (EContactAddress.Other, new[] { CSV_OTHER_STREET, CSV_OTHER_STREET2, CSV_OTHER_STREET3, CSV_OTHER_CITY,
                CSV_OTHER_STATE, CSV_OTHER_POSTAL_CODE, CSV_OTHER_COUNTRY, CSV_OTHER_POBOX }, "Other"),
        };

        static readonly int[] s_emailCodes = { CSV_EMAIL, CSV_EMAIL2, CSV_EMAIL3 };
        static readonly int[] s_emailTypeCodes = { CSV_EMAIL_TYPE, CSV_EMAIL2_TYPE, CSV_EMAIL3_TYPE };

        /// <summary>A contact from one row; <paramref name="codes"/> gives the header code of each column.</summary>
        public static CardContact FromRow(string[] row, int[] codes)
        {
            var c = new CardContact();
            var simple = new Dictionary<int, string>();
            var groups = new SortedDictionary<long, Dictionary<ECsvHeaderGroupProp, string>>();
            for (int i = 0; i < row.Length && i < codes.Length; i++)
            {
                string v = row[i];
                if (string.IsNullOrEmpty(v) || codes[i] == 0) continue;
                int code = codes[i];
                if (IsGrouped(code))
                {
                    long key = ((long)GroupOf(code) << 16) | (long)CsvHeaderTables.IndexOf(code);
                    if (!groups.TryGetValue(key, out var props)) groups[key] = props = new Dictionary<ECsvHeaderGroupProp, string>();
                    props[PropOf(code)] = v;
                }
                else if (!simple.ContainsKey(code)) simple[code] = v;
            }

            foreach (var f in s_fields)
                if (f.Value.Set != null && simple.TryGetValue(f.Key, out string v)) f.Value.Set(c, v);
            foreach (var p in s_phones)
                if (simple.TryGetValue(p.Code, out string v)) c.AddTelephone(v, p.Type);
            for (int i = 0; i < 3; i++)
                if (simple.TryGetValue(s_emailCodes[i], out string v))
                    c.AddEmail(v, simple.TryGetValue(s_emailTypeCodes[i], out string t) ? t : null);
            foreach (var a in s_addresses)
            {
                string[] f = Array.ConvertAll(a.Codes, k => simple.TryGetValue(k, out string v) ? v : null);
                if (Array.TrueForAll(f, string.IsNullOrEmpty)) continue;
                string street = string.Join("\r\n", Array.FindAll(new[] { f[0], f[1], f[2] }, s => !string.IsNullOrEmpty(s)));
                string office = a.Type == EContactAddress.Business && simple.TryGetValue(CSV_OFFICE_LOCATION, out string o) ? o : null;
                c.AddAddress(f[7], office, street, f[3], f[4], f[5], f[6], a.Type);
            }

            foreach (var g in groups) SetGroup(c, (ECsvHeaderGroup)(g.Key >> 16), g.Value);
            return c;
        }

        static void SetGroup(CardContact c, ECsvHeaderGroup group, Dictionary<ECsvHeaderGroupProp, string> p)
        {
            string label = Label(Prop(p, ECsvHeaderGroupProp.Type));
            string value = Prop(p, ECsvHeaderGroupProp.Value);
            switch (group)
            {
                case ECsvHeaderGroup.Email:
                    foreach (string s in Split(value, ":::")) c.AddEmail(s);
                    break;
                case ECsvHeaderGroup.Phone:
                    int t = Array.FindIndex(s_phoneLabels, l => l != null && string.Equals(l, label, StringComparison.OrdinalIgnoreCase));
                    foreach (string s in Split(value, ":::")) c.AddTelephone(s, t > 0 ? (EContactTelephone)t : EContactTelephone.Other);
                    break;
                case ECsvHeaderGroup.Address:
                    EContactAddress type = Is(label, "Work") ? EContactAddress.Business : Is(label, "Home") ? EContactAddress.Home : EContactAddress.Other;
                    string street = Prop(p, ECsvHeaderGroupProp.AdrStreet);
                    if (string.IsNullOrEmpty(street) && p.Count == (label == null ? 1 : 2)) street = Prop(p, ECsvHeaderGroupProp.AdrFormatted);
                    c.AddAddress(Prop(p, ECsvHeaderGroupProp.AdrPoBox), Prop(p, ECsvHeaderGroupProp.AdrNeighborhood), street,
                        Prop(p, ECsvHeaderGroupProp.AdrCity), Prop(p, ECsvHeaderGroupProp.AdrState), Prop(p, ECsvHeaderGroupProp.AdrPostalCode),
                        Prop(p, ECsvHeaderGroupProp.AdrCountry), type);
                    break;
                case ECsvHeaderGroup.Organization:
                    Set(p, ECsvHeaderGroupProp.OrgName, v => c.CompanyName = v);
                    Set(p, ECsvHeaderGroupProp.OrgYomiName, v => c.YomiCompany = v);
                    Set(p, ECsvHeaderGroupProp.OrgTitle, v => c.JobTitle = v);
                    Set(p, ECsvHeaderGroupProp.OrgDepartment, v => c.Department = v);
                    Set(p, ECsvHeaderGroupProp.OrgLocation, v => c.Location = v);
                    Set(p, ECsvHeaderGroupProp.OrgJobDescription, v => c.Profession = v);
                    break;
                case ECsvHeaderGroup.Relation:
                    if (Is(label, "Spouse")) c.AddRelatedName(value, EContactRelatedName.Spouse);
                    else if (Is(label, "Child")) c.AddRelatedName(value, EContactRelatedName.Children);
                    else if (Is(label, "Manager")) c.AddRelatedName(value, EContactRelatedName.Manager);
                    else if (Is(label, "Assistant")) c.AddRelatedName(value, EContactRelatedName.Assistant);
                    else if (Is(label, "Referred By") && !string.IsNullOrEmpty(value)) c.ReferredBy = value;
                    break;
                case ECsvHeaderGroup.Website:
                    if (!string.IsNullOrEmpty(value)) c.AddUrl(value, Is(label, "Work") ? EContactUrl.Business : EContactUrl.Personal);
                    break;
                case ECsvHeaderGroup.Event:
                    if (Is(label, "Anniversary") && ParseDate(value, out DateTime d)) c.AddAnniversaryDate(d);
                    break;
                case ECsvHeaderGroup.IM:
                    c.AddIMAddress(value);
                    break;
            }
        }

        /// <summary>Header codes of the columns written for <paramref name="type"/> and their names.</summary>
        public static int[] Columns(ECsvType type, string outlookLID, IList<CardContact> contacts, out string[] names)
        {
            CsvHeader[] table;
            if ((type == ECsvType.Outlook || type == ECsvType.Outlook2010) && !string.IsNullOrEmpty(outlookLID))
                table = OutlookLocaleTable(outlookLID, out int cp) ?? throw new ArgumentException("Unknown Outlook language: " + outlookLID);
            else
                table = Table(type);
            if (table.Length == 0) throw new ArgumentException("No header set for " + type);

            var codes = new List<int>();
            var lst = new List<string>();
            var counts = new Dictionary<ECsvHeaderGroup, int>();
            foreach (var c in contacts)
                foreach (var g in Groups(c))
                    counts[g.Key] = Math.Max(counts.TryGetValue(g.Key, out int n) ? n : 0, g.Value.Count);
            foreach (var h in table)
            {
                if (!IsGrouped(h.Code)) { codes.Add(h.Code); lst.Add(h.Name); continue; }
                if (CsvHeaderTables.IndexOf(h.Code) != 0 || PropOf(h.Code) != ECsvHeaderGroupProp.Type) continue;
                // all columns of a group, once per instance the contacts need
                var group = GroupOf(h.Code);
                counts.TryGetValue(group, out int count);
                for (int i = 0; i < count; i++)
                    foreach (var g in table)
                        if (IsGrouped(g.Code) && GroupOf(g.Code) == group)
                        {
                            codes.Add(BuildCode(group, PropOf(g.Code), i));
                            lst.Add(GroupedName(group, PropOf(g.Code), i));
                        }
            }
            names = lst.ToArray();
            return codes.ToArray();
        }

        /// <summary>The cells of a contact for the given header codes.</summary>
        public static string[] ToRow(CardContact c, int[] codes)
        {
            var row = new string[codes.Length];
            Dictionary<ECsvHeaderGroup, List<Dictionary<ECsvHeaderGroupProp, string>>> groups = null;
            for (int i = 0; i < codes.Length; i++)
            {
                int code = codes[i];
                string v = null;
                if (IsGrouped(code))
                {
                    if (groups == null) groups = Groups(c);
                    int index = CsvHeaderTables.IndexOf(code);
                    if (groups.TryGetValue(GroupOf(code), out var lst) && index < lst.Count) lst[index].TryGetValue(PropOf(code), out v);
                }
                else if (s_fields.TryGetValue(code, out var f)) v = f.Get(c);
                else
                {
                    int p = Array.FindIndex(s_phones, x => x.Code == code);
                    int e = Array.IndexOf(s_emailCodes, code), t = Array.IndexOf(s_emailTypeCodes, code);
                    if (p >= 0) v = s_phones[p].Get(c);
                    else if (e >= 0) v = new[] { c.Email1, c.Email2, c.Email3 }[e];
                    else if (t >= 0) v = new[] { c.Email1AddressType, c.Email2AddressType, c.Email3AddressType }[t];
                    else if (code == CSV_OFFICE_LOCATION) v = c.BusinessAddress?.OfficeLocation;
                    else v = AddressCell(c, code);
                }
                row[i] = v ?? string.Empty;
            }
            return row;
        }

        static string AddressCell(CardContact c, int code)
        {
            foreach (var a in s_addresses)
            {
                int k = Array.IndexOf(a.Codes, code);
                if (k < 0) continue;
                CardContactAddress adr = a.Type == EContactAddress.Business ? c.BusinessAddress : a.Type == EContactAddress.Home ? c.HomeAddress : c.OtherAddress;
                if (adr == null) return null;
                switch (k)
                {
                    case 0: return adr.Street;
                    case 3: return adr.City;
                    case 4: return adr.State;
                    case 5: return adr.PostalCode;
                    case 6: return adr.Country;
                    case 7: return adr.PostOfficeBox;
                    default: return null;
                }
            }
            return null;
        }

        /// <summary>The contact's values in Google's grouped form: per group, one property map per instance.</summary>
        static Dictionary<ECsvHeaderGroup, List<Dictionary<ECsvHeaderGroupProp, string>>> Groups(CardContact c)
        {
            var r = new Dictionary<ECsvHeaderGroup, List<Dictionary<ECsvHeaderGroupProp, string>>>();
            void Add(ECsvHeaderGroup g, string label, string value, params (ECsvHeaderGroupProp, string)[] more)
            {
                var p = new Dictionary<ECsvHeaderGroupProp, string> { { ECsvHeaderGroupProp.Type, label } };
                if (value != null) p[ECsvHeaderGroupProp.Value] = value;
                foreach (var (k, v) in more) p[k] = v;
                if (!r.TryGetValue(g, out var lst)) r[g] = lst = new List<Dictionary<ECsvHeaderGroupProp, string>>();
                lst.Add(p);
            }
            foreach (string e in new[] { c.Email1, c.Email2, c.Email3 })
                if (!string.IsNullOrEmpty(e)) Add(ECsvHeaderGroup.Email, "Other", e);
            foreach (var p in s_phones)
            {
                string v = p.Get(c);
                if (!string.IsNullOrEmpty(v)) Add(ECsvHeaderGroup.Phone, s_phoneLabels[(int)p.Type], v);
            }
            foreach (var a in s_addresses)
            {
                CardContactAddress adr = a.Type == EContactAddress.Business ? c.BusinessAddress : a.Type == EContactAddress.Home ? c.HomeAddress : c.OtherAddress;
                if (adr == null || adr.IsEmpty) continue;
                Add(ECsvHeaderGroup.Address, a.Label, null, (ECsvHeaderGroupProp.AdrStreet, adr.Street), (ECsvHeaderGroupProp.AdrCity, adr.City),
                    (ECsvHeaderGroupProp.AdrPoBox, adr.PostOfficeBox), (ECsvHeaderGroupProp.AdrState, adr.State),
                    (ECsvHeaderGroupProp.AdrPostalCode, adr.PostalCode), (ECsvHeaderGroupProp.AdrCountry, adr.Country),
                    (ECsvHeaderGroupProp.AdrNeighborhood, adr.OfficeLocation));
            }
            if (!string.IsNullOrEmpty(c.CompanyName) || !string.IsNullOrEmpty(c.JobTitle) || !string.IsNullOrEmpty(c.Department))
                Add(ECsvHeaderGroup.Organization, null, null, (ECsvHeaderGroupProp.OrgName, c.CompanyName),
                    (ECsvHeaderGroupProp.OrgYomiName, c.YomiCompany), (ECsvHeaderGroupProp.OrgTitle, c.JobTitle),
                    (ECsvHeaderGroupProp.OrgDepartment, c.Department), (ECsvHeaderGroupProp.OrgLocation, c.Location),
                    (ECsvHeaderGroupProp.OrgJobDescription, c.Profession));
            if (!string.IsNullOrEmpty(c.Spouse)) Add(ECsvHeaderGroup.Relation, "Spouse", c.Spouse);
            foreach (string s in Split(c.Children, ListSeparator)) Add(ECsvHeaderGroup.Relation, "Child", s);
            if (!string.IsNullOrEmpty(c.ManagerName)) Add(ECsvHeaderGroup.Relation, "Manager", c.ManagerName);
            if (!string.IsNullOrEmpty(c.AssistantName)) Add(ECsvHeaderGroup.Relation, "Assistant", c.AssistantName);
            if (!string.IsNullOrEmpty(c.ReferredBy)) Add(ECsvHeaderGroup.Relation, "Referred By", c.ReferredBy);
            if (!string.IsNullOrEmpty(c.BusinessHomePage)) Add(ECsvHeaderGroup.Website, "Work", c.BusinessHomePage);
            if (!string.IsNullOrEmpty(c.PersonalHomePage)) Add(ECsvHeaderGroup.Website, "Home Page", c.PersonalHomePage);
            if (!c.AnniversaryIsEmpty) Add(ECsvHeaderGroup.Event, "Anniversary", FormatDate(false, c.Anniversary));
            if (!string.IsNullOrEmpty(c.IMAddress)) Add(ECsvHeaderGroup.IM, "Other", c.IMAddress);
            return r;
        }

        // ---- values ----

        static string Prop(Dictionary<ECsvHeaderGroupProp, string> p, ECsvHeaderGroupProp k) { return p.TryGetValue(k, out string v) ? v : null; }
        static void Set(Dictionary<ECsvHeaderGroupProp, string> p, ECsvHeaderGroupProp k, Action<string> set) { if (p.TryGetValue(k, out string v)) set(v); }
        static bool Is(string label, string s) { return string.Equals(label, s, StringComparison.OrdinalIgnoreCase); }
        /// <summary>A Google type label without its "* " (primary) mark.</summary>
        static string Label(string s) { return s == null ? null : s.TrimStart('*', ' '); }

        static IEnumerable<string> Split(string value, string separator)
        {
            if (string.IsNullOrEmpty(value)) yield break;
            foreach (string s in value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
                if (s.Trim().Length > 0) yield return s.Trim();
        }

        /// <summary>Google's "Group Membership" ("* myContacts ::: Friends") as categories.</summary>
        static string CategoriesOf(string groups)
        {
            var lst = new List<string>();
            foreach (string s in Split(groups, ":::")) if (!s.StartsWith("*", StringComparison.Ordinal)) lst.Add(s);
            return lst.Count == 0 ? null : string.Join(ListSeparator, lst.ToArray());
        }

        static string GroupsOf(string categories)
        {
            return string.Join(" ::: ", new List<string>(Split(categories, ListSeparator)).ToArray());
        }

        static readonly string[] s_dateFormats = { "yyyy-MM-dd", "M/d/yyyy", "d.M.yyyy", "yyyyMMdd" };

        /// <summary>A date; --MM-dd is one without a year (kept in the year VCardText.NoYear).</summary>
        static bool ParseDate(string s, out DateTime d)
        {
            if (s.Trim().StartsWith("--")) s = VCardText.NoYear + s.Trim().Substring(1);
            return DateTime.TryParseExact(s.Trim(), s_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ||
                   DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d);
        }

        static string FormatDate(bool empty, DateTime d)
        {
            return empty ? null : d.ToString(d.Year == VCardText.NoYear ? "--MM-dd" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        static EContactGender ParseGender(string s)
        {
            s = (s ?? string.Empty).Trim();
            if (Is(s, "Male") || Is(s, "M")) return EContactGender.Male;
            if (Is(s, "Female") || Is(s, "F")) return EContactGender.Female;
            return EContactGender.Unspecified;
        }

        static EContactSensitivity ParseSensitivity(string s)
        {
            foreach (EContactSensitivity e in new[] { EContactSensitivity.Personal, EContactSensitivity.Private, EContactSensitivity.Confidential })
                if (Is((s ?? string.Empty).Trim(), e.ToString())) return e;
            return EContactSensitivity.Normal;
        }

        static bool IsTrue(string s) { return Is(s, "True") || Is(s, "Yes") || s == "1"; }
    }
}
