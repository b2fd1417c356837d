using System;
using System.Collections.Generic;
using System.IO;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
using vCardWizard.CsvMapping;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The CSV mapping wizard's data and writer on files the tests write. </summary>
    public class WizardCsvMappingWriterTests : IDisposable
    {
        const string OUTLOOK_CSV = "First Name,Last Name,E-mail Address,Mobile Phone,Notes\r\n"
            + "Anna,Novak,anna@example.org,+420 777 100 200,\"Met in Prague, 2019\"\r\n"
            + "Bob,Stone,bob@example.org,,\r\n";

        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "wcm-" + Guid.NewGuid().ToString("N"));

        static WizardCsvMappingWriterTests()
        {
            Globals.Log = Globals.Log ?? Log.CreateDummyLog();
            if (Globals.Lang == null)
            {
                var lang = new LangEx(Globals.Log);
                lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
                Globals.Lang = lang;
            }
            Globals.Options = Globals.Options ?? new OptionsEx(null, "braveBex", "vCardWizard", Globals.Log);
            Globals.CardConverter = Globals.CardConverter ?? new CardConverter4Team.CardConverter();
            Globals.CsvLocales = Globals.CsvLocales ?? new CCsvOutlookLocales(CCsvOutlookLocales.ENGINE_LOCALES);
            Globals.Lib4Team = Globals.Lib4Team ?? new CLib4Team("vCardWizard");
        }

        public WizardCsvMappingWriterTests() { Directory.CreateDirectory(m_sDir); }
        public void Dispose() { try { Directory.Delete(m_sDir, true); } catch (IOException) { } }

        string Write(string sName, string sText) { string s = Path.Combine(m_sDir, sName); File.WriteAllText(s, sText); return s; }

        /// <summary> Writes the source as the wizard's current mapping lays it out, and reads the result back. </summary>
        CsvCells WriteAndRead(CsvMappingData data, string sDstName)
        {
            data.DstFilename = Path.Combine(m_sDir, sDstName);
            CsvProfileUser map = CsvMappingWriter.DefaultMapping(data);
            CsvMappingWriter.WriteFile(data.DstFilename, CsvMappingWriter.BuildRows(data.SrcCells, map, -1), data.DstSeparator, data.DstCodepage);
            var result = new CsvCells();
            int hr;
            Assert.True(result.LoadCsv(data.DstFilename, out hr));
            return result;
        }

        static string Value(CsvCells cells, int iRow, string sHeader)
        {
            for (int i = 0; i < cells.Columns; i++)
                if (cells.Cell(0, i) == sHeader)
                    return cells.Cell(iRow, i);
            throw new KeyNotFoundException(sHeader);
        }

        [Fact]
        public void UpperCaseExtensionsAreTakenAsCsvSourceAndExcelDestination()
        {
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(Write("OUTLOOK.CSV", OUTLOOK_CSV), true));
            var vm = new CsvMapping1VM(data) { DstFilename = Path.Combine(m_sDir, "OUT.XLSX") };
            Assert.True(vm.DstFileExt_IsExcel);
        }

        [Fact]
        public void OutlookCsvRemappedToGoogle()
        {
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(Write("outlook.csv", OUTLOOK_CSV), true));
            Assert.Equal(CardConverter4Team.ECsvType.Outlook, data.SrcType);
            Assert.True(data.SetProfile(data.Profiles.ToGoogle, true));

            CsvCells result = WriteAndRead(data, "google.csv");
            Assert.Equal(CardConverter4Team.ECsvType.Google, result.FileInfo.CsvType);
            Assert.Equal(data.Profiles.ToGoogle.Headers.Count, result.Columns);
            Assert.Equal(3, result.Rows);
            Assert.Equal("Anna", Value(result, 1, "Given Name"));
            Assert.Equal("Stone", Value(result, 2, "Family Name"));
            Assert.Equal("Met in Prague, 2019", Value(result, 1, "Notes"));
            Assert.Equal("anna@example.org", Value(result, 1, "E-mail 1 - Value"));
            Assert.Equal("+420 777 100 200", Value(result, 1, "Phone 1 - Value"));
            Assert.Equal("Mobile", Value(result, 1, "Phone 1 - Type"));
        }

        [Fact]
        public void GroupedColumnsGetAnInstanceEachAndAppendedColumnsGoToNotes()
        {
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(Write("two.csv", "First Name,E-mail Address,E-mail 2 Address,Mobile Phone\r\nAnna,a@example.org,b@example.org,+1 555 0100\r\n"), true));
            CsvProfileUser map = CsvMappingWriter.NewMapping(data);
            int iEmail = map.DstHeaders.FindHeaderIndex(CsvTools.BuildHeaderCode(CardConverter4Team.ECsvHeaderGroup.Email, CardConverter4Team.ECsvHeaderGroupProp.Value));
            map.AddPair(1, iEmail, "Work");
            map.AddPair(2, iEmail, "Home");
            map.AddPair(3, map.DstHeaders.NotesHeaderIndex, EMappingMode.Append_NameValue_byCrLf);

            List<string[]> rows = CsvMappingWriter.BuildRows(data.SrcCells, map, -1);
            Func<string, string> cell = sHeader => rows[1][Array.IndexOf(rows[0], sHeader)];
            Assert.Equal("Work", cell("E-mail 1 - Type"));
            Assert.Equal("a@example.org", cell("E-mail 1 - Value"));
            Assert.Equal("Home", cell("E-mail 2 - Type"));
            Assert.Equal("b@example.org", cell("E-mail 2 - Value"));
            Assert.Equal("Mobile Phone: +1 555 0100", cell("Notes"));
            Assert.DoesNotContain("Phone 2 - Value", rows[0]);
        }

        [Fact]
        public void XlsxSheetRemappedToGoogle()
        {
            string sXlsx = Path.Combine(m_sDir, "outlook.xlsx");
            Globals.SaveXlsRows(sXlsx, "Contacts", new List<string[]> {
                new[] { "First Name", "Last Name", "Job Title" }, new[] { "Cyril", "Brown", "Engineer" } }, Services.EXlsDstExt.xlsx);
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(sXlsx, true));

            CsvCells result = WriteAndRead(data, "google.csv");
            Assert.Equal("Cyril", Value(result, 1, "Given Name"));
            Assert.Equal("Brown", Value(result, 1, "Family Name"));
        }

        [Fact]
        public void CustomHeadersFileGivesTheColumns()
        {
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(Write("outlook.csv", OUTLOOK_CSV), true));
            Assert.True(data.SetProfile(Write("layout.csv", "Surname;First Name;Remark\r\n"), true));
            Assert.True(data.Profile_IsToCustom);

            data.DstSeparator = ";";
            CsvCells result = WriteAndRead(data, "custom.csv");
            Assert.Equal(new[] { "Surname", "First Name", "Remark" }, result.Row(0));
            Assert.Equal("Anna", Value(result, 1, "First Name"));
        }
    }
}
