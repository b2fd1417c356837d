/*
 * Links the file-based service to the wizard's UI: commands open a file picker for sources and a
 * folder dialog for the destination, and changes are turned into action and tooltip texts. The
 * picked items and folder live in the WizardServiceFiles instance, and this class only forwards
 * them, so setting SrcPickFiles or DstDir always re-runs OnSrcChanged or OnDstChanged. When the
 * wizard checks a side that has no choice yet, the matching dialog opens with the wizard window as
 * owner.
 */
using System;
using System.Linq;
using MVVM.Commands;
using System.Windows;
using Microsoft.Win32;

namespace vCardWizard.ServicesVM
{
  class WizardServiceFilesVM : WizardServiceVM
  {
    private const string MODULENAME = "WizardServiceFilesVM";
    public RelayCommand SelectSrcFilesCommand { get; private set; }
    public RelayCommand BrowseDstDirCommand { get; private set; }
    public Services.WizardServiceFiles WizardServiceAsFiles
    {
      get { return (Services.WizardServiceFiles)(this.WizardService); }
      set { this.WizardService = value; }
    }

    internal WizardServiceFilesVM()
    {
      // WizardServiceAsFiles casts WizardService to WizardServiceFiles, so the factory result must
      // be of that type.
      this.WizardService = vCardWizard.Factories.WizardServiceFactory.Construct(EWizardService.Files);

      this.SelectSrcFilesCommand = new RelayCommand(SelectSrcFiles);
      this.BrowseDstDirCommand = new RelayCommand(BrowseDstDir);
    }

    private void SelectSrcFiles(object o)
    {
      // The source is marked as checked only when the picker closed with OK; cancelling leaves the
      // check state as it was.
      if ( ShowSelectSrcFiles(o as Window) && !this.IsSrcChecked )
      {
        this.IsSrcChecked = true;
      }
    }

    protected override bool IsSrcCheckedExec()
    {
      // Prompts once when nothing is picked; the result is true only if the dialog left at least
      // one checked file.
      if (this.SrcFiles == null || this.SrcFiles.Count() == 0)
        ShowSelectSrcFiles(WizardWnd.Instance);

      return (this.SrcFiles != null && this.SrcFiles.Count() > 0);
    }

    protected override void OnSrcChanged()
    {
      base.OnSrcChanged();
      int iCount = this.WizardServiceAsFiles.SrcFiles == null ? 0 : this.WizardServiceAsFiles.SrcFiles.Count();
      // With files, the label joins them with "; " after removing their common folder, and stops
      // after the file that brings the text to 256 characters.
      string sAction = iCount <= 0 ? Globals.Lang.TEXT_SERVICE_FILES_SRC_ACTION : this.WizardServiceAsFiles.SrcFilesToString("; ", true, 0, 256);
      // The action label is one line, so line breaks become spaces; "\r\n" is replaced first so
      // that it yields one space, not two.
      if (sAction.IndexOf('\n') >= 0 || sAction.IndexOf('\r') >= 0)
      {
        if (sAction.IndexOf("\r\n") >= 0)
          sAction = sAction.Replace("\r\n", " ");
        if (sAction.IndexOf('\n') >= 0)
          sAction = sAction.Replace('\n', ' ');
        if (sAction.IndexOf('\r') >= 0)
          sAction = sAction.Replace('\r', ' ');
      }
      if (SrcActionName != sAction)
      {
        SrcActionName = sAction;
      }
      OnPropertyChanged("SrcFiles");
    }

    public override string SrcToolTip
    {
      get
      {
        int iCount = this.WizardServiceAsFiles.SrcFiles == null ? 0 : this.WizardServiceAsFiles.SrcFiles.Count();
        string sText = null;
        if (iCount <= 0)
        {
          sText = Globals.Lang.TEXT_SERVICE_FILES_SRC_ACTION;
        }
        else
        {
          // The tooltip is a count header followed by up to 15 file names, one per line, ending in
          // "..." when more are picked.
          sText = string.Format("{0}:\n{1}",
            string.Format(Globals.Lang.TEXT_SERVICE_FILES_SRC_TT, iCount),
            this.WizardServiceAsFiles.SrcFilesToString("\n", true, 15));
        }
        return sText;
      }
    }


    private bool ShowSelectSrcFiles(Window wndOwner)
    {
      PickFilesWnd wnd = null;
      bool? oResult = null;
      bool bResult = false;

      wnd = new PickFilesWnd();
      if (wndOwner != null)
      {
        wnd.Owner = wndOwner;
        // The picker takes the owner's size only when the owner is larger than the picker's
        // minimum in both directions.
        if (wnd.MinWidth < wndOwner.Width && wnd.MinHeight < wndOwner.Height)
        {
          wnd.Width = wndOwner.Width;
          wnd.Height = wndOwner.Height;
        }
      }
      wnd.VM.Items = this.SrcPickFiles;
      oResult = wnd.ShowDialog();
      bResult = oResult != null && oResult.Value == true;
      if (bResult)
      {
        // Edited items are kept only on OK; the setter then refreshes the source labels through
        // OnSrcChanged.
        this.SrcPickFiles = wnd.VM.Items;
      }
      return bResult;
    }


    protected override bool IsDstCheckedExec()
    {
      if (string.IsNullOrEmpty(this.DstDir))
        ShowBrowseDstDir(WizardWnd.Instance);

      return !string.IsNullOrEmpty(this.DstDir);
    }

    private void BrowseDstDir(object o)
    {
      if ( ShowBrowseDstDir(o as Window) && !IsDstCheckedInner )
      {
        IsDstCheckedInner = true;
      }
    }

    private bool ShowBrowseDstDir(Window wndOwner)
    {
      System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
      if (!string.IsNullOrEmpty(this.DstDir))
      {
        dlg.SelectedPath = this.DstDir;
      }
      else
      {
        // With no destination yet, the dialog starts in the user's Documents folder.
        dlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }
      // Cancelling leaves DstDir unchanged and reports false.
      if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return false;
      this.DstDir = dlg.SelectedPath;
      return true;
    }

    public string[] SrcFiles { get { return this.WizardServiceAsFiles.SrcFiles; } }
    public int SrcFilesCount { get { var a = SrcFiles;  return a == null ? 0 : a.GetLength(0); } }
    public PickFilesItem[] SrcPickFiles 
    { 
      get { return this.WizardServiceAsFiles.SrcPickFiles; } 
      set 
      { 
        this.WizardServiceAsFiles.SrcPickFiles = value;
        OnSrcChanged();
      } 
    }
    public string DstDir 
    { 
      get { return this.WizardServiceAsFiles.DstDir; } 
      set { this.WizardServiceAsFiles.DstDir = value; OnDstChanged(); }
    }

    protected override void OnDstChanged()
    {
      base.OnDstChanged();
      this.OnPropertyChanged("DstDir");
      this.DstActionName = !string.IsNullOrEmpty(this.DstDir) ? Globals.GetDisplayPath(this.DstDir) : Globals.Lang.TEXT_SERVICE_FILES_DST_ACTION;
    }

    public bool SaveToSingleFile 
    { 
      get { return this.WizardServiceAsFiles.SaveToSingleFile; } 
      set { this.WizardServiceAsFiles.SaveToSingleFile = value; OnPropertyChanged("SaveToSingleFile"); }
    }

    public override bool ReadyForTransferToPage()
    {
      return this.m_bSrcChecked && this.SrcFiles != null && this.SrcFiles.Any();
    }
    
    public override bool ReadyForSummaryPage()
    {
      // The folder must still exist on disk at this moment; having chosen it is not enough.
      return m_bDstChecked && System.IO.Directory.Exists(this.DstDir);
    }
  }
}
