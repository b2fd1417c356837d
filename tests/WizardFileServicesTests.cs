using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
using vCardWizard.Factories;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The vCard, CSV and Excel file services as the wizard creates them, on files the tests write. </summary>
    public class WizardFileServicesTests : IDisposable
    {
        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "wfs-" + Guid.NewGuid().ToString("N"));

        static WizardFileServicesTests()
        {
            Globals.Log = Globals.Log ?? Log.CreateDummyLog();
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            if (Globals.Lang == null)
            {
                var lang = new LangEx(Globals.Log);
                lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
                Globals.Lang = lang;
            }
            Globals.CardConverter = Globals.CardConverter ?? new CardConverter4Team.CardConverter();
            Globals.Lib4Team = Globals.Lib4Team ?? new CLib4Team("vCardWizard");
        }

        public WizardFileServicesTests() { Directory.CreateDirectory(m_sDir); }
        public void Dispose() { try { Directory.Delete(m_sDir, true); } catch (IOException) { } }

        static string Card(string sFirst, string sLast, string sRev = null)
        {
            return "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + sLast + ";" + sFirst + ";;;\r\nFN:" + sFirst + " " + sLast
                + "\r\nTEL;TYPE=CELL:+420 777 " + sFirst.Length + "00 " + sLast.Length + "00\r\nEMAIL;TYPE=INTERNET:" + sFirst.ToLower() + "@example.org"
                + "\r\nADR;TYPE=HOME:;;Main Street 1;Springfield;;12345;Country\r\n" + (sRev == null ? "" : "REV:" + sRev + "\r\n") + "END:VCARD\r\n";
        }

        string Dir(string sName) { string s = Path.Combine(m_sDir, sName); Directory.CreateDirectory(s); return s; }

        string Write(string sName, string sText) { string s = Path.Combine(m_sDir, sName); File.WriteAllText(s, sText); return s; }

        static string AllText(string sDir) { return string.Concat(Directory.GetFiles(sDir).OrderBy(f => f).Select(File.ReadAllText)); }

        static int CountCards(string sText) { return sText.Split(new[] { "BEGIN:VCARD" }, StringSplitOptions.None).Length - 1; }

        /// <summary> A service as the wizard's factory creates it, then set up as its VM and the progress page set it. </summary>
        static T Svc<T>(EWizardService eService, Action<T> setUp) where T : WizardService
        {
            var service = (T)WizardServiceFactory.Construct(eService);
            setUp(service);
            return service;
        }

        /// <summary> A vCard-file source with the files checked, as the picker hands them to the service. </summary>
        static WizardServiceVcf VcfSource(params string[] arFiles)
        {
            return Svc<WizardServiceVcf>(EWizardService.Vcf, s => { s.SrcPickerFiles = arFiles.Select(f => new VcfPickerItem { FilePath = f, IsChecked = true }).ToArray(); });
        }

        static byte[] Export(WizardService src, int cMax = -1)
        {
            Assert.True(src.ExportCards(WizardService.EExportMode.Normal, cMax));
            var lst = new List<byte[]>();
            src.ExportedCards.PutSelectedCards(lst);
            return Globals.ConcatCards(lst);
        }

        string TwoFiles()
        {
            Write("a.vcf", Card("Anna", "Novak") + Card("Bob", "Stone") + Card("Cyril", "Brown"));
            Write("b.vcf", Card("Dana", "White") + Card("Emil", "Black"));
            return m_sDir;
        }

        [Fact]
        public void VcfFilesToFolderIn21And30SingleFileOrOnePerContact()
        {
            TwoFiles();
            byte[] arCards = Export(VcfSource(Path.Combine(m_sDir, "a.vcf"), Path.Combine(m_sDir, "b.vcf")));

            var single = Svc<WizardServiceVcf>(EWizardService.Vcf, s => { s.DstDir = Dir("v21"); s.SaveToSingleFile = true; s.ImportVersion = ECardVersion.v21; });
            Assert.True(single.ImportCards(arCards, EDuplicateResolution.TransferAll, 5));
            Assert.Single(single.DstFilenames);
            string s21 = AllText(single.DstDir);
            Assert.Equal(5, CountCards(s21));
            Assert.Contains("VERSION:2.1", s21);
            Assert.Equal(5, single.ImportStats.Imported);

            var each = Svc<WizardServiceVcf>(EWizardService.Vcf, s => { s.DstDir = Dir("v30"); s.SaveToSingleFile = false; s.ImportVersion = ECardVersion.v3; });
            Assert.True(each.ImportCards(arCards, EDuplicateResolution.TransferAll, 5));
            Assert.Equal(5, Directory.GetFiles(each.DstDir).Length);
            Assert.Contains("VERSION:3.0", File.ReadAllText(Directory.GetFiles(each.DstDir)[0]));
            Assert.Contains("Emil", AllText(each.DstDir));
        }

        [Fact]
        public void VcfImportResolvesDuplicatesByEachMethod()
        {
            string sDst = Dir("dst");
            File.WriteAllText(Path.Combine(sDst, "old.vcf"), Card("Anna", "Novak", "2020-01-01T00:00:00Z") + Card("Bob", "Stone", "2020-01-01T00:00:00Z"));
            byte[] arCards = Encoding.UTF8.GetBytes(Card("Anna", "Novak", "2024-01-01T00:00:00Z") + Card("Bob", "Stone", "2019-01-01T00:00:00Z") + Card("Cyril", "Brown"));
            var dst = Svc<WizardServiceVcf>(EWizardService.Vcf, s => { s.DstDir = sDst; s.SaveToSingleFile = true; });

            Assert.True(dst.ImportCards(arCards, EDuplicateResolution.DoNotImport, 3));
            Assert.Equal(new[] { 1, 2 }, new[] { dst.ImportStats.Imported, dst.ImportStats.Skipped });
            Assert.True(dst.ImportCards(arCards, EDuplicateResolution.KeepNewest, 3));
            Assert.Equal(new[] { 1, 2 }, new[] { dst.ImportStats.Imported, dst.ImportStats.Skipped });
            Assert.Contains("2024", File.ReadAllText(Path.Combine(sDst, "old.vcf")));
            Assert.True(dst.ImportCards(arCards, EDuplicateResolution.TransferAll, 3));
            Assert.Equal(3, dst.ImportStats.Imported);
            Assert.Equal(2 + 1 + 3, CountCards(AllText(sDst)));
        }

        [Fact]
        public void VcfToCsvAndBackKeepsNamesPhonesEmailsAndAddresses()
        {
            TwoFiles();
            byte[] arCards = Export(VcfSource(Path.Combine(m_sDir, "a.vcf")));
            foreach (var eType in new[] { CardConverter4Team.ECsvType.Outlook, CardConverter4Team.ECsvType.Google })
            {
                var csvDst = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.DstDir = Dir("csv" + eType); s.CsvType = eType; });
                Assert.True(csvDst.ImportCards(arCards, EDuplicateResolution.Default, 3));
                Assert.Equal(3, csvDst.ImportStats.Imported);

                var csvSrc = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.SrcPickerFiles = new[] { new CsvPickerFile { FilePath = csvDst.DstFilenames[0], IsChecked = true } }; });
                var vcfDst = Svc<WizardServiceVcf>(EWizardService.Vcf, s => { s.DstDir = Dir("back" + eType); s.SaveToSingleFile = true; });
                Assert.True(vcfDst.ImportCards(Export(csvSrc), EDuplicateResolution.Default, 3));
                string sBack = AllText(vcfDst.DstDir);
                Assert.Equal(3, CountCards(sBack));
                foreach (string s in new[] { "Novak", "Cyril", "777 500 500", "bob@example.org", "Main Street 1", "Springfield", "12345" })
                    Assert.Contains(s, sBack);
            }
        }

        [Fact]
        public void CsvWithoutHeadersOrPerContactAndCsvToExcelToVcf()
        {
            TwoFiles();
            byte[] arCards = Export(VcfSource(Path.Combine(m_sDir, "a.vcf")));
            var perContact = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.DstDir = Dir("each"); s.SaveToSingleFile = false; s.SaveHeaders = false; });
            Assert.True(perContact.ImportCards(arCards, EDuplicateResolution.Default, 3));
            Assert.Equal(3, perContact.DstFilenames.Length);
            Assert.DoesNotContain("First Name", File.ReadAllText(perContact.DstFilenames[0]));

            var csv = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.DstDir = Dir("csv"); s.CsvType = CardConverter4Team.ECsvType.Outlook; });
            Assert.True(csv.ImportCards(arCards, EDuplicateResolution.Default, 3));
            var csvSrc = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.SrcPickerFiles = new[] { new CsvPickerFile { FilePath = csv.DstFilenames[0], IsChecked = true } }; });
            var xls = Svc<WizardServiceXls>(EWizardService.Xls, s => { s.DstDir = Dir("xls"); s.ExcelExt = EXlsDstExt.xlsx; s.CsvType = CardConverter4Team.ECsvType.Google; });
            Assert.True(xls.ImportCards(Export(csvSrc), EDuplicateResolution.Default, 3));
            Assert.EndsWith(".xlsx", xls.DstFilename);

            var xlsSrc = Svc<WizardServiceXls>(EWizardService.Xls, s => { s.SrcFiles = new[] { new XlsFileInfo { FilePath = xls.DstFilename, IsChecked = true }, new XlsFileInfo { FilePath = "unchecked.xlsx" } }; });
            Assert.Equal(1, xlsSrc.SrcFiles_SelectedCount);
            string sBack = Encoding.UTF8.GetString(Export(xlsSrc));
            Assert.Equal(3, CountCards(sBack));
            foreach (string s in new[] { "Anna", "Stone", "cyril@example.org", "Springfield" })
                Assert.Contains(s, sBack);
        }

        [Fact]
        public void CsvSourceCountsAFileItCannotReadAsAnErrorAndReadsTheOthers()
        {
            TwoFiles();
            var csv = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.DstDir = Dir("csv"); });
            Assert.True(csv.ImportCards(Export(VcfSource(Path.Combine(m_sDir, "b.vcf"))), EDuplicateResolution.Default, 2));
            string sEmpty = Write("empty.csv", "");
            var src = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.SrcPickerFiles = new[] { sEmpty, csv.DstFilenames[0] }.Select(f => new CsvPickerFile { FilePath = f, IsChecked = true }).ToArray(); });
            Assert.Equal(2, CountCards(Encoding.UTF8.GetString(Export(src))));
            Assert.Equal(1, src.ExportStats.Errors);
            Assert.Equal(WizardService.EFatalError.IOError, src.ExportStats.FatalErrors);
        }

        [Fact]
        public void TheCapTheCallerPassesIsSharedByTheFilesOfASource()
        {
            TwoFiles();
            string a = Path.Combine(m_sDir, "a.vcf"), b = Path.Combine(m_sDir, "b.vcf");

            var src = VcfSource(a, b);
            Assert.Equal(5, src.CountCardsToExport(100));
            Assert.Equal(4, CountCards(Encoding.UTF8.GetString(Export(src, 4))));

            var csv = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.DstDir = Dir("csv"); });
            Assert.True(csv.ImportCards(Export(VcfSource(a, b)), EDuplicateResolution.Default, 5));
            var csvSrc = Svc<WizardServiceCsv>(EWizardService.Csv, s => { s.SrcPickerFiles = new[] { new CsvPickerFile { FilePath = csv.DstFilenames[0], IsChecked = true } }; });
            Assert.Equal(5, csvSrc.CountCardsToExport(100));
            Assert.Equal(2, CountCards(Encoding.UTF8.GetString(Export(csvSrc, 2))));
        }
    }
}
