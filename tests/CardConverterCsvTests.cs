using System;
using System.IO;
using System.Text;
using CardConverter4Team;
using Xunit;

namespace vCardWizard.Tests
{
    public class CardConverterCsvTests
    {
        static string TempFile(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        static ECsvType Detect(byte[] data, out bool notCsv, out object sep, out string error, out int cp, out string lid, out bool custom)
        {
            string path = TempFile(data);
            try { return new CardConverter().AutodetectCsv3(path, out notCsv, out sep, out error, out cp, out lid, out custom); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void AutodetectCsv3_OutlookFile_TypeSeparatorCodepage()
        {
            string headers = "\"First Name\",\"Middle Name\",\"Last Name\",\"Title\",\"Company\",\"Job Title\",\"E-mail Address\",\"Notes\",\"Business Country/Region\"";
            byte[] data = Encoding.UTF8.GetPreamble();
            data = Combine(data, Encoding.UTF8.GetBytes(headers + "\r\nJörg,,Müller,Dr.,ACME,CEO,j@acme.test,,Germany\r\n"));

            ECsvType type = Detect(data, out bool notCsv, out object sep, out string error, out int cp, out string lid, out bool custom);

            Assert.False(notCsv);
            Assert.Equal(ECsvType.Outlook, type);
            Assert.Equal(1, (int)sep);
            Assert.Equal(65001, cp);
            Assert.Null(lid);
            Assert.False(custom);
        }

        [Fact]
        public void AutodetectCsv3_GoogleFile_SemicolonsAndGroupedCodes()
        {
            string csv = "Name;Given Name;Family Name;E-mail 1 - Type;E-mail 1 - Value;E-mail 2 - Value;Phone 1 - Value;Group Membership\n" +
                         "Ann Lee;Ann;Lee;* Home;ann@x.test;ann2@x.test;+1 555;* myContacts\n";
            string path = TempFile(Encoding.ASCII.GetBytes(csv));
            try
            {
                var cc = new CardConverter();
                ECsvType type = cc.AutodetectCsv3(path, out bool notCsv, out object sep, out string error, out int cp, out string lid, out bool custom);
                Assert.Equal(ECsvType.Google, type);
                Assert.Equal(2, (int)sep);
                Assert.Equal(0, cp);
                Assert.False(custom);

                CsvContent content = cc.LoadCsvContent(path, cp);
                content.Separators = sep;
                CsvCells cells = content.Parse(-1, 0, (ECsvParseFlags)15, Type.Missing, Type.Missing);
                Assert.Equal(2, cells.RowCount);
                Assert.True(cells.HasHeaderRow);
                Assert.Equal(102, cells.get_HeaderCode(7));
                // E-mail 2 - Value: group Email (1), index 1, prop Value (2)
                Assert.Equal((1 << 24) | (1 << 8) | 2, cells.get_HeaderCode(5));
                Assert.Equal("ann2@x.test", ((string[])cells.row[1])[5]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Parse_QuotesDoubledQuotesAndLineBreaksInCells()
        {
            string csv = "First Name,Last Name,Notes\r\n\"Smith, Jr.\",\"O\"\"Neil\",\"line 1\r\nline 2\"\r\n\r\n  Bob  ,\"  Lee \",x\r\n";
            var content = new CardConverter().LoadCsvContentFromMemory(Encoding.UTF8.GetBytes(csv), 65001);
            CsvCells cells = content.Parse(-1, 0, (ECsvParseFlags)12, Type.Missing, Type.Missing);

            Assert.Equal(3, cells.RowCount);
            Assert.Equal(3, cells.ColCount);
            Assert.Equal(new[] { "Smith, Jr.", "O\"Neil", "line 1\r\nline 2" }, (string[])cells.get_row(1));
            Assert.Equal("Bob", cells.get_Cell(2, 0));
            Assert.Equal("  Lee ", cells.get_Cell(2, 1));
            Assert.Equal(78, cells.get_HeaderCode(2));

            CsvCells first = content.Parse(1);
            Assert.Equal(1, first.RowCount);
            Assert.Equal("Notes", first.get_Cell(0, 2));

            cells.PlainCsvEx(EPlainCsvFlags.IgnoreEscapeCharacters | EPlainCsvFlags.TreatOnlyFirstSeparatorAsSeparator);
            Assert.Equal(new[] { "First Name", "Last Name,Notes" }, (string[])cells.get_row(0));
        }

        [Fact]
        public void AutodetectCsvHeaders_CodesCustomNamesAndOutlookLanguage()
        {
            var cc = new CardConverter();
            ECsvType type = cc.AutodetectCsvHeaders(new[] { "Title", "Job Title", "Birthday", "Anniversary", "Shoe Size" }, out Array codes, out string lid, out bool custom);
            Assert.Equal(ECsvType.Outlook, type);
            Assert.Equal(new[] { 1, 8, 53, 50, 0 }, (int[])codes);
            Assert.True(custom);

            type = cc.AutodetectCsvHeaders(new[] { "Имя", "Фамилия", "Заметки" }, out codes, out lid, out custom);
            Assert.Equal(ECsvType.Outlook, type);
            Assert.Equal("RU10", lid);
            Assert.Equal(new[] { 2, 4, 78 }, (int[])codes);
            CsvOutlookLocale ru = cc.get_CsvOutlookLocalesItem(lid);
            Assert.Equal("Заметки", ru.HeaderName(77));
            Assert.Equal(78, ru.HeaderCode(77, 0));

            Assert.True(cc.ParseGooglePlainName("Organization 2 - Type", out ECsvHeaderGroup g, out ECsvHeaderGroupProp p, out string t, out int index));
            Assert.Equal(ECsvHeaderGroup.CHG_ORGANIZATION, g);
            Assert.False(string.IsNullOrEmpty(t));
            Assert.Equal(1, index);
            Assert.False(cc.ParseGooglePlainName("Organization - Type", out g, out p, out t, out index));
        }

        [Fact]
        public void AutodetectCsv3_NotCsv_ReportsError()
        {
            ECsvType type = Detect(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D }, out bool notCsv, out object sep, out string error, out int cp, out string lid, out bool custom);
            Assert.True(notCsv);
            Assert.False(string.IsNullOrEmpty(error));
            Assert.Equal(ECsvType.Unknown, type);

            Detect(Encoding.ASCII.GetBytes("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann\r\nEND:VCARD\r\n"), out notCsv, out sep, out error, out cp, out lid, out custom);
            Assert.True(notCsv);
        }

        [Fact]
        public void CsvToCards_CardsToCsv_RoundTripKeepsFields()
        {
            string[] names = { "First Name", "Last Name", "Company", "Job Title", "Business Street", "Business City", "Business Phone",
                "Business Phone 2", "Mobile Phone", "E-mail Address", "E-mail 2 Address", "Birthday", "Spouse", "Notes", "Web Page" };
            string[] values = { "Ann", "Lee", "ACME", "CEO", "1 Main St", "Springfield", "+1 555 0100", "+1 555 0101", "+1 555 0199",
                "ann@acme.test", "ann@home.test", "1980-01-15", "Bob", "likes \"tea\", coffee\r\nsecond line", "http://acme.test" };
            string csv = string.Join(",", Array.ConvertAll(names, n => "\"" + n + "\"")) + "\r\n" +
                         string.Join(",", Array.ConvertAll(values, v => "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n";
            var cc = new CardConverter();
            CsvCells cells = cc.LoadCsvContentFromMemory(Encoding.UTF8.GetBytes(csv), 65001).Parse(-1, 0, (ECsvParseFlags)15, Type.Missing, Type.Missing);

            Cards cards = cc.CsvToCards(cells, null, 1);
            Assert.Equal(1, cards.Count);
            Assert.Equal("+1 555 0101", cards.get_ItemContact(0).Business2TelephoneNumber);
            byte[] vcards = (byte[])cards.GetAllItems();

            string[][] outlook = cc.CardsToCsv(vcards, ECsvType.Outlook, null);
            Assert.Equal(2, outlook.Length);
            Assert.Equal(92, outlook[0].Length);
            for (int i = 0; i < names.Length; i++)
                Assert.Equal(values[i], outlook[1][Array.IndexOf(outlook[0], names[i])]);

            string[][] google = cc.CardsToCsv(vcards, ECsvType.Google, null);
            Assert.Equal("ann@home.test", google[1][Array.IndexOf(google[0], "E-mail 2 - Value")]);
            Assert.Equal(-1, Array.IndexOf(google[0], "E-mail 3 - Value"));
            Cards back = cc.CsvToCards(cc.LoadCsvContentFromMemory(Encoding.UTF8.GetBytes(ToCsv(google)), 65001).Parse(-1), null, 1);
            Assert.Equal("+1 555 0199", back.get_ItemContact(0).MobileTelephoneNumber);
            Assert.Equal("ACME", back.get_ItemContact(0).CompanyName);
        }

        [Fact]
        public void CsvToCards_CardsToCsv_BirthdayWithoutYearStaysWithoutYear()
        {
            var cc = new CardConverter();
            string csv = "Name,Given Name,Family Name,Birthday\r\nAnn Lee,Ann,Lee,--05-17\r\n";
            byte[] vcards = (byte[])cc.CsvToCards(cc.LoadCsvContentFromMemory(Encoding.UTF8.GetBytes(csv), 65001).Parse(-1), null, 1).GetAllItems();
            Assert.Contains("BDAY:--0517\r\n", Encoding.UTF8.GetString(vcards));
            foreach (ECsvType type in new[] { ECsvType.Google, ECsvType.Outlook })
            {
                string[][] rows = cc.CardsToCsv(vcards, type, null);
                Assert.Equal("--05-17", rows[1][Array.IndexOf(rows[0], "Birthday")]);
            }
        }

        static string ToCsv(string[][] rows)
        {
            var sb = new StringBuilder();
            foreach (var r in rows) sb.Append(string.Join(",", Array.ConvertAll(r, v => "\"" + v.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            return sb.ToString();
        }

        static byte[] Combine(byte[] a, byte[] b)
        {
            var r = new byte[a.Length + b.Length];
            Buffer.BlockCopy(a, 0, r, 0, a.Length);
            Buffer.BlockCopy(b, 0, r, a.Length, b.Length);
            return r;
        }
    }
}
