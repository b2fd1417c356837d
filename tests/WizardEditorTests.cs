using System;
using System.IO;
using System.Linq;
using System.Text;
using CardConverter4Team;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The card editor's model (load, browse, edit, the generated card) and the duplicate-resolution choice, without WPF. </summary>
    public partial class WizardEditorTests : IDisposable
    {
        readonly string m_sDir = Path.Combine(Path.GetTempPath(), "WizardEditorTests." + Guid.NewGuid().ToString("N"));

        static WizardEditorTests()
        {
            Globals.Log = Log.CreateDummyLog();
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Globals.Lang = new LangEx(Globals.Log);
            Globals.Lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
            Globals.Lib4Team = new CLib4Team("vCardWizard");
            Globals.CardConverter = new CardConverter();
        }

        public WizardEditorTests() { Directory.CreateDirectory(m_sDir); }
        public void Dispose() { Directory.Delete(m_sDir, true); }

        /// <summary> A store that gives two cards and takes what it is given. </summary>
        class MemoryService : WizardService
        {
            public EDuplicateResolution? ImportedWith;
            public MemoryService() { IsLogged = true; }
            public override string[] GetStoreIDs(out string[] arDisplayNames) { arDisplayNames = new[] { "m" }; return new[] { "m" }; }
            protected override bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMax)
            {
                byte[] arCards = Encoding.UTF8.GetBytes("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:A\r\nEND:VCARD\r\nBEGIN:VCARD\r\nVERSION:3.0\r\nFN:B\r\nEND:VCARD\r\n");
                ExportedCardsEx.Stores.Add(new CExportedCardsStore("m", arCards, null, eVersion, oEncoding, new StatsExport { Selected = 2, Exported = 2 }));
                return true;
            }
            public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected) { ImportedWith = eDR; return true; }
            protected override void Release() { }
            protected override bool LoginExec(object oWnd, ELoginFlags eFlags) { return true; }
            protected override void LogoutExec() { }
            protected override void ClearSelection() { }
        }

        [Fact]
        public void DuplicateResolutionChoiceReachesImportCards()
        {
            // As the summary takes VM.DR after OK and the progress page hands it to the transfer.
            var toCloud = new DuplicateResolutionVM(EDuplicateResolution.KeepNewest, EWizardService.Google) { IsDoNotImport = true };
            var dst = new MemoryService();
            new WizardTransfer(new WizardService[] { new MemoryService() }, dst) { DR = toCloud.DR }.Run();
            Assert.Equal(EDuplicateResolution.DoNotImport, dst.ImportedWith);

            // Files can't skip duplicates: the choice isn't offered and the last one stays.
            var toFiles = new DuplicateResolutionVM(EDuplicateResolution.TransferAll, EWizardService.Vcf) { IsDoNotImport = true };
            Assert.False(toFiles.IsDoNotImportVisible);
            new WizardTransfer(new WizardService[] { new MemoryService() }, dst) { DR = toFiles.DR }.Run();
            Assert.Equal(EDuplicateResolution.TransferAll, dst.ImportedWith);
        }
    }
}
