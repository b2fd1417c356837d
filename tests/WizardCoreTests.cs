using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The wizard's transfer, start mode and texts, without WPF. </summary>
    public class WizardCoreTests : IDisposable
    {
        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "wct-" + Guid.NewGuid().ToString("N"));

        static WizardCoreTests()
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

        public void Dispose() { try { Directory.Delete(m_sDir, true); } catch (IOException) { } }

        static string Cards(params string[] arNames) { return string.Concat(arNames.Select(s => "BEGIN:VCARD\r\nVERSION:3.0\r\nN:" + s + ";;;;\r\nFN:" + s + "\r\nEND:VCARD\r\n")); }

        /// <summary> Two vCard-file sources (by default with 4 and 3 contacts) and a vCard-folder destination, as the progress page hands them over. </summary>
        WizardTransfer TwoFilesToFolder(out string sDstDir, string sCardsA = null, string sCardsB = null)
        {
            Directory.CreateDirectory(m_sDir);
            File.WriteAllText(Path.Combine(m_sDir, "a.vcf"), sCardsA ?? Cards("Anna", "Bob", "Cyril", "Dana"));
            File.WriteAllText(Path.Combine(m_sDir, "b.vcf"), sCardsB ?? Cards("Emil", "Fred", "Gina"));
            sDstDir = Directory.CreateDirectory(Path.Combine(m_sDir, "out")).FullName;
            var sources = new[] { "a.vcf", "b.vcf" }.Select(f => (WizardService)new WizardServiceVcf { SrcPickerFiles = new[] { new VcfPickerItem { FilePath = Path.Combine(m_sDir, f), IsChecked = true } } });
            return new WizardTransfer(sources, new WizardServiceVcf { DstDir = sDstDir });
        }

        static string AllText(string sDir) { return string.Concat(Directory.GetFiles(sDir).Select(File.ReadAllText)); }

        static int CountCards(string s) { return s.Split(new[] { "BEGIN:VCARD" }, StringSplitOptions.None).Length - 1; }

        [Fact]
        public void FreeTransferFromTwoVcardFilesStopsAtFiveAndCountsTheRestSkipped()
        {
            string sDst;
            WizardTransfer transfer = TwoFilesToFolder(out sDst);

            Assert.Equal(EOverallProgressState.FinishedSomeSkipped, transfer.Run());
            string sOut = AllText(sDst);
            Assert.Equal(WizardService.MAX_CONTACTS_TO_FREE_TRANSFER, CountCards(sOut));
            Assert.Contains("Emil", sOut);
            Assert.DoesNotContain("Fred", sOut);
            Assert.Equal(2, transfer.SkippedByCap);
            Assert.Equal(5, transfer.Destination.ImportStats.Imported);
        }

        [Fact]
        public void ContactsPickedOnlyFromTheSecondSourceAreTransferredInFreeMode()
        {
            string sDst;
            WizardTransfer transfer = TwoFilesToFolder(out sDst, Cards("Anna", "Bob", "Cyril", "Dana", "Emil", "Fred", "Gina"), Cards("Hana", "Ivan"));
            // the contact filter's OK: none of the first source's contacts picked, all of the second's
            foreach (WizardService src in transfer.Sources)
                Assert.True(src.ExportCards(WizardService.EExportMode.Preview, -1));
            WizardService.CExportedCardsStore first = transfer.Sources[0].ExportedCards.StoresItem(0);
            first.SetSelected(null, first.Selected);

            transfer.Run();
            string sOut = AllText(sDst);
            Assert.Equal(2, CountCards(sOut));
            Assert.Contains("Ivan", sOut);
            Assert.Equal(2, transfer.Exported);
        }

        [Fact]
        public void CancelStopsTheTransferBeforeTheImport()
        {
            string sDst;
            WizardTransfer cancelled = TwoFilesToFolder(out sDst);
            var states = new List<EOverallProgressState>();
            cancelled.StateChanged += t => states.Add(t.State);
            cancelled.Progress += (service, progress) => cancelled.Cancel();
            Assert.Equal(EOverallProgressState.CancelledExport, cancelled.Run());
            Assert.Contains(EOverallProgressState.CancellingExport, states);
            Assert.Empty(Directory.GetFiles(sDst));
        }

        [Fact]
        public void RemapOnHandsTheWrittenExcelFileToTheMappingWizard()
        {
            Directory.CreateDirectory(m_sDir);
            File.WriteAllText(Path.Combine(m_sDir, "a.vcf"), Cards("Anna", "Bob"));
            string[] arHanded = null;
            var dst = new WizardServiceXls { DstDir = m_sDir, HandOver = arFiles => arHanded = arFiles };
            var src = new WizardServiceVcf { SrcPickerFiles = new[] { new VcfPickerItem { FilePath = Path.Combine(m_sDir, "a.vcf"), IsChecked = true } } };
            Assert.Equal(EOverallProgressState.FinishedSuccess, new WizardTransfer(new[] { src }, dst).Run());
            Assert.Equal(".xlsx", Path.GetExtension(arHanded.Single()));
            Assert.True(File.Exists(arHanded[0]));
        }

        [Fact]
        public void StartupModeComesFromTheCodeOrNameElseDefault()
        {
            Assert.Equal(EWizardStartupMode.ExportToGoogle, Globals.ParseStartupMode(new string[0], "g2d_so"));
            Assert.Equal(EWizardStartupMode.CardEditor, Globals.ParseStartupMode(new[] { "/src=C:\\a.vcf", "/CardEditor" }, "vCardWizardApp"));
            Assert.Equal(EWizardStartupMode.Default, Globals.ParseStartupMode(new[] { "/dst=Outlook", "7" }, "vCardWizardApp"));
        }

        [Fact]
        public void LanguageFileHoldsEveryTextTheProgramNames()
        {
            foreach (var prop in typeof(LangEx).GetProperties().Where(p => p.Name.StartsWith("TEXT_")))
                Assert.DoesNotContain("LID_", (string)prop.GetValue(Globals.Lang));
            Assert.Equal("Transfer", Globals.Lang.GetFormText("WizardWnd", "LID_BTN_NEXT_TRANSFER"));
            Assert.Equal("Transfer 5", Globals.Lang.GetFormText("FreeLimitsWnd", "LID_BTN_CONTINUE_FORMAT", 5));

            // a translated text may hold an apostrophe, which also opens a comment outside quotes
            Directory.CreateDirectory(m_sDir);
            string sFile = Path.Combine(m_sDir, "Own.EN.lng");
            File.WriteAllText(sFile, "[version]\nsignature=\"4Team.LangIniFile\"\nlangid=\"EN\"\nlang=\"English\"\n" +
                "[Own]\nformat=\"net\"\nforms=\"Wnd\"\n[Own.Wnd]\nLID_A=\"Don't stop\" ' note\n");
            var lang = new LangEx(Globals.Log);
            Assert.True(lang.Init(sFile, "Own"));
            Assert.Equal("Don't stop", lang.GetFormText("Wnd", "LID_A"));
        }
    }
}
