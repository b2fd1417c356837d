using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CardConverter4Team;
using Xunit;

namespace vCardWizard.Tests
{
    public class CardConverterVcardTests : IDisposable
    {
        const string Card21 =
            "BEGIN:VCARD\r\nVERSION:2.1\r\nN:Smith;John;;Dr.;Jr.\r\nFN:John Smith\r\nORG:Acme;Sales\r\n" +
            "TEL;WORK;VOICE:111\r\nTEL;WORK;VOICE:112\r\nTEL;CELL:222\r\nEMAIL;INTERNET:john@acme.test\r\n" +
            "NOTE;CHARSET=windows-1252;ENCODING=QUOTED-PRINTABLE:Caf=E9 line one=0D=0Aline=\r\n two\r\n" +
            "REV:20200101T100000Z\r\nEND:VCARD\r\n";
        const string Card30 =
            "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Doe;Jane;;;\r\nFN:Jane Doe\r\nADR;TYPE=HOME,PREF:;;Long\r\n  Street 1;Town;;12345;Land\r\n" +
            "PHOTO;ENCODING=b;TYPE=PNG:iVBORw0K\r\n GgoAAAA=\r\nCATEGORIES:A\\,B,C\r\nEND:VCARD\r\n";

        readonly string m_dir = Path.Combine(Path.GetTempPath(), "ccvcard-" + Guid.NewGuid().ToString("N"));

        public CardConverterVcardTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }

        string Write(string name, string text, Encoding enc = null)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllBytes(path, (enc ?? Encoding.UTF8).GetBytes(text));
            return path;
        }

        class Progress : ICardConverterProgress
        {
            public int[] Last;
            public bool Cancel;
            public bool IsCardConverterCancelled() { return Cancel; }
            public void OnCardConverterProgress(int i, int c, int ok, int skipped, int errors) { Last = new[] { i, c, ok, skipped, errors }; }
        }

        [Fact]
        public void LoadFile_ReadsAllCards_ReportsProgress_AndHonoursTheLimit()
        {
            string path = Write("a.vcf", Card21 + Card30 + "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Cut off\r\n");
            var conv = new CardConverter();
            var progress = new Progress();
            Cards cards = conv.LoadFile(path, -1, false, progress);
            Assert.Equal(2, cards.Count);
            Assert.Equal(new[] { 2, 3, 2, 0, 1 }, progress.Last);
            Assert.Equal("Jane Doe", cards.get_ItemContact(1).FormattedName);
            Assert.Equal(1, conv.LoadFile(path, 1, false, null).Count);
            int picked = 0;
            Assert.Equal(3, conv.CountFilesContacts(new[] { path }, ref picked, 10));
        }

        [Fact]
        public void LoadFiles_SkipSameContacts_DropsIdenticalCards()
        {
            string a = Write("a.vcf", Card21 + Card30), b = Write("b.vcf", Card30);
            Cards cards = new CardConverter().LoadFiles(new[] { a, b }, EConverterLoadFlags.SkipSameContacts, true, null);
            Assert.Equal(2, cards.Count);
        }

        [Fact]
        public void Parsing_QuotedPrintableCharsetFoldingPhotoAndStructuredValues()
        {
            Cards cards = new CardConverter().LoadMemory(Encoding.UTF8.GetBytes(Card21 + Card30), 0, null);
            CardContact john = cards.get_ItemContact(0), jane = cards.get_ItemContact(1);
            Assert.Equal("Café line one\r\nline two", john.Body);
            Assert.Equal("Smith", john.LastName);
            Assert.Equal("Jr.", john.Suffix);
            Assert.Equal("Sales", john.Department);
            Assert.Equal("111", john.BusinessTelephoneNumber);
            Assert.Equal("112", john.Business2TelephoneNumber);
            Assert.Equal("222", john.MobileTelephoneNumber);
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 0, DateTimeKind.Utc), john.LastModificationTime.ToUniversalTime());
            Assert.Equal("Long Street 1", jane.HomeAddress.Street);
            Assert.Equal(EContactAddress.Home, jane.SelectedMailingAddress);
            Assert.Equal("png", jane.PhotoExt);
            Assert.Equal(Convert.FromBase64String("iVBORw0KGgoAAAA="), (byte[])jane.Photo);
            string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            Assert.Equal("A,B" + sep + "C", jane.Categories);
        }

        [Fact]
        public void IsCardFileValid_AcceptsVcardsOnly_EmptyBufferGivesNoCards()
        {
            var conv = new CardConverter();
            Assert.True(conv.IsCardFileValid(Write("u16.vcf", "\uFEFF" + Card30, Encoding.Unicode)));
            Assert.False(conv.IsCardFileValid(Write("n.txt", "Name,Phone\r\nJohn,111\r\n")));
            Assert.False(conv.IsCardFileValid(Write("e.vcf", "")));
            Assert.False(conv.IsCardFileValid(Path.Combine(m_dir, "missing.vcf")));
            Assert.Equal(0, conv.LoadMemory(new byte[0], 0, null).Count);
            Assert.Equal(1, conv.LoadFile(Path.Combine(m_dir, "u16.vcf"), -1, false, null).Count);
        }

        [Theory]
        [InlineData(3.0, 65001, null)]
        [InlineData(2.1, 1251, "windows-1251")]
        public void GenerateCard_RoundTripsEveryKindOfField(double version, int codepage, string iso)
        {
            var conv = new CardConverter();
            CardContact c = conv.CreateCardContact();
            c.FirstName = "Иван"; c.LastName = "Petrov; Jr"; c.CompanyName = "Acme"; c.Department = "R&D";
            c.Body = "two\r\nlines, a \\ and ;";
            c.AddAddress("PO 1", "Room 5", "Main St", "Town", "ST", "12345", "Land", EContactAddress.cntADDR_BUSINESS);
            c.SelectedMailingAddress = EContactAddress.Business;
            c.AddTelephone("1", EContactTelephone.cntTEL_TTYTDD);
            c.AddTelephone("2", EContactTelephone.HomeFax);
            c.AddTelephone("3", EContactTelephone.Primary);
            c.AddEmail("a@b.test", "");
            c.AddEmail("x400", "X400");
            c.AddIMAddress("im:me");
            c.AddRelatedName("Boss", EContactRelatedName.cntREL_MANAGER, Type.Missing);
            c.AddRelatedName("Kid1", EContactRelatedName.Children);
            c.AddRelatedName("Kid2", EContactRelatedName.Children);
            c.AddUrl("http://work.test", EContactUrl.Business);
            c.AddUrl("http://me.test", EContactUrl.cntURL_PERSONAL);
            c.Birthday = new DateTime(1980, 2, 29);
            c.AddAnniversaryDate(new DateTime(2005, 6, 1), Type.Missing);
            c.Gender = EContactGender.Female;
            c.Sensitivity = EContactSensitivity.Private;
            c.Mileage = "42"; c.User4 = "u4"; c.PhoneticFirstName = "Ivan"; c.ReferredBy = "Ann";
            c.SetPhoto(new byte[] { 0xFF, 0xD8, 1, 2, 3 }, Type.Missing);
            c.LastModificationTime = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);

            byte[] card = (byte[])c.GenerateCard(version, codepage, iso == null ? Type.Missing : (object)iso);
            CardContact r = conv.LoadMemory(card, 0, null).get_ItemContact(0);
            Assert.Equal("Иван", r.FirstName);
            Assert.Equal("Petrov; Jr", r.LastName);
            Assert.Equal("R&D", r.Department);
            Assert.Equal(c.Body, r.Body);
            Assert.Equal("Room 5", r.BusinessAddress.OfficeLocation);
            Assert.Equal("Land", r.BusinessAddress.Country);
            Assert.Equal(EContactAddress.BUSINESS, r.SelectedMailingAddress);
            Assert.Equal(new[] { "1", "2", "3" }, new[] { r.TTYTDDTelephoneNumber, r.HomeFaxNumber, r.PrimaryTelephoneNumber });
            Assert.Equal(new[] { "a@b.test", "SMTP", "x400", "X400" }, new[] { r.Email1, r.Email1AddressType, r.Email2, r.Email2AddressType });
            Assert.Equal("im:me", r.IMAddress);
            Assert.Equal("Boss", r.ManagerName);
            Assert.Equal(c.Children, r.Children);
            Assert.Equal(new[] { "http://work.test", "http://me.test" }, new[] { r.BusinessHomePage, r.PersonalHomePage });
            Assert.Equal(new DateTime(1980, 2, 29), r.Birthday);
            Assert.Equal(new DateTime(2005, 6, 1), r.Anniversary);
            Assert.Equal(EContactGender.Female, r.Gender);
            Assert.Equal(EContactSensitivity.Private, r.Sensitivity);
            Assert.Equal(new[] { "42", "u4", "Ivan", "Ann" }, new[] { r.Mileage, r.User4, r.PhoneticFirstName, r.ReferredBy });
            Assert.Equal("jpg", r.PhotoExt);
            Assert.Equal(5, r.PhotoSize);
            Assert.Equal(c.LastModificationTime, r.LastModificationTime.ToUniversalTime());

            r.ClearDates();
            r.AddAnniversaryDate(new DateTime(0));
            Assert.True(r.AnniversaryIsEmpty);
        }

        static string Person(string first, string rev)
        {
            return "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Last;" + first + ";;;\r\nORG:Org\r\nREV:" + rev + "\r\nEND:VCARD\r\n";
        }

        [Fact]
        public void SaveMemory_WritesOneFilePerContactOrOneFile_KeepNewestAgainstTheFolder()
        {
            var conv = new CardConverter();
            int imported = 0, skipped = 0, errors = 0;
            byte[] buffer = Encoding.UTF8.GetBytes(Person("A", "20200101T000000Z") + Person("B", "20200101T000000Z"));
            var paths = (string[])conv.SaveMemory(buffer, m_dir, "Contacts", false, ref imported, ref skipped, ref errors, 2.1, 65001, Type.Missing, EDRMethod.TransferAll, null);
            Assert.Equal(2, paths.Length);
            Assert.Equal(new[] { 2, 0, 0 }, new[] { imported, skipped, errors });
            Assert.StartsWith("BEGIN:VCARD\r\nVERSION:2.1", File.ReadAllText(paths[0]));

            // A newer A replaces the older file; an older B is skipped; C is new.
            imported = skipped = errors = 0;
            buffer = Encoding.UTF8.GetBytes(Person("A", "20210101T000000Z") + Person("B", "20190101T000000Z") + Person("C", "20190101T000000Z"));
            var progress = new Progress();
            paths = (string[])conv.SaveMemory(buffer, m_dir, "Contacts", false, ref imported, ref skipped, ref errors, 3.0, 65001, "utf-8", EDRMethod.KeepNewest, progress);
            Assert.Equal(new[] { 2, 1, 0 }, new[] { imported, skipped, errors });
            Assert.Equal(new[] { 3, 3, 2, 1, 0 }, progress.Last);
            Assert.Equal(3, Directory.GetFiles(m_dir).Length);
            Cards all = conv.LoadFiles(Directory.GetFiles(m_dir), 0, false, null);
            Assert.Equal(3, all.Count);

            string single = Path.Combine(m_dir, "single");
            imported = 0;
            paths = (string[])conv.SaveMemory(buffer, single, "All", true, ref imported, ref skipped, ref errors, 3.0, 1200, Type.Missing, EDRMethod.TransferAll, null);
            Assert.Equal(new[] { Path.Combine(single, "All.vcf") }, paths);
            Assert.Equal(3, conv.LoadFile(paths[0], -1, false, null).Count);
        }

        [Fact]
        public void DR_ResolvesDuplicatesPerMethod()
        {
            var conv = new CardConverter();
            byte[] existing = Encoding.UTF8.GetBytes(Person("A", "20200101T000000Z") + Person("B", "20200101T000000Z"));
            string[] ids = { "idA", "idB" };
            Cards incoming = conv.LoadMemory(Encoding.UTF8.GetBytes(
                Person("A", "20210101T000000Z") + Person("B", "20190101T000000Z") + Person("C", "20190101T000000Z")), 0, null);
            Cards import, overwrite;
            int skipped;

            conv.DR(incoming, existing, ids, EDRMethod.KeepNewest, out import, out overwrite, out skipped, null);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { import.Count, overwrite.Count, skipped });
            Assert.Equal("C", import.get_ItemContact(0).FirstName);
            Assert.Equal("A", overwrite.get_ItemContact(0).FirstName);
            Assert.Equal("idA", overwrite.get_Tag(0));

            conv.DR(incoming, existing, ids, EDRMethod.DoNotImport, out import, out overwrite, out skipped, null);
            Assert.Equal(new[] { 1, 0, 2 }, new[] { import.Count, overwrite.Count, skipped });

            conv.DR(incoming, existing, ids, EDRMethod.TransferAll, out import, out overwrite, out skipped, null);
            Assert.Equal(new[] { 3, 0, 0 }, new[] { import.Count, overwrite.Count, skipped });
        }
    }
}
