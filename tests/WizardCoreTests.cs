using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JaldaRel.IO;
using vCardWizard.Services;
using Xunit;

namespace vCardWizard.Tests
{
    /// <summary> The wizard's transfer, start mode and texts, without WPF. </summary>
    public class WizardCoreTests
    {
        static WizardCoreTests()
        {
            Globals.Log = Log.CreateDummyLog();
            Globals.MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Globals.Lang = new LangEx(Globals.Log);
            Globals.Lang.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vCardWizard.EN.lng"), "vCardWizard");
        }

        static string Card(string sName) { return "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:" + sName + "\r\nEND:VCARD\r\n"; }

        static int CountCards(byte[] ar) { return ar == null ? 0 : Encoding.UTF8.GetString(ar).Split(new[] { "BEGIN:VCARD" }, StringSplitOptions.None).Length - 1; }

        /// <summary> A source holding cards in memory; it gives at most the cap it is asked for. </summary>
        class MemorySource : WizardService
        {
            readonly string[] m_arCards;
            public Action OnExport;
            public MemorySource(params string[] arNames) { m_arCards = arNames.Select(Card).ToArray(); IsLogged = true; }
            public override int CountCardsToExport(int cMax) { return Math.Min(m_arCards.Length, cMax); }
            public override string[] GetStoreIDs(out string[] arDisplayNames) { arDisplayNames = new[] { "memory" }; return new[] { "memory" }; }
            protected override bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMax)
            {
                OnExport?.Invoke();
                int c = cMax < 0 ? m_arCards.Length : Math.Min(cMax, m_arCards.Length);
                var stats = new StatsExport { Selected = c, Exported = c };
                ExportedCardsEx.Stores.Add(new CExportedCardsStore("memory", Encoding.UTF8.GetBytes(string.Concat(m_arCards.Take(c))), null, eVersion, oEncoding, stats));
                return true;
            }
            public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected) { throw new NotSupportedException(); }
            protected override void Release() { }
            protected override bool LoginExec(object oWnd, ELoginFlags eFlags) { return true; }
            protected override void LogoutExec() { }
            protected override void ClearSelection() { }
        }

        /// <summary> A destination that keeps what it is given. </summary>
        class MemoryDestination : WizardService
        {
            public byte[] Imported;
            public MemoryDestination() { IsLogged = true; }
            public override string[] GetStoreIDs(out string[] arDisplayNames) { arDisplayNames = null; return null; }
            protected override bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMax) { throw new NotSupportedException(); }
            public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
            {
                Imported = arCards;
                ImportStats.Selected = cStatsSelected;
                ImportStats.Imported = CountCards(arCards);
                return true;
            }
            protected override void Release() { }
            protected override bool LoginExec(object oWnd, ELoginFlags eFlags) { return true; }
            protected override void LogoutExec() { }
            protected override void ClearSelection() { }
        }

        [Fact]
        public void FreeTransferFromTwoSourcesStopsAtFiveAndCountsTheRestSkipped()
        {
            var dst = new MemoryDestination();
            var transfer = new WizardTransfer(new WizardService[] { new MemorySource("a1", "a2", "a3", "a4"), new MemorySource("b1", "b2", "b3") }, dst);

            Assert.Equal(EOverallProgressState.FinishedSomeSkipped, transfer.Run());
            Assert.Equal(WizardService.MAX_CONTACTS_TO_FREE_TRANSFER, CountCards(dst.Imported));
            Assert.Contains("FN:b1", Encoding.UTF8.GetString(dst.Imported));
            Assert.DoesNotContain("FN:b2", Encoding.UTF8.GetString(dst.Imported));
            Assert.Equal(5, transfer.Exported);
            Assert.Equal(2, transfer.SkippedByCap);
        }

        [Fact]
        public void LicensedTransferTakesAllAndCancelStopsBeforeTheImport()
        {
            var dst = new MemoryDestination();
            var all = new WizardTransfer(new WizardService[] { new MemorySource("a1", "a2", "a3", "a4"), new MemorySource("b1", "b2", "b3") }, dst) { FreeMode = false };
            Assert.Equal(EOverallProgressState.FinishedSuccess, all.Run());
            Assert.Equal(7, CountCards(dst.Imported));

            var dst2 = new MemoryDestination();
            var src = new MemorySource("a1");
            var cancelled = new WizardTransfer(new WizardService[] { src }, dst2);
            var states = new List<EOverallProgressState>();
            cancelled.StateChanged += t => states.Add(t.State);
            src.OnExport = cancelled.Cancel;
            Assert.Equal(EOverallProgressState.CancelledExport, cancelled.Run());
            Assert.Contains(EOverallProgressState.CancellingExport, states);
            Assert.Null(dst2.Imported);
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
        }
    }
}
