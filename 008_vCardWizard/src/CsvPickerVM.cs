/*
 * The CSV-file picker: the list of files to read with their check boxes, filled with "Add files"
 * (an open-file dialog) and "Add folder" (every .csv file of a folder), sortable by any column.
 * It follows the vCard picker; the files are not checked for content here, the CSV service's
 * autodetection reports a file it can't read. XlsPickerVM lists Excel files the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using MVVM;
using MVVM.Commands;
using MVVM.ViewModels;

namespace vCardWizard
{
	public class CsvPickerFileVM : ViewModel
	{
		private bool m_bChecked;

		public string FilePath { get; private set; }
		public string NameExt { get; private set; }
		public string DisplayDir { get; private set; }
		public DateTime DateCreated { get; private set; }
		public long Size { get; private set; }
		public bool IsChecked
		{
			get { return m_bChecked; }
			set { m_bChecked = value; OnPropertyChanged("IsChecked"); }
		}

		public CsvPickerFileVM(string sFilePath, bool bChecked)
		{
			FileInfo fi = new FileInfo(sFilePath);
			FilePath = fi.FullName;
			NameExt = fi.Name;
			DisplayDir = Globals.GetDisplayPath(fi.DirectoryName);
			DateCreated = fi.CreationTime;
			Size = fi.Length;
			m_bChecked = bChecked;
		}
	}

	class CsvPickerVM : WindowVM
	{
		private const string MODULENAME = "CsvPickerVM";

		public Action OkAction;

		private readonly CollectionViewSource m_viewSource;
		private string m_sLastFolder;
		private string m_sSortingProp;
		private ListSortDirection m_eSortingDirection;

		public ObservableCollection<CsvPickerFileVM> ItemsVM { get; private set; }

		public RelayCommand BrowseCommand { get; private set; }
		public RelayCommand AddFolderCommand { get; private set; }
		public RelayCommand OkCommand { get; private set; }
		public RelayCommand CancelCommand { get; private set; }

		protected virtual string LangSection { get { return "CsvPickerWnd"; } }
		/// <summary> The extensions of the files listed. </summary>
		protected virtual string[] Extensions { get { return new[] { ".csv" }; } }
		protected virtual string TEXT_MSGBOX_SELECT_FILES { get { return Globals.Lang.TEXT_MSGBOX_SELECT_CSV_FILES; } }

		public string TEXT_TITLE { get { return GetTEXT("LID_TITLE"); } }
		public string TEXT_LBL_TOP { get { return GetTEXT("LID_LBL_TOP"); } }
		public string TEXT_BTN_ADD_FILES { get { return GetTEXT("LID_BTN_ADD_FILES"); } }
		public string TEXT_BTN_ADD_FOLDER { get { return GetTEXT("LID_BTN_ADD_FOLDER"); } }
		public string TEXT_OFD_FILES { get { return GetTEXT("LID_OFD_FILES"); } }
		public string TEXT_OFD_ALL_FILES { get { return GetTEXT("LID_OFD_ALL_FILES"); } }
		public string TEXT_COL_NAME_EXT { get { return GetTEXT("LID_COL_NAME_EXT"); } }
		public string TEXT_COL_CREATED { get { return GetTEXT("LID_COL_CREATED"); } }
		public string TEXT_COL_SIZE { get { return GetTEXT("LID_COL_SIZE"); } }
		public string TEXT_COL_DISPLAY_DIR { get { return GetTEXT("LID_COL_DISPLAY_DIR"); } }
		public string TEXT_BTN_OK { get { return GetTEXT("LID_BTN_OK"); } }
		public string TEXT_BTN_CANCEL { get { return GetTEXT("LID_BTN_CANCEL"); } }

		private string GetTEXT(string sLID) { return Globals.Lang.GetFormText(LangSection, sLID); }

		internal CsvPickerVM(CollectionViewSource viewSource)
		{
			ItemsVM = new ObservableCollection<CsvPickerFileVM>();
			m_viewSource = viewSource;
			m_viewSource.Source = ItemsVM;
			BrowseCommand = new RelayCommand(Browse);
			AddFolderCommand = new RelayCommand(AddFolder);
			OkCommand = new RelayCommand(Ok);
			CancelCommand = new RelayCommand(o => Close());
			Sort("NameExt");
		}

		public CsvPickerFile[] Files
		{
			get { return ItemsVM.Count == 0 ? null : ItemsVM.Select(f => new CsvPickerFile { FilePath = f.FilePath, IsChecked = f.IsChecked }).ToArray(); }
			set { SetFiles(value == null ? null : value.Select(f => new KeyValuePair<string, bool>(f.FilePath, f.IsChecked))); }
		}

		/// <summary> Lists the files (path and check state); a file that no longer exists is left out. </summary>
		protected void SetFiles(IEnumerable<KeyValuePair<string, bool>> files)
		{
			ItemsVM.Clear();
			foreach (var file in files ?? new KeyValuePair<string, bool>[0])
				AddFile(file.Key, file.Value);
		}

		private void AddFile(string sFilePath, bool bChecked)
		{
			CsvPickerFileVM found = ItemsVM.FirstOrDefault(f => string.Compare(f.FilePath, Path.GetFullPath(sFilePath), true) == 0);
			if (found != null)
			{
				found.IsChecked = bChecked;
				return;
			}
			try
			{
				ItemsVM.Add(new CsvPickerFileVM(sFilePath, bChecked));
			}
			catch (Exception e)
			{
				Globals.Log.Error(MODULENAME + ".AddFile", e, sFilePath);
			}
		}

		private bool HasExtension(string sFile)
		{
			return Extensions.Any(ext => string.Compare(Path.GetExtension(sFile), ext, true) == 0);
		}

		private void Browse(object o)
		{
			string sPattern = string.Join(";", Extensions.Select(ext => "*" + ext));
			var dlg = new OpenFileDialog
			{
				Filter = string.Format("{0}|{1}|{2}|*.*", TEXT_OFD_FILES, sPattern, TEXT_OFD_ALL_FILES),
				Multiselect = true,
			};
			if (dlg.ShowDialog() == true)
				foreach (string sFile in dlg.FileNames)
					AddFile(sFile, true);
		}

		/// <summary> An empty list asks for a folder at once. </summary>
		public void OnEnter(Window wnd)
		{
			if (ItemsVM.Count == 0)
				AddFolder(wnd);
		}

		private void AddFolder(object o)
		{
			try
			{
				string sFolder = Globals.PickDirectory(m_sLastFolder, EPickDirectoryFlags.CheckReadPermissions, Environment.SpecialFolder.Personal);
				if (string.IsNullOrEmpty(sFolder))
					return;
				m_sLastFolder = sFolder;
				foreach (string sFile in Directory.GetFiles(sFolder).Where(HasExtension))
					AddFile(sFile, true);
			}
			catch (Exception e)
			{
				Globals.Log.Error(MODULENAME + ".AddFolder", e);
			}
		}

		private void Ok(object o)
		{
			if (!ItemsVM.Any(f => f.IsChecked))
			{
				MessageBox.Show(o as Window, TEXT_MSGBOX_SELECT_FILES, Globals.Lang.TEXT_APP_TITLE);
				return;
			}
			OkAction();
		}

		internal void OnWindowClosing(object sender, CancelEventArgs e)
		{
		}

		/// <summary> Sorts by a column; the same column again turns the direction round. </summary>
		public void Sort(string sProp)
		{
			m_eSortingDirection = (sProp == m_sSortingProp && m_eSortingDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
			m_sSortingProp = sProp;
			m_viewSource.SortDescriptions.Clear();
			m_viewSource.SortDescriptions.Add(new SortDescription(sProp, m_eSortingDirection));
			if (sProp != "NameExt")
				m_viewSource.SortDescriptions.Add(new SortDescription("NameExt", ListSortDirection.Ascending));
		}
	}

	/// <summary> The Excel-file picker: the CSV picker listing .xls and .xlsx files. </summary>
	class XlsPickerVM : CsvPickerVM
	{
		protected override string LangSection { get { return "XlsPickerWnd"; } }
		protected override string[] Extensions { get { return new[] { ".xlsx", ".xls" }; } }
		protected override string TEXT_MSGBOX_SELECT_FILES { get { return Globals.Lang.TEXT_MSGBOX_SELECT_XLS_FILES; } }

		internal XlsPickerVM(CollectionViewSource viewSource) : base(viewSource) { }

		public new XlsFileInfo[] Files
		{
			get { return ItemsVM.Count == 0 ? null : ItemsVM.Select(f => new XlsFileInfo { FilePath = f.FilePath, IsChecked = f.IsChecked }).ToArray(); }
			set { SetFiles(value == null ? null : value.Select(f => new KeyValuePair<string, bool>(f.FilePath, f.IsChecked))); }
		}
	}
}
