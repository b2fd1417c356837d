/*
 * The parts of Globals that work with windows: the window to own a dialog, the screen, folder
 * picking and opening the program's windows.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using vCardWizard.CsvMapping;
using WinForms = System.Windows.Forms;

namespace vCardWizard
{
    static partial class Globals
    {
        /// <summary> The active window of the program, else the wizard's. </summary>
        public static Window GetActiveWPF()
        {
            Application app = Application.Current;
            Window wnd = app == null ? null : app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            return wnd ?? WizardWnd.Instance;
        }

        public static Rect GetScreenWorkArea()
        {
            return SystemParameters.WorkArea;
        }

        /// <summary> Lets the user pick a folder; null when cancelled or when the folder lacks the access the flags ask for. </summary>
        public static string PickDirectory(string sInitial, EPickDirectoryFlags eFlags, Environment.SpecialFolder eRoot)
        {
            using (var dlg = new WinForms.FolderBrowserDialog())
            {
                dlg.RootFolder = eRoot;
                dlg.SelectedPath = sInitial ?? string.Empty;
                dlg.ShowNewFolderButton = (eFlags & EPickDirectoryFlags.ShowNewFolderButton) != 0;
                if (dlg.ShowDialog() != WinForms.DialogResult.OK)
                    return null;

                string sDir = dlg.SelectedPath;
                string sError = null;
                try
                {
                    if ((eFlags & EPickDirectoryFlags.CheckReadPermissions) != 0)
                    {
                        sError = Lang.TEXT_MSGBOX_NO_READ_ACCESS_TO_DIR(sDir);
                        Directory.GetFileSystemEntries(sDir);
                    }
                    if ((eFlags & EPickDirectoryFlags.CheckWritePermissions) != 0)
                    {
                        sError = Lang.TEXT_MSGBOX_NO_WRITE_ACCESS_TO_DIR(sDir);
                        string sProbe = Path.Combine(sDir, Guid.NewGuid().ToString("N") + ".tmp");
                        File.WriteAllBytes(sProbe, new byte[0]);
                        File.Delete(sProbe);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Globals.PickDirectory", e, sDir);
                    if ((eFlags & EPickDirectoryFlags.Silent) == 0)
                        MessageBox.Show(GetActiveWPF(), sError, Lang.TEXT_APP_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return null;
                }
                return sDir;
            }
        }

        /// <summary> Opens the window of a startup mode: the wizard, or the CSV mapping wizard, the card viewer or editor (with the files oOwner gives as string[]). </summary>
        public static void ShowWizard(EWizardStartupMode eMode, object oOwner = null, CSize szResize = null)
        {
            Window wnd;
            switch (eMode)
            {
                case EWizardStartupMode.CsvMappingWizard:
                    var data = new CsvMappingData();
                    if (oOwner is string sSrcFile)   // a file the wizard wrote, to remap
                        data.LoadSrcFile(sSrcFile);
                    wnd = new CsvMapping1Wnd(data);
                    break;
                case EWizardStartupMode.CardViewer:
                    wnd = new CardEditorWnd(oOwner as string[], CardEditorFlags.ReadOnly | CardEditorFlags.ShutdownOnClose);
                    break;
                case EWizardStartupMode.CardEditor:
                    wnd = new CardEditorWnd(oOwner as string[], CardEditorFlags.ShutdownOnClose);
                    break;
                default:
                    wnd = new vCardWizardApp.MainWindow(eMode, szResize);
                    break;
            }
            if (oOwner is Window owner && owner.IsVisible)
                wnd.Owner = owner;
            if (Application.Current != null && Application.Current.MainWindow == null)
                Application.Current.MainWindow = wnd;
            wnd.Show();
        }

        /// <summary> Ends the program when no window of it is left open; with bForce hidden windows don't count. </summary>
        public static void ShutdownIfNotUsed(bool bForce)
        {
            Application app = Application.Current;
            if (app != null && app.Windows.OfType<Window>().All(w => bForce ? !w.IsVisible : false))
                app.Shutdown();
        }
    }
}
