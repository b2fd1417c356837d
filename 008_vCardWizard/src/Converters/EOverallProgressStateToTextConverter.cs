/*
 * Gives the status text shown for the overall transfer state in a one-way WPF binding. Export and
 * import share one running text, and every cancelling or cancelled state shows the cancelling
 * text, while each finished outcome has its own text.
 */
using System;
using System.Windows.Data;
using System.Windows;


namespace vCardWizard.Converters
{
  class EOverallProgressStateToTextConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      EOverallProgressState eState = (EOverallProgressState)value;
      switch (eState)
      {
      case EOverallProgressState.NotStarted:
        // Nothing is shown before the transfer starts.
        return string.Empty;
      case EOverallProgressState.RunningExport:
      case EOverallProgressState.RunningImport:
        return Globals.Lang.TEXT_PROGRESS_RUNNING;
      case EOverallProgressState.CancellingExport:
      case EOverallProgressState.CancellingImport:
      // Cancelled states reuse the cancelling text, so the label does not change once cancelling
      // ends.
      case EOverallProgressState.CancelledExport:
      case EOverallProgressState.CancelledImport:
        return Globals.Lang.TEXT_PROGRESS_CANCELLING;
      case EOverallProgressState.FinishedSomeSkipped:
        return Globals.Lang.TEXT_PROGRESS_FINISHED_SOME_SKIPPED;
      case EOverallProgressState.FinishedSomeErrors:
        return Globals.Lang.TEXT_PROGRESS_FINISHED_SOME_ERRORS;
      case EOverallProgressState.FinishedSuccess:
        return Globals.Lang.TEXT_PROGRESS_FINISHED_SUCCESS;
      case EOverallProgressState.FinishedEmpty:
        return Globals.Lang.TEXT_PROGRESS_FINISHED_NO_CONTACTS;
      case EOverallProgressState.FinishedFailure:
        return Globals.Lang.TEXT_PROGRESS_FINISHED_FAILURE;
      }
      // A state not listed above is logged with its numeric value and shown as empty text instead
      // of throwing.
      Globals.Log.ErrorFormat("EOverallProgressStateToTextConverter", 0, "Unknown state = {0}", (int)eState);
      return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
