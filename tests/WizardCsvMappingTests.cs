using System;
using System.IO;
using System.Text;
using CardConverter4Team;
using JaldaRel.IO;
using vCardWizard.CsvMapping;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The CSV mapping wizard's profiles on files the tests write. </summary>
    public class WizardCsvMappingTests : IDisposable
    {
        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "wcp-" + Guid.NewGuid().ToString("N"));

        static WizardCsvMappingTests()
        {
            Globals.Log = Globals.Log ?? Log.CreateDummyLog();
            if (Globals.Lang == null)
            {
                var lang = new LangEx(Globals.Log);
                lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
                Globals.Lang = lang;
            }
            Globals.Options = Globals.Options ?? new OptionsEx(null, "braveBex", "vCardWizard", Globals.Log);
            Globals.CardConverter = Globals.CardConverter ?? new CardConverter();
            Globals.CsvLocales = Globals.CsvLocales ?? new CCsvOutlookLocales(CCsvOutlookLocales.ENGINE_LOCALES);
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        public WizardCsvMappingTests() { Directory.CreateDirectory(m_sDir); }
        public void Dispose() { try { Directory.Delete(m_sDir, true); } catch (IOException) { } }

        [Fact]
        public void RemapDestinationHandsTheFileItWroteToTheMappingWizard()
        {
            string[] arHanded = null;
            var remap = new WizardServiceCsvRemap { DstDir = m_sDir, CsvType = ECsvType.Outlook, HandOver = arFiles => arHanded = arFiles };
            string sCards = "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Novak;Anna;;;\r\nFN:Anna Novak\r\nEND:VCARD\r\n"
                + "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Stone;Bob;;;\r\nFN:Bob Stone\r\nEND:VCARD\r\n";
            Assert.True(remap.ImportCards(Encoding.UTF8.GetBytes(sCards), EDuplicateResolution.TransferAll, 2));

            Assert.Equal(remap.DstFilenames, arHanded);
            var headers = new vCardWizard.CsvMapping.CsvHeaders();
            var info = new CsvFileInfo();
            int hr;
            Assert.True(headers.LoadFromCsv(arHanded[0], out hr, 0, info));
            Assert.Equal(ECsvType.Outlook, info.CsvType);
        }

        [Fact]
        public void MappingToOutlook365SavedAsProfileLoadsAgain()
        {
            string sSrc = Path.Combine(m_sDir, "outlook.csv");
            File.WriteAllText(sSrc, "First Name,Last Name,E-mail Address\r\nAnna,Novak,anna@example.org\r\n");
            var data = new CsvMappingData();
            Assert.True(data.LoadSrcFile(sSrc, true));
            Assert.True(data.SetProfile(data.Profiles.ToOutlook365, true));
            Assert.Equal("Outlook To Outlook365", data.GenBasename4Profile());
            string sProfile = Path.Combine(m_sDir, data.GenBasename4Profile() + CsvProfileUser.CSVPROFILE_EXT);
            CsvMappingWriter.DefaultMapping(data).Save(sProfile);

            var loaded = new CsvProfileUser();
            Assert.Equal(CsvProfileUser.ELoadResult.OK, loaded.Load(sProfile));
            Assert.Equal(ECsvType.Outlook365, loaded.DstType);
            Assert.Equal(3, loaded.Pairs.Count);
        }

        [Fact]
        public void OutlookToGoogleMappingSavedAsProfileComesBackInTheList()
        {
            string sSrc = Path.Combine(m_sDir, "outlook.csv");
            File.WriteAllText(sSrc, "First Name,Last Name,E-mail Address\r\nAnna,Novak,anna@example.org\r\n");
            var src = new vCardWizard.CsvMapping.CsvHeaders();
            int hr;
            Assert.True(src.LoadFromCsv(sSrc, out hr));
            var map = new CsvProfileUser();
            map.SetSrc(ECsvType.Outlook, src);
            map.SetDst(ECsvType.Google);
            int iEmail = map.DstHeaders.FindHeaderIndex(CsvTools.BuildHeaderCode(ECsvHeaderGroup.Email, ECsvHeaderGroupProp.Value));
            map.AddPair(0, map.DstHeaders.FindHeaderIndex(src[0].Code));
            map.AddPair(1, map.DstHeaders.FindHeaderIndex(src[1].Code));
            map.AddPair(2, iEmail);

            string sProfile = Path.Combine(CsvProfileUser.GetDefaultDirectory(true), "wcp-" + Guid.NewGuid().ToString("N") + CsvProfileUser.CSVPROFILE_EXT);
            try
            {
                map.Save(sProfile);
                var profiles = new CsvProfiles();
                int index = profiles.User_FindIndex(sProfile);
                Assert.True(index >= 0);
                Assert.Contains(map.DisplayName, profiles.GetDisplayNamesNoLID());

                CsvProfileUser loaded = profiles.User(index);
                Assert.Equal(ECsvType.Outlook, loaded.SrcType);
                Assert.Equal(ECsvType.Google, loaded.DstType);
                Assert.Equal(new[] { "Given Name", "Family Name", "E-mail" }, loaded.Pairs.ConvertAll(p => p.dstHeader.Name));
                Assert.Equal(iEmail, loaded.Pairs[2].dstHeaderIndex);
            }
            finally
            {
                File.Delete(sProfile);
            }
        }
    }
}
