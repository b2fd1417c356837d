/*
 * One transfer of the wizard: the checked sources export their cards (in the free mode at most
 * WizardService.MAX_CONTACTS_TO_FREE_TRANSFER together), the cards are joined and the destination
 * imports them. The progress page runs it and shows its state and statistics; Cancel stops it
 * between and inside the steps, as the services ask IsCancelling.
 */
using System;
using System.Collections.Generic;

namespace vCardWizard.Services
{
    class WizardTransfer : WizardService.IProgress
    {
        private const string MODULENAME = "WizardTransfer";

        /// <summary> A count above this from CountCardsToExport means the service doesn't know its count. </summary>
        private const int COUNT_LIMIT = int.MaxValue - 1;

        private readonly List<WizardService> m_lstSources;
        private readonly WizardService m_dst;
        private volatile bool m_bCancel;
        private EOverallProgressState m_eState = EOverallProgressState.NotStarted;

        public ECardVersion CardVersion = ECardVersion.Default;
        public TextEncoding SourceEncoding;
        public EDuplicateResolution DR = EDuplicateResolution.Default;
        /// <summary> No licence: the free cap of contacts holds. </summary>
        private static bool FreeMode { get { return Globals.Lib4Team.GetRest() != 0; } }

        public event Action<WizardTransfer> StateChanged;
        public event Action<WizardService, double> Progress;

        public WizardTransfer(IEnumerable<WizardService> sources, WizardService dst)
        {
            m_lstSources = new List<WizardService>(sources);
            m_dst = dst;
        }

        public EOverallProgressState State
        {
            get { return m_eState; }
            private set { m_eState = value; if (StateChanged != null) StateChanged(this); }
        }

        public IList<WizardService> Sources { get { return m_lstSources; } }
        public WizardService Destination { get { return m_dst; } }
        /// <summary> Cards the sources handed over: their selected cards. </summary>
        public int Exported { get; private set; }
        /// <summary> Cards the sources hold beyond the free cap, which were not transferred. </summary>
        public int SkippedByCap { get; private set; }

        public void Cancel()
        {
            m_bCancel = true;
            if (m_eState == EOverallProgressState.RunningExport)
                State = EOverallProgressState.CancellingExport;
            else if (m_eState == EOverallProgressState.RunningImport)
                State = EOverallProgressState.CancellingImport;
        }

        bool WizardService.IProgress.IsCancelling() { return m_bCancel; }

        void WizardService.IProgress.OnProgress(WizardService service, double dblProgress)
        {
            if (Progress != null)
                Progress(service, dblProgress);
        }

        /// <summary> Runs the transfer to its end; the result is the final State. </summary>
        public EOverallProgressState Run()
        {
            var lstCards = new List<byte[]>();
            bool bExportFailed = false;
            Exported = SkippedByCap = 0;
            State = EOverallProgressState.RunningExport;
            try
            {
                foreach (WizardService src in m_lstSources)
                {
                    if (m_bCancel)
                        return State = EOverallProgressState.CancelledExport;

                    int cMax = -1;
                    if (FreeMode)
                    {
                        cMax = Math.Max(0, WizardService.MAX_CONTACTS_TO_FREE_TRANSFER - Exported);
                        int cAll = src.CountCardsToExport(COUNT_LIMIT);
                        if (cAll <= COUNT_LIMIT && cAll > cMax)
                            SkippedByCap += cAll - cMax;
                        if (cMax == 0)
                            continue;
                    }
                    src.ExportVersion = CardVersion;
                    if (SourceEncoding != null)
                        src.ExportEncoding = SourceEncoding;
                    src.OnProgress = this;
                    if (!src.ExportCards(WizardService.EExportMode.Normal, cMax) || src.ExportStats.FatalErrors != WizardService.EFatalError.None)
                        bExportFailed = true;
                    if (m_bCancel)
                        return State = EOverallProgressState.CancelledExport;
                    int iFirst = lstCards.Count;
                    if (src.ExportedCards != null)
                        src.ExportedCards.PutSelectedCards(lstCards);
                    for (int i = iFirst; i < lstCards.Count; i++)
                        Exported += Globals.CardConverter.LoadMemory(lstCards[i], 0, null).Count;
                }

                byte[] arCards = Globals.ConcatCards(lstCards);
                if (arCards == null)
                    return State = bExportFailed ? EOverallProgressState.FinishedFailure : EOverallProgressState.FinishedEmpty;

                State = EOverallProgressState.RunningImport;
                m_dst.OnProgress = this;
                bool bImported = m_dst.ImportCards(arCards, DR, Exported);
                if (m_bCancel)
                    return State = EOverallProgressState.CancelledImport;

                WizardService.StatsImport oImport = m_dst.ImportStats;
                if (!bImported || oImport.FatalErrors != WizardService.EFatalError.None)
                    return State = EOverallProgressState.FinishedFailure;
                if (bExportFailed || oImport.Errors > 0 || ExportErrors() > 0)
                    return State = EOverallProgressState.FinishedSomeErrors;
                if (SkippedByCap > 0 || oImport.Skipped > 0 || oImport.SkippedDups > 0 || ExportSkipped() > 0)
                    return State = EOverallProgressState.FinishedSomeSkipped;
                return State = EOverallProgressState.FinishedSuccess;
            }
            catch (Exception e)
            {
                Globals.Log.Error(MODULENAME + ".Run", e);
                return State = EOverallProgressState.FinishedFailure;
            }
            finally
            {
                foreach (WizardService src in m_lstSources)
                    src.OnProgress = null;
                m_dst.OnProgress = null;
            }
        }

        private int ExportErrors()
        {
            int c = 0;
            foreach (WizardService src in m_lstSources)
                c += src.ExportStats.Errors;
            return c;
        }

        private int ExportSkipped()
        {
            int c = 0;
            foreach (WizardService src in m_lstSources)
                c += src.ExportStats.Skipped;
            return c;
        }
    }
}
