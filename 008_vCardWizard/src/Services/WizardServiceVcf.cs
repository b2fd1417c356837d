/*
 * Implements the card-file service. As a source it loads the checked files into card buffers, and
 * as a destination it saves a card buffer as files in a folder, in the chosen version and
 * encoding. Both directions run through Globals.CardConverter, which calls back through
 * ICardConverterProgress to update statistics, report progress and ask whether to cancel. Each run
 * sets ProgressState to Exporting or Importing and back to None, and the callback uses that state
 * to pick which statistics to fill.
 */
using System.Windows;
using System.IO;
using System;
using System.Collections.Generic;
using CardConverter4Team;
using vCardWizard.Extensions;

namespace vCardWizard.Services
{
  class WizardServiceVcf : WizardService, ICardConverterProgress
  {
    private const string MODULENAME = "WizardServiceVcf";

    private string[] m_arDstFilenames;
    private string m_sDstBaseName;
    private VcfPickerItem[] m_arSrcPickFiles;
    ECardVersion m_nImportVersion = ECardVersion.v3;
    TextEncoding m_oImportEncoding = TextEncoding.UTF8;

    internal WizardServiceVcf()
    {
      IsLogged = true;
      // Saving to one file is the default only when Globals.Lib4Team.GetRest() returns 0.
      SaveToSingleFile = Globals.Lib4Team.GetRest() == 0 ? true : false;
    }

    public string[] SrcFiles { get { return GetSrcFiles(); } }
    public VcfPickerItem[] SrcPickerFiles { get { return m_arSrcPickFiles; } set { m_arSrcPickFiles = value; } }
    public string DstDir { get; set; }
    public bool SaveToSingleFile { get; set; }
    public string SingleFileBaseName { get; set; }
    public ECardVersion ImportVersion { get { return m_nImportVersion; } set { m_nImportVersion = value; } }
    /// <summary>
    /// Divides the version's enum value by ten, so a value of 30 is passed to the converter as 3.0.
    /// </summary>
    public double ImportVersionAsDouble { get { return ((double)this.ImportVersion) / 10.0; } }
    public TextEncoding ImportEncoding { get { return m_oImportEncoding; } set { m_oImportEncoding = value; } }
    public string[] DstFilenames { get { return m_arDstFilenames; } protected set { m_arDstFilenames = value; } }
    public string DstBaseName
    {
      // An empty or unset base name falls back to "Contacts".
      get { return string.IsNullOrEmpty(m_sDstBaseName) ? "Contacts" : m_sDstBaseName; }
      set { m_sDstBaseName = value; }
    }

    /// <summary>
    /// Counts the checked items first so the result has the exact size, then copies their paths in
    /// pick order; returns null, not an empty array, when nothing is picked or checked.
    /// </summary>
    private string[] GetSrcFiles()
    {
      int i = 0;
      string[] arResult = null;
      int j = 0;

      if (m_arSrcPickFiles == null || m_arSrcPickFiles.GetLength(0) == 0)
        return null;
      foreach (VcfPickerItem data in m_arSrcPickFiles)
      {
        if ( data.IsChecked )
          i++;
      }
      if (i == 0)
        return null;
      arResult = new string[i];
      j = 0;
      foreach (VcfPickerItem data in m_arSrcPickFiles)
      {
        if (data.IsChecked)
        {
          arResult[j] = data.FilePath;
          j++;
        }
      }
      return arResult;
    }

    public string SrcFilesToString(string sDelimitor = "\n", bool bRemoveCommonDir = true, int cMaxFiles = 0, int cMaxLen = 0)
    {
      return FilesToString(GetSrcFiles(), sDelimitor, bRemoveCommonDir, cMaxFiles, cMaxLen);
    }

    /// <summary>
    /// The files as one text for captions and tooltips (the CSV and Excel services list theirs the
    /// same way).
    /// </summary>
    internal static string FilesToString(string[] arSrcFiles, string sDelimitor, bool bRemoveCommonDir, int cMaxFiles, int cMaxLen)
    {
      int cSrcFiles = arSrcFiles == null ? 0 : arSrcFiles.GetLength(0);
      string sResult = "";
      int cBegin = 0;
      int iSrcFile;

      for (iSrcFile = 0; iSrcFile < cSrcFiles; iSrcFile++)
      {
        arSrcFiles[iSrcFile] = Globals.GetDisplayPath(arSrcFiles[iSrcFile]);
      }
      if (bRemoveCommonDir)
      {
        string sCommonDir = null;

        for (iSrcFile = 0; iSrcFile < cSrcFiles; iSrcFile++)
        {
          string sSrcDir = System.IO.Path.GetDirectoryName(arSrcFiles[iSrcFile]);
          // The shared folder narrows with each file; once it is empty no prefix can be removed,
          // so the search stops.
          sCommonDir = sCommonDir == null ? sSrcDir : Globals.GetCommonDir(sCommonDir, sSrcDir);
          if (string.IsNullOrEmpty(sCommonDir))
            break;
        }
        if (!string.IsNullOrEmpty(sCommonDir))
        {
          // cBegin also skips the separator after the folder: for a common folder C:\Cards (8
          // characters) it is 9, so C:\Cards\a.vcf shows as a.vcf.
          cBegin = sCommonDir.Length;
          if (sCommonDir.EndsWith("\\") == false)
            cBegin++;
        }
      }
      int cMaxFile = cMaxFiles <= 0 ? cSrcFiles : cSrcFiles <= cMaxFiles ? cSrcFiles : cMaxFiles;
      for (int iFile = 0; iFile < cMaxFile; iFile++)
      {
        string sFile = arSrcFiles[iFile];
        if (cBegin > 0)
        {
          if (sFile.Length <= cBegin)
          {
            Globals.Log.Assert(false, "WizardServiceVcf.SrcFilesToString", "121");
          }
          else
          {
            sFile = sFile.Remove(0, cBegin);
          }
        }
        sResult += string.Format("{0}{1}", string.IsNullOrEmpty(sResult) ? "" : sDelimitor, sFile);
        // The file that reaches cMaxLen is still added whole, so the text can be longer than
        // cMaxLen; cMaxFile is lowered so that the ellipsis below is added if files remain.
        if (cMaxLen > 0 && sResult.Length >= cMaxLen)
        {
          cMaxFile = iFile + 1;
          break;
        }
      }
      // With 20 files and a limit of 15, the text ends with the delimiter and "..." to show that
      // more exist.
      if (cMaxFile < cSrcFiles)
      {
        sResult += string.Format("{0}...", sDelimitor);
      }

      return sResult;
    }



    protected override bool LoginExec(object oWnd, ELoginFlags eFlags)
    {
      // Files need no sign-in, so login always succeeds.
      return true;
    }

    protected override void LogoutExec()
    {
    }

    protected override void ClearSelection()
    {
      m_arSrcPickFiles = null;
    }


    bool ICardConverterProgress.IsCardConverterCancelled()
    {
      // DoEvents pumps pending window messages so the UI stays responsive and a cancel request can
      // be seen during the conversion; without a progress receiver the run is never cancelled.
      if (m_onProgress != null)
      {
        System.Windows.Forms.Application.DoEvents();
        return m_onProgress.IsCancelling();
      }
      return false;
    }


    void ICardConverterProgress.OnCardConverterProgress(int iContact, int cContacts, int StatsSuccess, int StatsSkipped, int StatsErrors)
    {
      double fProgress = 0;
      switch (this.ProgressState)
      {
      case EProgressState.Exporting:
        if (m_oExporting == null || m_oExporting.Stats == null)
        {
          Globals.Log.Assert(false, "WizardServiceVcf.ICardConverterProgress.OnCardConverterProgress", "452");
        }
        else
        {
          m_oExporting.Stats.Selected = cContacts;
          m_oExporting.Stats.Exported = StatsSuccess;
          m_oExporting.Stats.Skipped = StatsSkipped;
          m_oExporting.Stats.Errors = StatsErrors;
        }
        // Overall progress gives each file an equal share: halfway through the second of four
        // files gives (0.5 + 1) / 4 = 0.375.
        fProgress = ((double)iContact / (double)cContacts + (double)this.m_iExportFile) / (double)this.m_cExportFiles;
        break;
      case EProgressState.Importing:
        this.ImportStats.Selected = cContacts;
        this.ImportStats.Imported = StatsSuccess;
        this.ImportStats.Skipped = StatsSkipped;
        this.ImportStats.Errors = StatsErrors;
        fProgress = ((double)iContact / (double)cContacts);
        break;
      default:
        Globals.Log.Assert(false, "WizardServiceVcf.ICardConverterProgress.OnCardConverterProgress", "ProgressState");
        break;
      }
      if (m_onProgress != null)
      {
        m_onProgress.OnProgress(this, fProgress);
        System.Windows.Forms.Application.DoEvents();
      }
    }




    protected override void Release()
    {
    }



    /// <summary>
    /// Counts the cards already held by exported stores. If files still need exporting and the cap
    /// is not reached, it adds the converter's count for those files. Whole store counts are added,
    /// so the result can pass cMaxCards; a converter failure is logged and the count so far is
    /// returned.
    /// </summary>
    public override int CountCardsToExport(int cMaxCards)
    {
      int cSelected = 0;

      string[] arSrcFiles = null;
      int cSrc = 0;
      if (ExportCards_IsExportRequired(out arSrcFiles) == false)
        arSrcFiles = null;
      else
        cSrc = arSrcFiles.GetLength(0);
      var arSrcStores = this.ExportedCardsEx == null ? null : this.ExportedCardsEx.Stores;
      int cSrcStores = arSrcStores == null ? 0 : arSrcStores.Count;
      for (int iSrcStore = 0; iSrcStore < cSrcStores; iSrcStore++)
      {
        cSelected += arSrcStores[iSrcStore].Stats.Selected;
        if (cSelected >= cMaxCards)
          break;
      }
      if (cSrc > 0 && cSelected < cMaxCards)
      {
        try
        {
          int cPickedCards = 0;
          if (cSrc > 0)
          {
            cSelected += Globals.CardConverter.CountFilesContacts(
              arSrcFiles,
              ref cPickedCards, 
              cMaxCards);
          }
        }
        catch (Exception e)
        {
          Globals.Log.Error("WizardServiceVcf.CountCardsToExport", e);
        }
      }

      return cSelected;
    }

    public override string[] GetStoreIDs(out string[] arDisplayNames)
    {
      arDisplayNames = GetSrcFiles();
      return arDisplayNames;
    }

    int m_cExportFiles;
    int m_iExportFile;
    CExportedCardsStore m_oExporting;

    /// <summary>
    /// Loads each file in arStoreIDs into its own CExportedCardsStore, in order, and returns true
    /// when at least one file loaded without an exception. A negative cMaxContacts means no limit;
    /// otherwise it is a budget shared across the files.
    /// </summary>
    protected override bool ExportCards_Run(string[] arStoreIDs, ECardVersion eVersion, TextEncoding oEncoding, int cMaxContacts)
    {
      int cSaved = 0;
      bool bSkipEmpty = false;
      bool bLimitMaxContacts = cMaxContacts >= 0;

      if (SrcFiles == null || SrcFiles.GetLength(0) == 0)
      {
        Globals.Log.Assert(false, "WizardServiceVcf.ExportCards_Run", "0");
        this.ExportedCardsEx.Stores.Clear();
        return false;
      }
      if ( this.ProgressState != EProgressState.None )
      {
        Globals.Log.Assert(false, "WizardServiceVcf.ExportCards_Run", "ProgressState == EProgressState.None");
      }

      ProgressState = EProgressState.Exporting;
      m_cExportFiles = arStoreIDs.GetLength(0);
      m_iExportFile = 0;
      while (m_iExportFile < m_cExportFiles)
      {
        CardConverter4Team.Cards oExportedCards = null;
        m_oExporting = null;
        try
        {
          byte[] arLoadedCards = null;
          int cLoadedCards = 0;
          var sFile = arStoreIDs[m_iExportFile];
          if (bLimitMaxContacts && cMaxContacts <= 0)
            break;
          
          // The store is added before loading so that the progress callback can fill its
          // statistics through m_oExporting while LoadFile runs.
          m_oExporting = new CExportedCardsStore(sFile, null, null, eVersion, oEncoding, new StatsExport());
          ExportedCardsEx.Stores.Add(m_oExporting);

          oExportedCards = Globals.CardConverter.LoadFile(sFile, cMaxContacts, bSkipEmpty, this);
          if (((ICardConverterProgress)this).IsCardConverterCancelled())
          {
            // The cancelled file's store is dropped and no further files are loaded.
            ExportedCardsEx.Stores.RemoveAt(ExportedCardsEx.Stores.Count - 1);
            if (oExportedCards != null)
              Globals.ReleaseComObject(oExportedCards);
            break;
          }

          cLoadedCards = oExportedCards == null ? 0 : oExportedCards.Count;
          arLoadedCards = cLoadedCards <= 0 ? null : (byte[])oExportedCards.GetAllItems();

          if (bLimitMaxContacts)
          {
            // With a budget of 100, a file yielding 70 cards leaves 30 for the next file; the
            // budget never drops below zero, and at zero the loop stops before opening another
            // file.
            cMaxContacts -= cLoadedCards;
            if (cMaxContacts < 0)
              cMaxContacts = 0;
          }

          m_oExporting.SetSelected(arLoadedCards, null);
          // Skipped and error counts were set by the progress callback during loading, so Selected
          // totals all cards seen in the file.
          m_oExporting.Stats.Selected = cLoadedCards + m_oExporting.Stats.Errors + m_oExporting.Stats.Skipped;
          m_oExporting.Stats.Exported = cLoadedCards;
          cSaved++;
          if (m_onProgress != null)
          {
            m_onProgress.OnProgress(this, (((double)m_iExportFile + 1)/ (double)m_cExportFiles));
          }
        }
        catch (Exception x)
        {
          Globals.Log.Error("WizardServiceVcf.ExportCards_Run", x);
          if (m_oExporting != null)
          {
            m_oExporting.Stats.Exported = 0;
            // After a failure nothing from this file counts as exported, and every card that was
            // not skipped counts as an error.
            m_oExporting.Stats.Errors = m_oExporting.Stats.Selected - m_oExporting.Stats.Skipped;
          }
        }
        if (oExportedCards != null)
        {
          Globals.ReleaseComObject(oExportedCards);
          oExportedCards = null;
        }
        m_iExportFile++;
      }
      m_oExporting = null;
      ProgressState = EProgressState.None;
      return cSaved > 0;
    }

    /// <summary>
    /// Saves the card buffer into DstDir through the converter and records the written file names
    /// and the imported, skipped and error counts. Returns false when the folder or the buffer is
    /// missing or the save throws.
    /// </summary>
    public override bool ImportCards(byte[] arCards, EDuplicateResolution eDR, int cStatsSelected)
    {
      int cImported = 0;
      int cSkipped = 0;
      int cError = 0;

      ImportStats.Clear();
      ImportStats.Selected = cStatsSelected;
      m_arDstFilenames = null;

      if (string.IsNullOrEmpty(DstDir))
      {
        Globals.Log.Assert(false, "WizardServiceVcf.ImportCards", "0");
        return false;
      }
      if (arCards == null || arCards.GetLength(0) == 0)
      {
        Globals.Log.Assert(false, "WizardServiceVcf.ImportCards", "1");
        return false;
      }

      if ( this.ProgressState != EProgressState.None )
      {
        Globals.Log.Assert(false, "WizardServiceVcf.ImportCards", "ProgressState == EProgressState.None");
      }

      try
      {
        ProgressState = EProgressState.Importing;
        
        // An encoding without an ISO name passes Type.Missing, leaving that optional argument
        // unset, while the code page is always passed.
        DstFilenames = (string[])Globals.CardConverter.SaveMemory(
          arCards,
          DstDir,
          DstBaseName,
          SaveToSingleFile,
          ref cImported,
          ref cSkipped,
          ref cError,
          ImportVersionAsDouble,
          ImportEncoding.CodePage,
          string.IsNullOrEmpty(ImportEncoding.IsoName) ? Type.Missing : ImportEncoding.IsoName,
          eDR.ToCardConvertorEnum(),
          this);
        // Selected is the sum of all three outcomes, so 8 imported, 1 skipped and 1 error give 10.
        ImportStats.Selected = cImported + cSkipped + cError;
        ImportStats.Imported = cImported;
        ImportStats.Skipped = cSkipped;
        ImportStats.Errors = cError;

        if (m_onProgress != null)
        {
          m_onProgress.OnProgress(this, 1);
        }
      }
      catch (Exception x)
      {
        Globals.Log.Error("WizardServiceVcf.ImportCards", x);
        // After a failure, every selected card that was not imported or skipped counts as an
        // error.
        ImportStats.Errors = ImportStats.Selected - ImportStats.Imported - ImportStats.Skipped;
        return false;
      }
      finally
      {
        // ProgressState returns to None even when the save fails, so the next export or import
        // starts from None.
        ProgressState = EProgressState.None;
      }
      return true;
    }
  }
}
