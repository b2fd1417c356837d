/*
 * Progress states are built by combining low flag bits: running 1, finished 2, cancel 4, export 8
 * and import 16. Finished outcomes add one higher bit to Finished.
 */
namespace vCardWizard
{
    enum EOverallProgressState
    {
        _FlagRunning = 0x1,
        _FlagFinished = 0x2,
        _FlagCancel = 0x4,
        _FlagCancelling = 5,
        _FlagExport = 8,
        _FlagImport = 16,
        NotStarted = 0,
        /// <summary>
        /// RunningExport 9 is running 1 plus export 8; CancellingExport 13 adds cancel 4.
        /// </summary>
        RunningExport = 9,
        RunningImport = 17,
        CancellingExport = 13,
        CancellingImport = 21,
        Finished = 2,
        Cancelled = 6,
        CancelledExport = Cancelled | _FlagExport,
        CancelledImport = Cancelled | _FlagImport,
        FinishedSuccess = Finished | 0x20,
        FinishedSomeSkipped = Finished | 0x40,
        FinishedSomeErrors = Finished | 0x80,
        FinishedEmpty = Finished | 0x100,
        FinishedFailure = Finished | 0x200
    }
}
