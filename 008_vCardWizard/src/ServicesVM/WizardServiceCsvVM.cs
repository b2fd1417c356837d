/*
 * Adapts the CSV service to the wizard. The source is a list of picker files chosen in a dialog,
 * and the destination is a directory that must exist. The single-file and header options are
 * passed straight through to the service. Setting SrcPickerFiles or DstDir writes to the service
 * and then refreshes captions and raises change notifications. There is no login step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace vCardWizard.ServicesVM
{
	internal class WizardServiceCsvVM : WizardServiceVM, IDisposable
	{
		private const string MODULENAME = "WizardServiceCsvVM";

		public vCardWizard.Services.WizardServiceCsv ServiceCsv { get { return (vCardWizard.Services.WizardServiceCsv)Service; } }
		public string[] SrcFiles { get { return ServiceCsv.SrcFiles; } }
		public int SrcFilesCount { get { string[] ar = SrcFiles; return (null == ar) ? 0 : ar.GetLength(0); } }
		public CsvPickerFile[] SrcPickerFiles
		{
			get { return ServiceCsv.SrcPickerFiles; }
			set {
					// Null entries are stripped before storing, and an all-null array becomes
					// null.
					ServiceCsv.SrcPickerFiles = SrcPickerFiles_RemoveNulls(value);
					OnSrcSelectionChanged();
				}
		}

		public string DstDir
		{
			get { return ServiceCsv.DstDir; }
			set {
					ServiceCsv.DstDir = value;
					OnDstSelectionChanged();
				}
		}
		public bool SaveToSingleFile
		{
			get { return ServiceCsv.SaveToSingleFile; }
			set { ServiceCsv.SaveToSingleFile = value; OnPropertyChanged("SaveToSingleFile"); }
		}
		public bool SaveHeaders
		{
			get { return ServiceCsv.SaveHeaders; }
			set { ServiceCsv.SaveHeaders = value; OnPropertyChanged("SaveHeaders"); }
		}

		/// <summary>
		/// Only selection is supported, so the login texts are empty.
		/// </summary>
		internal WizardServiceCsvVM(EWizardService service = EWizardService.Csv)
			: base(	service, ESupported.Selection, Globals.Lang.TEXT_SERVICE_CSV
				  , string.Empty, string.Empty
				  , Globals.Lang.TEXT_SERVICE_CSV_SRC_SEL, Globals.Lang.TEXT_SERVICE_CSV_SRC_SEL_MNU
				  , Globals.Lang.TEXT_SERVICE_CSV_DST_SEL, Globals.Lang.TEXT_SERVICE_CSV_DST_SEL_MNU)
		{
		}
		~WizardServiceCsvVM() { Dispose(); }
		public void Dispose() { Service.Dispose(); }

		public override bool SrcSelection_IsValid { get { return (null != SrcFiles && 0 < SrcFiles.Count()); } }
		protected override bool SrcSelection_ShowExec(Window wndOwner)
		{
			return PickSrcFiles(wndOwner);
		}
		protected override void OnSrcSelectionChanged()
		{
			Update_SrcSelection_Text();
			Update_SrcSelection_ToolTip();
			OnPropertyChanged("SrcFiles");

			base.OnSrcSelectionChanged();
		}
		/// <summary>
		/// The dialog takes the owner's size only when the owner exceeds the dialog's minimum in
		/// both dimensions. The current files are handed in, and the result is written back only on
		/// a true result; cancel or close leaves the selection untouched.
		/// </summary>
		private bool PickSrcFiles(Window wndOwner)
		{
			CsvPickerWnd wnd = null;
			bool? bReturn;
			{
				wnd = new CsvPickerWnd();
				if (null != wndOwner)
				{
					wnd.Owner = wndOwner;
					if (wnd.MinWidth < wndOwner.Width && wnd.MinHeight < wndOwner.Height)
					{
						wnd.Width = wndOwner.Width;
						wnd.Height = wndOwner.Height;
					}
				}
				wnd.VM.Files = SrcPickerFiles;
				bReturn = wnd.ShowDialog();
			}

			bool bIsValid = bReturn.HasValue && bReturn.Value;
			if (bIsValid)
				SrcPickerFiles = wnd.VM.Files;
			return bIsValid;
		}
		private void Update_SrcSelection_Text()
		{
			string sText = ((null == ServiceCsv.SrcFiles ? 0 : ServiceCsv.SrcFiles.Count()) <= 0)
				? Globals.Lang.TEXT_SERVICE_CSV_SRC_SEL
				: ServiceCsv.SrcFilesToString("; ", true, 0, 256);
			// Line breaks are flattened so the caption stays on one line. "\r\n" is replaced
			// first, so "a\r\nb" becomes "a b" rather than "a  b".
			if (sText.IndexOf('\n') >= 0 || sText.IndexOf('\r') >= 0)
			{
				if (sText.IndexOf("\r\n") >= 0)
					sText = sText.Replace("\r\n", " ");
				if (sText.IndexOf('\n') >= 0)
					sText = sText.Replace('\n', ' ');
				if (sText.IndexOf('\r') >= 0)
					sText = sText.Replace('\r', ' ');
			}
			// Assigns only when the text actually differs.
			if (SrcSelection_Text != sText)
				SrcSelection_Text = sText;
		}
		public void Update_SrcSelection_ToolTip()
		{
			int cFiles = (null == ServiceCsv.SrcFiles ? 0 : ServiceCsv.SrcFiles.Count());
			// The tooltip is a count line followed by a newline-separated file list.
			string sToolTip = (cFiles <= 0)
				? Globals.Lang.TEXT_SERVICE_CSV_SRC_SEL
				: string.Format(Globals.Lang.TEXT_SERVICE_CSV_SRC_TT, cFiles)
					+ "\n" + ServiceCsv.SrcFilesToString("\n", true, 15, 0);
			if (SrcSelection_ToolTip != sToolTip)
				SrcSelection_ToolTip = sToolTip;
		}

		/// <summary>
		/// The directory is checked on every read, so a folder deleted after picking makes the
		/// selection invalid.
		/// </summary>
		public override bool DstSelection_IsValid { get { return Directory.Exists(DstDir); } }
		protected override bool DstSelection_ShowExec(Window wndOwner)
		{
			return PickDstDir(wndOwner);
		}
		protected override void OnDstSelectionChanged()
		{
			OnPropertyChanged("DstDir");
			// A path that no longer exists is still shown. Only an empty DstDir shows the prompt.
			DstSelection_Text = (string.IsNullOrEmpty(DstDir)
				? Globals.Lang.TEXT_SERVICE_CSV_DST_SEL
				: Globals.GetDisplayPath(DstDir));
	
			base.OnDstSelectionChanged();
		}
		private bool PickDstDir(Window wndOwner)
		{
			// An empty result means the picker was cancelled, and DstDir is left unchanged.
			var sDir = Globals.PickDirectory(DstDir, EPickDirectoryFlags.Default4Dst, Environment.SpecialFolder.Personal);
			if (!string.IsNullOrEmpty(sDir))
			{
				DstDir = sDir;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Null or empty input is returned as-is, and the array is copied only when a null is
		/// found. Order is kept, so [a, null, b] gives [a, b], and all-null input gives null.
		/// </summary>
		private CsvPickerFile[] SrcPickerFiles_RemoveNulls(CsvPickerFile[] ar)
		{
			if (null == ar)
				return ar;
			if (0 == ar.GetLength(0))
				return ar;

			bool bNeedClean = false;
			for (int i = 0; i < ar.GetLength(0); i++)
			{
				if (null == ar[i])
				{
					bNeedClean = true;
					break;
				}
			}
			if (bNeedClean)
			{
				List<CsvPickerFile> lst = ar.ToList();
				for (int i = lst.Count - 1; i >= 0; i--)
				{
					if (null == lst[i])
						lst.RemoveAt(i);
				}

				ar = (0 == lst.Count) ? null : lst.ToArray();
			}
			return ar;
		}
	}
}
