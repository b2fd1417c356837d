using System;
using System.IO;
using System.Linq;
using CardConverter4Team;
using JaldaRel.IO;
using JaldaRel.Licensing.Wrapper;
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

        [Fact]
        public void DuplicateResolutionChoiceSkipsDuplicatesOnlyWhereTheDestinationCan()
        {
            var toCloud = new DuplicateResolutionVM(EDuplicateResolution.KeepNewest, EWizardService.Google) { IsDoNotImport = true };
            Assert.Equal(EDuplicateResolution.DoNotImport, toCloud.DR);

            // Files can't skip duplicates: the choice isn't offered and the last one stays.
            var toFiles = new DuplicateResolutionVM(EDuplicateResolution.TransferAll, EWizardService.Vcf) { IsDoNotImport = true };
            Assert.False(toFiles.IsDoNotImportVisible);
            Assert.Equal(EDuplicateResolution.TransferAll, toFiles.DR);
        }
    }
}
