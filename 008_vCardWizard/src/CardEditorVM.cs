/*
 * Backs a WPF window that loads contacts from .vcf files, shows one contact at a time as a list of
 * editable property rows, and writes them back as vCards. Load hands the files to the card
 * converter and wraps each returned contact in a Contact. Contact keeps grouped fields (related
 * names, dates, e-mails, phones, addresses, URLs, IM) in local caches and writes other fields
 * straight to the library object. The CPropVM rows are built once from the CProps catalogue, and
 * GotoContact points all of them at the contact at m_index. Edits run from ChangeValue into
 * Contact.SetValue, and saving calls GenerateCard, which first pushes dirty caches into the
 * library object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using MVVM;
using MVVM.Commands;
using MVVM.ViewModels;

using CardConverter4Team;

using Microsoft.Win32;

namespace vCardWizard
{
	partial class CardEditorVM : WindowExVM
	{
		private const string MODULENAME = "CardEditorVM";

		#region class

		/// <summary>
		/// Only stores the files to open; loading happens in OnInit, which receives the window used
		/// as dialog owner. One property row is created here for each CProps entry, and the same
		/// row objects are reused for every contact loaded later.
		/// </summary>
		internal CardEditorVM(string[] arSrcFiles, CardEditorFlags eFlags, CollectionViewSource propsSource)
		{
			m_eFlags = eFlags;

			// m_arSrcFiles stays null until a load succeeds, so save and the source-file display
			// see no source until then; m_arSrcFiles2Load is read only by OnInit.
			m_arSrcFiles = null;
			m_arSrcFiles2Load = arSrcFiles;

			PropsSource = propsSource;

			HelpCommand = new RelayCommand(Help);
			SaveCommand = new RelayCommand(Save);
			SaveAsCommand = new RelayCommand(SaveAs);
			CancelCommand = new RelayCommand(Cancel);

			WindowTitle = TEXT_TITLE;

			TopLabel = TEXT_TOP_LABEL;

			SrcFiles_Label = TEXT_SRC_FILE_LABEL;
			SrcFiles_Text = "";
			SrcFiles_ToolTip = "";
			SrcFiles_Hint = TEXT_SRC_FILE_HINT;
			SrcFiles_PickLabel = TEXT_SRC_FILE_PICK;
			SrcFiles_PickCommand = new RelayCommand(Pick);
			SrcFiles_PickDirLabel = TEXT_SRC_FILE_PICK_DIR;
			SrcFiles_PickDirCommand = new RelayCommand(PickDir);

			GotoNextContact_Command = new RelayCommand(GotoNextContact);
			GotoPrevContact_Command = new RelayCommand(GotoPrevContact);
			GotoContact_Command = new RelayCommand(GotoIndexContact);

			SaveSettings_Command = new RelayCommand(SaveSettings);

			// Rows start without a contact; GotoContact calls SetContact on each after a load, and
			// the same objects serve both the full list and the filtered list.
			m_propsAll = new ObservableCollection<CPropVM>();
			for (int i = 0; i < CProps.Instance.Count; i++)
			{
				m_propsAll.Add(new CPropVM(this, CProps.Instance.Item(i)));
			}
		}
		#endregion
		#region internal

		/// <summary>
		/// With no files given the user is asked to pick some at once; otherwise the given files
		/// are loaded. A cancelled or failed load leaves the editor empty, with IsContacts false.
		/// </summary>
		public void OnInit(Window wnd)
		{
			if (m_arSrcFiles2Load == null || m_arSrcFiles2Load.Length == 0)
			{
				Pick(wnd);
			}
			else
			{
				Load(wnd, m_arSrcFiles2Load);
			}
		}

		/// <summary>
		/// Releases the current Contacts and its library objects. Load calls it only after a new
		/// set has loaded successfully, so a failed load keeps the contacts already shown.
		/// </summary>
		public void Done()
		{
			//release data
			if (m_contacts != null)
			{
				m_contacts.Done();
				m_contacts = null;
			}
		}
		#endregion
		#region commands

		private void Help(object o)
		{
			Globals.Lib4Team.ShowContextHelp("CardEditor.htm");
		}
		private void Cancel(object o)
		{
			Close();
		}
		#endregion
		#region on closing

		/// <summary>
		/// The out value is copied from SaveAsIfDirty: true after Cancel in the prompt, a dismissed
		/// save dialog or folder picker, a refused licence check, a failed save, or any exception.
		/// </summary>
		public void OnClosing(out bool cancel)
		{
			//SaveAsEnabled
			//	|
			//	v
			//IsDirty?------No-----> END
			//	|
			//	Yes				
			//	|
			//	v
			//Save dlg?----No-----> END
			//  |
			//  Yes
			//  | 
			//  v
			//[try] Save as
			//  |
			//  v
			//Break on Error
			//  |
			//  v
			//    END

			SaveAsIfDirty(out cancel);
		}
		#endregion

		#region save settings

		/// <summary>
		/// Holds the format used by every save: card version, text encoding, and whether all
		/// contacts go into one file or one file per contact. Defaults are v3, the converter's
		/// default encoding and a single file; the object lives as long as the editor, so choices
		/// carry across loads.
		/// </summary>
		class CSaveSettings
		{
			public ECardVersion CardVersion { get; set; }
			public TextEncoding Encoding { get; set; }
			public bool SaveToSingleFile { get; set; }

			public CSaveSettings()
			{
				CardVersion = ECardVersion.v3;
				Encoding = Globals.CardEncodings.Default;
				SaveToSingleFile = true;
			}

			/// <summary>
			/// Builds the summary shown as SaveSettings_Link: version text, encoding and the
			/// one-file or many-files label, joined by "; ". The TEXT_LBL_SAVEONEFILE_* properties
			/// are static because this nested class has no editor instance to call through.
			/// </summary>
			public override string ToString()
			{
				return vCardWizard.Converters.ECardVersionToTextConverter.Convert(CardVersion) + "; " +
					Encoding.ToString() + "; " +
					(SaveToSingleFile ? TEXT_LBL_SAVEONEFILE_TRUE : TEXT_LBL_SAVEONEFILE_FALSE);
			}
		}

		private CSaveSettings m_oSaveSettings = new CSaveSettings();

		/// <summary>
		/// Shows the settings dialog pre-filled from m_oSaveSettings and copies the three values
		/// back only when ShowDialog returns true; cancelling or closing the dialog leaves the
		/// settings unchanged. The command parameter becomes the dialog owner when it is a Window.
		/// </summary>
		private void SaveSettings(object o)
		{
			try
			{
				CardSettingsWnd wnd = new CardSettingsWnd();
				wnd.Owner = o as Window;
				bool? bShow = null;
				wnd.VM.Version = m_oSaveSettings.CardVersion;
				wnd.VM.Encoding = m_oSaveSettings.Encoding;
				wnd.VM.SaveToSingleFile = m_oSaveSettings.SaveToSingleFile;

				bShow = wnd.ShowDialog();
				if ((bShow.HasValue) && bShow.Value)
				{
					m_oSaveSettings.CardVersion = wnd.VM.Version;
					m_oSaveSettings.Encoding = wnd.VM.Encoding;
					m_oSaveSettings.SaveToSingleFile = wnd.VM.SaveToSingleFile;
					// The link text is computed from the settings on each read, so raising its
					// change is what updates the view.
					OnPropertyChanged("SaveSettings_Link");
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.SaveSettings", ex);
			}
		}
		#endregion
		#region pick&load

		private string[] m_arSrcFiles2Load;

		private string[] m_arSrcFiles;

		/// <summary>
		/// Offers to save pending edits first; Cancel in that prompt, or a failed save, stops here
		/// so no edits are dropped. The dialog allows several files, and choosing more than one
		/// makes Load disable plain Save.
		/// </summary>
		private void Pick(object o)
		{
			bool cancel;
			SaveAsIfDirty(out cancel);
			if (cancel) return;

			try
			{
				OpenFileDialog ofd = new OpenFileDialog();
				ofd.Filter = TEXT_OFD_VCF + "|*.vcf|" + TEXT_OFD_ALL_FILES + "|*.*";
				ofd.FilterIndex = 1;
				ofd.Multiselect = true;

				Nullable<bool> res = ofd.ShowDialog(o as Window);

				// A null or false result means no files were chosen; both leave the current
				// contacts loaded.
				if (res == null) return;
				if (res != true) return;
				Load(o, ofd.FileNames);
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.Pick", ex);
			}
		}

		/// <summary>
		/// Last folders used for opening and for saving per-contact files, kept apart and passed to
		/// PickDirectory on the next call of each kind.
		/// </summary>
		private string m_sLastBrowserFolder;
		private string m_sLastBrowserFolder4Save;

		/// <summary>
		/// Same save-first guard as Pick, then loads every file directly inside the chosen folder
		/// whose extension is .vcf in any letter case; subfolders are not searched. A folder
		/// without such files changes nothing and shows no message.
		/// </summary>
		private void PickDir(object o)
		{
			bool cancel;
			SaveAsIfDirty(out cancel);
			if (cancel) return;

			try
			{
				string sDir = Globals.PickDirectory(m_sLastBrowserFolder, EPickDirectoryFlags.CheckReadPermissions, Environment.SpecialFolder.Personal);

				if (!string.IsNullOrEmpty(sDir))
				{
					m_sLastBrowserFolder = sDir;

					string[] arPath = Directory.GetFiles(sDir);
					int cnt = (arPath == null) ? 0 : arPath.GetLength(0);

					List<string> vecVCF = new List<string>();

					if (cnt > 0)
					{
						foreach (string sFile in arPath)
						{
							FileInfo fi = new FileInfo(sFile);
							
							// FileInfo.Extension includes the dot and only the last extension, so
							// "a.VCF" matches while "a.vcf.bak" does not.
							if (fi.Extension.Equals(".vcf", StringComparison.InvariantCultureIgnoreCase))
							{
								vecVCF.Add(sFile);
							}
						}

						if (vecVCF.Count > 0)
						{
							Load(o, vecVCF.ToArray());
						}
					} //files
				} // if dir picked
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.PickDir", ex);
			}
		}

		/// <summary>
		/// Loads into a fresh Contacts and swaps it in only on success, so a failed load keeps what
		/// was shown. Ownership moves by nulling con: the finally block releases con only when it
		/// was not adopted, that is on failure or exception.
		/// </summary>
		private bool Load(object o, string[] arFiles)
		{
			Contacts con = null;

			try
			{
				con = new Contacts();

				if (!con.Load(arFiles)) return false;

				Done();

				m_contacts = con;
				con = null;

				m_arSrcFiles = arFiles;
				// Plain Save writes back to the source file, so it is offered only for exactly one
				// file and not in read-only mode; after loading three files SaveEnabled is false
				// and only Save As remains.
				SaveEnabled = !IsReadOnly && arFiles.Length == 1;

				// force is needed because m_index may still be 0 from the previous set, and the
				// early return in GotoContact would otherwise leave the rows showing the old
				// contact.
				GotoContact(0, true);

				// These bindings are computed on read, so each one is raised after the new set is
				// in place.
				OnPropertyChanged("Props");
				OnPropertyChanged("IsContacts");

				Update_SrcFiles_Text();
				Update_SrcFiles_ToolTip();

				OnPropertyChanged("GotoContact_IsEnabled");
				OnPropertyChanged("GotoContact_Hint");
				OnPropertyChanged("GotoContact_Foreground");
				OnPropertyChanged("HideEmptyProps_IsEnabled");
				OnPropertyChanged("SaveSettings_IsEnabled");
				OnPropertyChanged("SaveEnabled");
				OnPropertyChanged("SaveAsEnabled");
				OnPropertyChanged("CancelText");

				return true;
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.Load", ex);
				return false;
			}
			finally
			{
				if (con != null) con.Done();
			}
		}
		#endregion
		#region save

		/// <summary>
		/// Asks only when some contact has unsaved edits; otherwise the result is taken as No and
		/// nothing happens. Yes runs SaveAs2 and takes its cancel flag, Cancel sets cancel, and any
		/// other result or exception is logged and also sets cancel, so the caller stops rather
		/// than dropping edits.
		/// </summary>
		private void SaveAsIfDirty(out bool cancel)
		{
			cancel = false;
			try
			{
				MessageBoxResult res = !IsContactsDirty ?
					MessageBoxResult.No :
					MessageBox.Show(TEXT_MSGBOX_SAVE_CHANGES, TEXT_TITLE, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation, MessageBoxResult.Yes);

				switch (res)
				{
					case MessageBoxResult.Yes:
						SaveAs2(out cancel);
						break;
					case MessageBoxResult.No:
						break;
					case MessageBoxResult.Cancel:
						cancel = true;
						break;
					default:
						throw new Exception("MessageBoxResult");
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.SaveAsIfDirty", ex);
				cancel = true;
			}
		}

		/// <summary>
		/// Save As from the button; the cancel flag from SaveAs2 is not used here.
		/// </summary>
		private void SaveAs(object o)
		{
			bool cancel;
			SaveAs2(out cancel);
		}

		/// <summary>
		/// Writes the contacts back to the file they were loaded from, with the save settings; only
		/// one loaded file can be written back (SaveEnabled).
		/// </summary>
		private void Save(object o)
		{
			try
			{
				// Guards a command call when nothing is loaded or the source is not a single
				// writable file.
				if (!IsContacts || !SaveEnabled)
				{
					return;
				}

				// Writes all contacts into the source file as one file, whatever SaveToSingleFile
				// says. Dirty flags are cleared only when the write fully succeeded, and
				// CancelText is raised so the button goes back to Close.
				if (IsSaveAllowed() && Save(m_arSrcFiles[0], true))
				{
					m_contacts.ClearDirty();
					OnPropertyChanged("CancelText");
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.Save", ex);
			}
		}

		/// <summary>
		/// Saving needs a licence: in the free mode FreeLimitsWnd tells so (a licence can be
		/// activated there), and saving goes on only once licensed.
		/// </summary>
		private bool IsSaveAllowed()
		{
			// A non-zero GetRest means the free mode; only whether it is zero matters here, before
			// and after the dialog.
			if (Globals.Lib4Team.GetRest() != 0)
			{
				new FreeLimitsWnd(EFreeLimitsWnd.CardEditor) { Owner = CardEditorWnd.Instance }.ShowDialog();
				return Globals.Lib4Team.GetRest() == 0;
			}
			return true;
		}

		/// <summary>
		/// Picks folder mode or single-file mode from m_oSaveSettings.SaveToSingleFile, asks for
		/// the destination, writes, and clears dirty flags only on full success. cancel becomes
		/// true on a refused licence, a dismissed picker or dialog, any write failure, or an
		/// exception; with no contacts it stays false.
		/// </summary>
		private void SaveAs2(out bool cancel)
		{
			cancel = false;
			try
			{
				// With nothing loaded, raising SaveAsEnabled lets the view disable the command,
				// and cancel stays false so a close can continue.
				if (!IsContacts)
				{
					OnPropertyChanged("SaveAsEnabled");
					return;
				}

				if (!IsSaveAllowed())
				{
					cancel = true;
					return;
				}

				if (!m_oSaveSettings.SaveToSingleFile)
				{
					// Folder mode: each contact goes to its own file named from its FileAs; the
					// chosen folder is remembered even when the write later fails.
					string sDir = Globals.PickDirectory(m_sLastBrowserFolder4Save, EPickDirectoryFlags.Default4Dst, Environment.SpecialFolder.Personal);
					if (string.IsNullOrEmpty(sDir))
					{
						cancel = true;
					}
					else
					{
						m_sLastBrowserFolder4Save = sDir;
						if (!Save(sDir, false))
						{
							cancel = true;
						}
						else
						{
							m_contacts.ClearDirty();
						}
					}
				}
				else
				{
					// For exactly one source file the dialog suggests that name made unique in the
					// source folder: a loaded a.vcf exists, so BuildVcfFilename yields a(1).vcf,
					// and only the name part is kept. With several sources no name is suggested.
					int cnt = (m_arSrcFiles == null) ? 0 : m_arSrcFiles.Count();
					string sFileName = null;
					if (cnt == 1)
					{
						sFileName = BuildVcfFilename(Path.GetDirectoryName(m_arSrcFiles[0]), Path.GetFileNameWithoutExtension(m_arSrcFiles[0]), true);
						sFileName = Path.GetFileName(sFileName);
					}

					SaveFileDialog sfd = new SaveFileDialog();
					sfd.Title = TEXT_SFD_TITLE;
					sfd.Filter = TEXT_OFD_VCF + "|*.vcf|" + TEXT_OFD_ALL_FILES + "|*.*";
					sfd.FilterIndex = 1;
					sfd.InitialDirectory = null;
					sfd.FileName = sFileName;

					// Shown without an owner window, unlike the open dialog in Pick.
					Nullable<bool> res = sfd.ShowDialog();
					if (!res.HasValue || !res.Value)
					{
						cancel = true;
						return;
					}

					if (!Save(sfd.FileName, true))
					{
						cancel = true;
					}
					else
					{
						m_contacts.ClearDirty();
					}
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.SaveAs2", ex);
				cancel = true;
			}
		}

		/// <summary>
		/// In single-file mode path is the target file and the cards of all contacts are written
		/// back to back into it; saved becomes 1 only after the stream closes, so any exception
		/// leaves it at 0. In folder mode path is a directory and each contact gets its own unique
		/// file, counting successes and failures.
		/// </summary>
		private bool Save(string path, bool saveToSingleFile)
		{
			string sFile = "";
			int errors = 0;
			int saved = 0;

			try
			{
				if (saveToSingleFile)
				{
					sFile = path;
					using (FileStream fs = File.Create(sFile))
					{
						for (int i = 0; i < m_contacts.Count; i++)
						{
							// GenerateCard first pushes the contact's pending cached edits into
							// the library object, then encodes it with the chosen version and
							// encoding.
							byte[] data = m_contacts.Item(i).GenerateCard(m_oSaveSettings.CardVersion, m_oSaveSettings.Encoding);
							fs.Write(data, 0, data.Length);
						}
					}
					saved++;
				}
				else
				{
					string sDir = path;
					for (int i = 0; i < m_contacts.Count; i++)
					{
						Contact contact = m_contacts.Item(i);
						byte[] data = contact.GenerateCard(m_oSaveSettings.CardVersion, m_oSaveSettings.Encoding);
						string sName = contact.FileAs ?? "";
						sFile = BuildVcfFilename(sDir, sName, true);
						// A failed write for one contact is logged with its path and counted, and
						// the loop moves on; an exception from GenerateCard is outside this try
						// and ends the whole loop through the outer catch.
						try
						{
							File.WriteAllBytes(sFile, data);
							saved++;
						}
						catch (Exception ex)
						{
							Globals.Log.Error("CardEditorVM.Save", ex, sFile);
							errors++;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.Save", ex);
				errors++;
			}

			// Nothing written gives the error box and false; some failures give the partial box
			// and false, e.g. 5 contacts with 2 failed writes end with saved 3 and errors 2. Only
			// a clean run shows the success box and returns true, which is what lets callers clear
			// dirty flags.
			if (saved == 0)
			{
				MessageBox.Show(TEXT_MSGBOX_SAVE_ERROR, TEXT_TITLE, MessageBoxButton.OK, MessageBoxImage.Hand);
				return false;
			}
			if (errors > 0)
			{
				MessageBox.Show(TEXT_MSGBOX_SAVE_SOME, TEXT_TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}
			MessageBox.Show(TEXT_MSGBOX_SAVE_OK, TEXT_TITLE, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			return true;
		}

		/// <summary>
		/// Turns a display name into a path under sDir ending in .vcf: line breaks become spaces,
		/// every character invalid in file names becomes '_', and the names con and nul get a
		/// trailing underscore. With bMakeUnique it appends (1), (2) and so on until no file exists
		/// at that path.
		/// </summary>
		private static string BuildVcfFilename(string sDir, string sBaseName, bool bMakeUnique = true)
		{
			char[] arInvalid = Path.GetInvalidFileNameChars();

			if (sBaseName == null) sBaseName = string.Empty;

			//one-line name
			sBaseName = sBaseName.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");

			int i = 0;
			while (i < sBaseName.Length)
			{
				// Replace swaps every occurrence of the found character at once, then the search
				// resumes after it: in "a/b:c/d" the first hit turns both slashes into '_', giving
				// "a_b:c_d", and the next hit is ':'.
				i = sBaseName.IndexOfAny(arInvalid, i);
				if (i < 0) break;
				sBaseName = sBaseName.Replace(sBaseName[i], '_');
				i++;
			}

			//reserved device names
			if (string.Compare(sBaseName, "con", true) == 0 || string.Compare(sBaseName, "nul", true) == 0)
			{
				if (sBaseName.Length > 1)
				{
					sBaseName = sBaseName.Substring(0, sBaseName.Length - 1);
				}
				sBaseName += "_";
			}

			string sBase = Path.Combine(sDir, sBaseName);
			string sPath = null;
			int n = 0;
			// The first candidate has no suffix; for "Ann" with Ann.vcf and Ann(1).vcf present the
			// result is Ann(2).vcf. Without bMakeUnique the first candidate is returned even when
			// that file exists.
			while (true)
			{
				string sSuffix = (n == 0) ? string.Empty : string.Format("({0})", n);
				sPath = string.Format("{0}{1}.vcf", sBase, sSuffix);
				if (!bMakeUnique || !File.Exists(sPath)) break;
				n++;
			}
			return sPath;
		}
		#endregion
		#region class Contacts

		/// <summary>
		/// Owns the converter's card collection and the Contact wrappers built from it, and Done
		/// releases both together. Before a successful Load the list is null: Count reports 0,
		/// while IsDirty, ClearDirty and Item need a loaded list, so callers check Count first as
		/// IsContactsDirty does.
		/// </summary>
		class Contacts
		{
			private const string MODULENAME = "CardEditorVM.Contacts";

			public int Count
			{
				get
				{
					if (m_contacts == null) return 0;
					return m_contacts.Count;
				}
			}
			/// <summary>
			/// No range check here; GotoContact validates the index before it calls.
			/// </summary>
			public Contact Item(int i)
			{
				return m_contacts[i];
			}

			/// <summary>
			/// The converter's collection is kept next to the wrappers and released only in Done.
			/// </summary>
			private CardConverter4Team.Cards m_contactsCOM;
			private List<Contact> m_contacts;

			public Contacts()
			{
			}

			#region dirty

			public bool IsDirty // true if at least one dirty contact
			{
				get
				{
					foreach (Contact contact in m_contacts)
					{
						if (contact.IsDirty) return true;
					}
					return false;
				}
			}
			/// <summary>
			/// Each contact first writes its cached edits into the library object, then drops its
			/// flag; called only after Save has returned true.
			/// </summary>
			public void ClearDirty()
			{
				foreach (Contact contact in m_contacts)
				{
					contact.ClearDirty();
				}
			}
			#endregion
			#region load

			/// <summary>
			/// The converter is asked to skip duplicate contacts. A contact whose wrapper cannot be
			/// built is logged, released and left out, so the list can be shorter than the
			/// converter's count. An empty result throws and returns false, and the previous
			/// contacts survive because Done runs only after that check.
			/// </summary>
			public bool Load(string[] arFiles)
			{
				CardConverter4Team.Cards cardsCOM = null;
				List<Contact> contacts = null;

				try
				{
					cardsCOM = Globals.CardConverter.LoadFiles(arFiles, EConverterLoadFlags.SkipSameContacts, true, null);
					contacts = new List<Contact>();
					for (int i = 0; i < cardsCOM.Count; i++)
					{
						CardContact contactCOM = null;
						try
						{
							contactCOM = cardsCOM.get_ItemContact(i);
							Contact contact = new Contact(contactCOM);
							contacts.Add(contact);
							// Nulling contactCOM hands it to the Contact; the finally block then
							// releases only objects whose wrapper could not be built.
							contactCOM = null;
						}
						catch (Exception ex)
						{
							Globals.Log.Error("CardEditorVM.Contacts.Load", ex, "CardConverter.get_ItemPreview");
						}
						finally
						{
							if (contactCOM != null)
							{
								Globals.ReleaseComObject(contactCOM);
								contactCOM = null;
							}
						}
					}

					if (contacts.Count == 0) throw new Exception("No contacts");

					Done();

					m_contacts = contacts;
					// Same hand-over for the collection: nulling cardsCOM keeps the finally block
					// from releasing what m_contactsCOM now owns.
					m_contactsCOM = cardsCOM;
					cardsCOM = null;

					return true;
				}
				catch (Exception ex)
				{
					Globals.Log.Error("CardEditorVM.Contacts.Load", ex);
					return false;
				}
				finally
				{
					if (cardsCOM != null)
					{
						Globals.ReleaseComObject(cardsCOM);
						cardsCOM = null;
					}
				}
			}
			/// <summary>
			/// Releases each contact's library object, then the collection; both fields end up
			/// null, so a second call does nothing.
			/// </summary>
			public void Done()
			{
				if (m_contacts != null)
				{
					foreach (Contact contact in m_contacts)
					{
						contact.Done();
					}
					m_contacts = null;
				}
				if (m_contactsCOM != null)
				{
					Globals.ReleaseComObject(m_contactsCOM);
					m_contactsCOM = null;
				}
			}
			#endregion
		}

		/// <summary>
		/// m_contacts is null while nothing is loaded; m_index is the zero-based shown contact, set
		/// only through GotoContact.
		/// </summary>
		private Contacts m_contacts;
		private int m_index;
		#endregion
		#region class Contact

		/// <summary>
		/// Wraps one library contact for editing. Grouped fields are read once into the C* caches
		/// below and edited there, marking their group dirty; ApplyChanges later rewrites each
		/// dirty group on the library object by clearing it and adding the non-empty values back.
		/// Other fields are read and written straight through m_comContact.
		/// </summary>
		public class Contact
		{
			private const string MODULENAME = "CardEditorVM.Contact";

			private CardContact m_comContact;

			#region dirty

			/// <summary>
			/// IsDirty is set by every accepted SetValue and cleared by ClearDirty. DirtyLMT holds
			/// the time of the last accepted edit; ApplyChanges writes it as LastModificationTime
			/// and resets it to null.
			/// </summary>
			public bool IsDirty { get; private set; }
			public Nullable<DateTime> DirtyLMT { get; private set; }
			#endregion

			#region dirty props storage

			/// <summary>
			/// Each cache group has one dirty flag, so setting any member marks the whole group for
			/// rebuild in ApplyChanges.
			/// </summary>
			class CRelatedNames
			{
				public bool IsDirty { get; set; }
				public string AssistantName { get; set; }
				public string ManagerName { get; set; }
				public string Spouse { get; set; }
				public string Children { get; set; }
				public string ReferredBy { get; set; }
			}
			private CRelatedNames RelatedNames = new CRelatedNames();

			class CDates
			{
				public bool IsDirty { get; set; }
				public DateTime Anniversary { get; set; }

				/// <summary>
				/// DateTime(0) equals default(DateTime), which Date2Str shows as no date.
				/// </summary>
				public CDates()
				{
					Anniversary = new DateTime(0);
				}
			}
			private CDates Dates = new CDates();

			/// <summary>
			/// The address types are read on load but dropped when that address is edited;
			/// ApplyChanges adds e-mail addresses by value only.
			/// </summary>
			class CEmails
			{
				public bool IsDirty { get; set; }
				public string Email1 { get; set; }
				public string Email1AddressType { get; set; }
				public string Email2 { get; set; }
				public string Email2AddressType { get; set; }
				public string Email3 { get; set; }
				public string Email3AddressType { get; set; }
			}
			private CEmails Emails = new CEmails();

			class CPhones
			{
				public bool IsDirty { get; set; }
				public string AssistantTelephoneNumber { get; set; }
				public string BusinessFaxNumber { get; set; }
				public string BusinessTelephoneNumber { get; set; }
				public string CallbackTelephoneNumber { get; set; }
				public string CarTelephoneNumber { get; set; }
				public string CompanyMainTelephoneNumber { get; set; }
				public string HomeFaxNumber { get; set; }
				public string HomeTelephoneNumber { get; set; }
				public string ISDNNumber { get; set; }
				public string MobileTelephoneNumber { get; set; }
				public string OtherFaxNumber { get; set; }
				public string OtherTelephoneNumber { get; set; }
				public string PagerNumber { get; set; }
				public string PrimaryTelephoneNumber { get; set; }
				public string RadioTelephoneNumber { get; set; }
				public string TelexNumber { get; set; }
				public string TTYTDDTelephoneNumber { get; set; }
				}
			private CPhones Phones = new CPhones();

			class CAddress
			{
				public string PostOfficeBox { get; set; }
				public string OfficeLocation { get; set; }
				public string Street { get; set; }
				public string City { get; set; }
				public string State { get; set; }
				public string PostalCode { get; set; }
				public string Country { get; set; }

				/// <summary>
				/// An address whose seven parts are all null or empty is not added back by
				/// ApplyChanges.
				/// </summary>
				public bool IsEmpty
				{
					get
					{
						return
							string.IsNullOrEmpty(PostOfficeBox) &&
							string.IsNullOrEmpty(OfficeLocation) &&
							string.IsNullOrEmpty(Street) &&
							string.IsNullOrEmpty(City) &&
							string.IsNullOrEmpty(State) &&
							string.IsNullOrEmpty(PostalCode) &&
							string.IsNullOrEmpty(Country);
					}
				}
			}
			/// <summary>
			/// One dirty flag covers all three addresses, so editing any part of one rebuilds all
			/// three on apply.
			/// </summary>
			class CAddresses
			{
				public bool IsDirty { get; set; }
				public CAddress Business { get; set; }
				public CAddress Home { get; set; }
				public CAddress Other { get; set; }

				public CAddresses()
				{
					Business = new CAddress();
					Home = new CAddress();
					Other = new CAddress();
				}
			}
			
			private CAddresses Addresses = new CAddresses();

			class CUrls
			{
				public bool IsDirty { get; set; }
				public string BusinessHomePage { get; set; }
				public string PersonalHomePage { get; set; }
			}
			private CUrls Urls = new CUrls();

			class CIMPPs
			{
				public bool IsDirty { get; set; }
				public string IMAddress { get; set; }
			}
			private CIMPPs Immps = new CIMPPs();

			#endregion
			#region ctor, dtor

			/// <summary>
			/// Copies the grouped fields from the library object into the caches, so GetValue shows
			/// them and ApplyChanges can rebuild them; IsDirty starts false. Each address object is
			/// released right after copying, and a null address leaves its cache empty.
			/// </summary>
			public Contact(CardContact contactCOM)
			{
				IsDirty = false;

				m_comContact = contactCOM;

				RelatedNames.ManagerName = m_comContact.ManagerName;
				RelatedNames.AssistantName = m_comContact.AssistantName;
				RelatedNames.Spouse = m_comContact.Spouse;
				RelatedNames.Children = m_comContact.Children;
				RelatedNames.ReferredBy = m_comContact.ReferredBy;

				Dates.Anniversary = m_comContact.Anniversary;

				Emails.Email1 = m_comContact.Email1;
				Emails.Email1AddressType = m_comContact.Email1AddressType;
				Emails.Email2 = m_comContact.Email2;
				Emails.Email2AddressType = m_comContact.Email2AddressType;
				Emails.Email3 = m_comContact.Email3;
				Emails.Email3AddressType = m_comContact.Email3AddressType;

				Phones.BusinessTelephoneNumber = m_comContact.BusinessTelephoneNumber;
				Phones.BusinessFaxNumber = m_comContact.BusinessFaxNumber;
				Phones.HomeTelephoneNumber = m_comContact.HomeTelephoneNumber;
				Phones.HomeFaxNumber = m_comContact.HomeFaxNumber;
				Phones.MobileTelephoneNumber = m_comContact.MobileTelephoneNumber;
				Phones.CarTelephoneNumber = m_comContact.CarTelephoneNumber;
				Phones.PagerNumber = m_comContact.PagerNumber;
				Phones.ISDNNumber = m_comContact.ISDNNumber;
				Phones.PrimaryTelephoneNumber = m_comContact.PrimaryTelephoneNumber;
				Phones.OtherTelephoneNumber = m_comContact.OtherTelephoneNumber;
				Phones.OtherFaxNumber = m_comContact.OtherFaxNumber;
				Phones.AssistantTelephoneNumber = m_comContact.AssistantTelephoneNumber;
				Phones.CompanyMainTelephoneNumber = m_comContact.CompanyMainTelephoneNumber;
				Phones.CallbackTelephoneNumber = m_comContact.CallbackTelephoneNumber;
				Phones.RadioTelephoneNumber = m_comContact.RadioTelephoneNumber;
				Phones.TTYTDDTelephoneNumber = m_comContact.TTYTDDTelephoneNumber;
				Phones.TelexNumber = m_comContact.TelexNumber;

				CardContactAddress addr = null;

				addr = m_comContact.BusinessAddress;
				if (addr != null)
				{
					Addresses.Business.PostOfficeBox = addr.PostOfficeBox;
					Addresses.Business.OfficeLocation = addr.OfficeLocation;
					Addresses.Business.Street = addr.Street;
					Addresses.Business.City = addr.City;
					Addresses.Business.State = addr.State;
					Addresses.Business.PostalCode = addr.PostalCode;
					Addresses.Business.Country = addr.Country;
					Globals.ReleaseComObject(addr); addr = null;
				}

				addr = m_comContact.HomeAddress;
				if (addr != null)
				{
					Addresses.Home.PostOfficeBox = addr.PostOfficeBox;
					Addresses.Home.OfficeLocation = addr.OfficeLocation;
					Addresses.Home.Street = addr.Street;
					Addresses.Home.City = addr.City;
					Addresses.Home.State = addr.State;
					Addresses.Home.PostalCode = addr.PostalCode;
					Addresses.Home.Country = addr.Country;
					Globals.ReleaseComObject(addr); addr = null;
				}

				addr = m_comContact.OtherAddress;
				if (addr != null)
				{
					Addresses.Other.PostOfficeBox = addr.PostOfficeBox;
					Addresses.Other.OfficeLocation = addr.OfficeLocation;
					Addresses.Other.Street = addr.Street;
					Addresses.Other.City = addr.City;
					Addresses.Other.State = addr.State;
					Addresses.Other.PostalCode = addr.PostalCode;
					Addresses.Other.Country = addr.Country;
					Globals.ReleaseComObject(addr); addr = null;
				}

				Urls.BusinessHomePage = m_comContact.BusinessHomePage;
				Urls.PersonalHomePage = m_comContact.PersonalHomePage;

				Immps.IMAddress = m_comContact.IMAddress;
			}
			/// <summary>
			/// Releases the library object; GetValue and SetValue need m_comContact, so they cannot
			/// be used afterwards.
			/// </summary>
			public void Done()
			{
				if (m_comContact != null)
				{
					Globals.ReleaseComObject(m_comContact);
					m_comContact = null;
				}
			}
			#endregion
			#region public: get prop contents

			/// <summary>
			/// Enum fields count as empty at their default (Default sensitivity, Unspecified
			/// gender), because GetValue turns those into non-empty text such as "Unspecified".
			/// Other fields are empty when GetValue returns null or "". If the catalogue lookup or
			/// comparison throws, the text check is used instead.
			/// </summary>
			public bool IsPropEmpty(EProp propKey)
			{
				try
				{
					CProp prop = CProps.Instance.Item(propKey);
					switch (prop.PropType)
					{
						case EPropType.EnumSensitivity:
							return (m_comContact.Sensitivity == EContactSensitivity.Default);
						case EPropType.EnumGender:
							return (m_comContact.Gender == EContactGender.Unspecified);
						default:
							return string.IsNullOrEmpty(GetValue(propKey));
					}
				}
				catch (Exception ex)
				{
					Globals.Log.Error("CardEditorVM.Contact.IsPropEmpty", ex, propKey.ToString());
					return string.IsNullOrEmpty(GetValue(propKey));
				}
			}
			/// <summary>
			/// Grouped fields come from the caches, so they show edits not yet applied; the rest
			/// are read live from the library object. Dates go through Date2Str, HasPhoto gives
			/// "YES" or "", and a key with no case here is logged and gives null.
			/// </summary>
			public string GetValue(EProp propKey)
			{
				switch (propKey)
				{
					case EProp.FormattedName:
						return m_comContact.FormattedName;
					case EProp.FirstName:
						return m_comContact.FirstName;
					case EProp.MiddleName:
						return m_comContact.MiddleName;
					case EProp.LastName:
						return m_comContact.LastName;
					case EProp.Title:
						return m_comContact.Title;
					case EProp.Suffix:
						return m_comContact.Suffix;
					case EProp.CompanyName:
						return m_comContact.CompanyName;
					case EProp.JobTitle:
						return m_comContact.JobTitle;
					case EProp.HasPhoto:
						return (m_comContact.PhotoSize > 0) ? "YES" : "";
					case EProp.Department:
						return m_comContact.Department;
					case EProp.Profession:
						return m_comContact.Profession;
					case EProp.NickName:
						return m_comContact.NickName;
					case EProp.ManagerName:
						return RelatedNames.ManagerName;
					case EProp.AssistantName:
						return RelatedNames.AssistantName;
					case EProp.Spouse:
						return RelatedNames.Spouse;
					case EProp.Birthday:
						return CProp.Date2Str(m_comContact.Birthday);
					case EProp.Anniversary:
						return CProp.Date2Str(Dates.Anniversary);
					case EProp.InternetFreeBusyAddress:
						return m_comContact.InternetFreeBusyAddress;
					case EProp.Email1:
						return Emails.Email1;
					case EProp.Email2:
						return Emails.Email2;
					case EProp.Email3:
						return Emails.Email3;
					case EProp.BusinessHomePage:
						return Urls.BusinessHomePage;
					case EProp.PersonalHomePage:
						return Urls.PersonalHomePage;
					case EProp.IMAddress:
						return Immps.IMAddress;
					case EProp.BusinessPhone:
						return Phones.BusinessTelephoneNumber;
					case EProp.BusinessFax:
						return Phones.BusinessFaxNumber;
					case EProp.HomePhone:
						return Phones.HomeTelephoneNumber;
					case EProp.HomeFax:
						return Phones.HomeFaxNumber;
					case EProp.MobilePhone:
						return Phones.MobileTelephoneNumber;
					case EProp.CarPhone:
						return Phones.CarTelephoneNumber;
					case EProp.Pager:
						return Phones.PagerNumber;
					case EProp.ISDN:
						return Phones.ISDNNumber;
					case EProp.PrimaryPhone:
						return Phones.PrimaryTelephoneNumber;
					case EProp.OtherPhone:
						return Phones.OtherTelephoneNumber;
					case EProp.OtherFax:
						return Phones.OtherFaxNumber;
					case EProp.AssistantPhone:
						return Phones.AssistantTelephoneNumber;
					case EProp.CompanyPhone:
						return Phones.CompanyMainTelephoneNumber;
					case EProp.CallbackPhone:
						return Phones.CallbackTelephoneNumber;
					case EProp.RadioPhone:
						return Phones.RadioTelephoneNumber;
					case EProp.TTYTDD:
						return Phones.TTYTDDTelephoneNumber;
					case EProp.Telex:
						return Phones.TelexNumber;
					case EProp.BAddressPostOfficeBox:
						return Addresses.Business.PostOfficeBox;
					case EProp.BAddressOfficeLocation:
						return Addresses.Business.OfficeLocation;
					case EProp.BAddressStreet:
						return Addresses.Business.Street;
					case EProp.BAddressCity:
						return Addresses.Business.City;
					case EProp.BAddressState:
						return Addresses.Business.State;
					case EProp.BAddressPostalCode:
						return Addresses.Business.PostalCode;
					case EProp.BAddressCountry:
						return Addresses.Business.Country;
					case EProp.HAddressPostOfficeBox:
						return Addresses.Home.PostOfficeBox;
					case EProp.HAddressOfficeLocation:
						return Addresses.Home.OfficeLocation;
					case EProp.HAddressStreet:
						return Addresses.Home.Street;
					case EProp.HAddressCity:
						return Addresses.Home.City;
					case EProp.HAddressState:
						return Addresses.Home.State;
					case EProp.HAddressPostalCode:
						return Addresses.Home.PostalCode;
					case EProp.HAddressCountry:
						return Addresses.Home.Country;
					case EProp.OAddressPostOfficeBox:
						return Addresses.Other.PostOfficeBox;
					case EProp.OAddressOfficeLocation:
						return Addresses.Other.OfficeLocation;
					case EProp.OAddressStreet:
						return Addresses.Other.Street;
					case EProp.OAddressCity:
						return Addresses.Other.City;
					case EProp.OAddressState:
						return Addresses.Other.State;
					case EProp.OAddressPostalCode:
						return Addresses.Other.PostalCode;
					case EProp.OAddressCountry:
						return Addresses.Other.Country;

					case EProp.Body:
						return m_comContact.Body;
					case EProp.Categories:
						return m_comContact.Categories;
					case EProp.Account:
						return m_comContact.Account;
					case EProp.BillingInformation:
						return m_comContact.BillingInformation;
					case EProp.Children:
						return RelatedNames.Children;
					case EProp.Gender:
						return CProp.Gender2Str(m_comContact.Gender);
					case EProp.GovernmentIDNumber:
						return m_comContact.GovernmentIDNumber;
					case EProp.Hobby:
						return m_comContact.Hobby;
					case EProp.Keyword:
						return m_comContact.Keyword;
					case EProp.LastModificationTime:
						return m_comContact.LastModificationTimeIsEmpty ? "" : m_comContact.LastModificationTime.ToString();
					case EProp.Location:
						return m_comContact.Location;
					case EProp.LocationEx:
						return m_comContact.LocationEx;
					case EProp.MaidenName:
						return m_comContact.MaidenName;
					case EProp.Mileage:
						return m_comContact.Mileage;
					case EProp.NetMeetingAlias:
						return m_comContact.NetMeetingAlias;
					case EProp.NetMeetingServer:
						return m_comContact.NetMeetingServer;
					case EProp.OrganizationalIDNumber:
						return m_comContact.OrganizationalIDNumber;
					case EProp.PhoneticFirstName:
						return m_comContact.PhoneticFirstName;
					case EProp.PhoneticLastName:
						return m_comContact.PhoneticLastName;
					case EProp.PhoneticMiddleName:
						return m_comContact.PhoneticMiddleName;
					case EProp.ReferredBy:
						return RelatedNames.ReferredBy;
					case EProp.School:
						return m_comContact.School;
					case EProp.Sensitivity:
						return CProp.Sensitivity2Str(m_comContact.Sensitivity);
					case EProp.UID:
						return m_comContact.UID;
					case EProp.User1:
						return m_comContact.User1;
					case EProp.User2:
						return m_comContact.User2;
					case EProp.User3:
						return m_comContact.User3;
					case EProp.User4:
						return m_comContact.User4;
					case EProp.YomiCompany:
						return m_comContact.YomiCompany;
					default:
						Globals.Log.Error("CardEditorVM.Contact.GetValue", "Unknown prop (" + propKey.ToString() + ")");
						return null;
				}
			}
			public bool SetValue(EProp propKey, string value) // return false if error
			{
				// DirtyLMT is stamped only when the value was accepted, so rejected date or enum
				// text leaves the modification time alone.
				bool rc = SetValue_(propKey, value);
				if (rc) DirtyLMT = DateTime.Now;
				return rc;
			}
			/// <summary>
			/// Writes value into the cache or the library object and sets IsDirty, plus the group
			/// flag for grouped fields. Date, gender and sensitivity text is parsed first, and
			/// unparsable text returns false with nothing changed. HasPhoto and
			/// LastModificationTime have no case here and reach the default, which logs and returns
			/// false.
			/// </summary>
			private bool SetValue_(EProp propKey, string value)
			{
				switch (propKey)
				{
					case EProp.FormattedName:
						m_comContact.FormattedName = value;
						IsDirty = true;
						return true;
					case EProp.FirstName:
						m_comContact.FirstName = value;
						IsDirty = true;
						return true;
					case EProp.MiddleName:
						m_comContact.MiddleName = value;
						IsDirty = true;
						return true;
					case EProp.LastName:
						m_comContact.LastName = value;
						IsDirty = true;
						return true;
					case EProp.Title:
						m_comContact.Title = value;
						IsDirty = true;
						return true;
					case EProp.Suffix:
						m_comContact.Suffix = value;
						IsDirty = true;
						return true;
					case EProp.CompanyName:
						m_comContact.CompanyName = value;
						IsDirty = true;
						return true;
					case EProp.JobTitle:
						m_comContact.JobTitle = value;
						IsDirty = true;
						return true;
					case EProp.Department:
						m_comContact.Department = value;
						IsDirty = true;
						return true;
					case EProp.Profession:
						m_comContact.Profession = value;
						IsDirty = true;
						return true;
					case EProp.NickName:
						m_comContact.NickName = value;
						IsDirty = true;
						return true;
					case EProp.ManagerName:
						RelatedNames.ManagerName = value;
						IsDirty = RelatedNames.IsDirty = true;
						return true;
					case EProp.AssistantName:
						RelatedNames.AssistantName = value;
						IsDirty = RelatedNames.IsDirty = true;
						return true;
					case EProp.Spouse:
						RelatedNames.Spouse = value;
						IsDirty = RelatedNames.IsDirty = true;
						return true;
					case EProp.Birthday:
						{
							bool error;
							// Blank text is not an error: it stores DateTime(0), which GetValue
							// then shows as empty, so clearing a birthday is accepted.
							DateTime dt = CProp.Str2Date(value, out error);
							if (!error)
							{
								m_comContact.Birthday = dt;
								IsDirty = true;
								return true;
							}
							else
							{
								return false;
							}
						}
					case EProp.Anniversary:
						{
							bool error;
							DateTime dt = CProp.Str2Date(value, out error);
							if (!error)
							{
								Dates.Anniversary = dt;
								IsDirty = Dates.IsDirty = true;
								return true;
							}
							else
							{
								return false;
							}
						}
					case EProp.InternetFreeBusyAddress:
						m_comContact.InternetFreeBusyAddress = value;
						IsDirty = true;
						return true;
					case EProp.Email1:
						Emails.Email1 = value;
						Emails.Email1AddressType = null;
						IsDirty = Emails.IsDirty = true;
						return true;
					case EProp.Email2:
						Emails.Email2 = value;
						Emails.Email2AddressType = null;
						IsDirty = Emails.IsDirty = true;
						return true;
					case EProp.Email3:
						Emails.Email3 = value;
						Emails.Email3AddressType = null;
						IsDirty = Emails.IsDirty = true;
						return true;
					case EProp.BusinessHomePage:
						Urls.BusinessHomePage = value;
						IsDirty = Urls.IsDirty = true;
						return true;
					case EProp.PersonalHomePage:
						Urls.PersonalHomePage = value;
						IsDirty = Urls.IsDirty = true;
						return true;
					case EProp.IMAddress:
						Immps.IMAddress = value;
						IsDirty = Immps.IsDirty = true;
						return true;
					case EProp.BusinessPhone:
						Phones.BusinessTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.BusinessFax:
						Phones.BusinessFaxNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.HomePhone:
						Phones.HomeTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.HomeFax:
						Phones.HomeFaxNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.MobilePhone:
						Phones.MobileTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.CarPhone:
						Phones.CarTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.Pager:
						Phones.PagerNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.ISDN:
						Phones.ISDNNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.PrimaryPhone:
						Phones.PrimaryTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.OtherPhone:
						Phones.OtherTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.OtherFax:
						Phones.OtherFaxNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.AssistantPhone:
						Phones.AssistantTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.CompanyPhone:
						Phones.CompanyMainTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.CallbackPhone:
						Phones.CallbackTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.RadioPhone:
						Phones.RadioTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.TTYTDD:
						Phones.TTYTDDTelephoneNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;
					case EProp.Telex:
						Phones.TelexNumber = value;
						IsDirty = Phones.IsDirty = true;
						return true;

					case EProp.BAddressPostOfficeBox:
						Addresses.Business.PostOfficeBox = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressOfficeLocation:
						Addresses.Business.OfficeLocation = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressStreet:
						Addresses.Business.Street = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressCity:
						Addresses.Business.City = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressState:
						Addresses.Business.State = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressPostalCode:
						Addresses.Business.PostalCode = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.BAddressCountry:
						Addresses.Business.Country = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressPostOfficeBox:
						Addresses.Home.PostOfficeBox = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressOfficeLocation:
						Addresses.Home.OfficeLocation = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressStreet:
						Addresses.Home.Street = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressCity:
						Addresses.Home.City = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressState:
						Addresses.Home.State = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressPostalCode:
						Addresses.Home.PostalCode = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.HAddressCountry:
						Addresses.Home.Country = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressPostOfficeBox:
						Addresses.Other.PostOfficeBox = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressOfficeLocation:
						Addresses.Other.OfficeLocation = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressStreet:
						Addresses.Other.Street = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressCity:
						Addresses.Other.City = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressState:
						Addresses.Other.State = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressPostalCode:
						Addresses.Other.PostalCode = value;
						IsDirty = Addresses.IsDirty = true;
						return true;
					case EProp.OAddressCountry:
						Addresses.Other.Country = value;
						IsDirty = Addresses.IsDirty = true;
						return true;

					case EProp.Body:
						m_comContact.Body = value;
						IsDirty = true;
						return true;
					case EProp.Categories:
						m_comContact.Categories = value;
						IsDirty = true;
						return true;
					case EProp.Account:
						m_comContact.Account = value;
						IsDirty = true;
						return true;
					case EProp.BillingInformation:
						m_comContact.BillingInformation = value;
						IsDirty = true;
						return true;
					case EProp.Children:
						RelatedNames.Children = value;
						IsDirty = RelatedNames.IsDirty = true;
						return true;
					case EProp.Gender:
						{
							bool error;
							// The cast to EContactGender is numeric, so the EEnumGender values are
							// what the library receives.
							EEnumGender v = CProp.Str2Gender(value, out error);
							if (!error)
							{
								m_comContact.Gender = (EContactGender)v;
								IsDirty = true;
								return true;
							}
							else
							{
								return false;
							}
						}
					case EProp.GovernmentIDNumber:
						m_comContact.GovernmentIDNumber = value;
						IsDirty = true;
						return true;
					case EProp.Hobby:
						m_comContact.Hobby = value;
						IsDirty = true;
						return true;
					case EProp.Keyword:
						m_comContact.Keyword = value;
						IsDirty = true;
						return true;
					case EProp.Location:
						m_comContact.Location = value;
						IsDirty = true;
						return true;
					case EProp.LocationEx:
						m_comContact.LocationEx = value;
						IsDirty = true;
						return true;
					case EProp.MaidenName:
						m_comContact.MaidenName = value;
						IsDirty = true;
						return true;
					case EProp.Mileage:
						m_comContact.Mileage = value;
						IsDirty = true;
						return true;
					case EProp.NetMeetingAlias:
						m_comContact.NetMeetingAlias = value;
						IsDirty = true;
						return true;
					case EProp.NetMeetingServer:
						m_comContact.NetMeetingServer = value;
						IsDirty = true;
						return true;
					case EProp.OrganizationalIDNumber:
						m_comContact.OrganizationalIDNumber = value;
						IsDirty = true;
						return true;
					case EProp.PhoneticFirstName:
						m_comContact.PhoneticFirstName = value;
						IsDirty = true;
						return true;
					case EProp.PhoneticLastName:
						m_comContact.PhoneticLastName = value;
						IsDirty = true;
						return true;
					case EProp.PhoneticMiddleName:
						m_comContact.PhoneticMiddleName = value;
						IsDirty = true;
						return true;
					case EProp.ReferredBy:
						RelatedNames.ReferredBy = value;
						IsDirty = RelatedNames.IsDirty = true;
						return true;
					case EProp.School:
						m_comContact.School = value;
						IsDirty = true;
						return true;
					case EProp.Sensitivity:
						{
							bool error;
							EEnumSensitivity v = CProp.Str2Sensitivity(value, out error);
							if (!error)
							{
								m_comContact.Sensitivity = (EContactSensitivity)v;
								IsDirty = true;
								return true;
							}
							else
							{
								return false;
							}
						}
					case EProp.UID:
						m_comContact.UID = value;
						IsDirty = true;
						return true;
					case EProp.User1:
						m_comContact.User1 = value;
						IsDirty = true;
						return true;
					case EProp.User2:
						m_comContact.User2 = value;
						IsDirty = true;
						return true;
					case EProp.User3:
						m_comContact.User3 = value;
						IsDirty = true;
						return true;
					case EProp.User4:
						m_comContact.User4 = value;
						IsDirty = true;
						return true;
					case EProp.YomiCompany:
						m_comContact.YomiCompany = value;
						IsDirty = true;
						return true;

					default:
						Globals.Log.Error("CardEditorVM.Contact.SetValue", "Unknown prop (" + propKey.ToString() + ")");
						return false;
				}
			}
			#endregion
			#region apply changes

			/// <summary>
			/// Pushes each dirty cache group into the library object by clearing that group and
			/// adding back only non-empty values, then clears the group flag; clean groups are not
			/// touched. GenerateCard and ClearDirty call it, so the library object matches the
			/// caches only after one of them has run.
			/// </summary>
			private void ApplyChanges()
			{
				if (RelatedNames.IsDirty)
				{
					m_comContact.ClearRelatedNames();

					if (!string.IsNullOrEmpty(RelatedNames.AssistantName))
						m_comContact.AddRelatedName(RelatedNames.AssistantName, EContactRelatedName.Assistant);
					
					if (!string.IsNullOrEmpty(RelatedNames.ManagerName))
						m_comContact.AddRelatedName(RelatedNames.ManagerName, EContactRelatedName.Manager);
					
					if (!string.IsNullOrEmpty(RelatedNames.Spouse))
						m_comContact.AddRelatedName(RelatedNames.Spouse, EContactRelatedName.Spouse);
					
					if (!string.IsNullOrEmpty(RelatedNames.Children))
						m_comContact.AddRelatedName(RelatedNames.Children, EContactRelatedName.Children);
					
					// ReferredBy is assigned as a plain property rather than added as a related
					// name, so it is written even when empty.
					m_comContact.ReferredBy = RelatedNames.ReferredBy;

					RelatedNames.IsDirty = false;
				}

				if (Dates.IsDirty)
				{
					m_comContact.ClearDates();
					// After clearing, the cached anniversary is added back without an emptiness
					// check.
					m_comContact.AddAnniversaryDate(Dates.Anniversary);
					Dates.IsDirty = false;
				}

				if (Emails.IsDirty)
				{
					m_comContact.ClearEmails();
					
					if (!string.IsNullOrEmpty(Emails.Email1))
						m_comContact.AddEmail(Emails.Email1);
					
					if (!string.IsNullOrEmpty(Emails.Email2))
						m_comContact.AddEmail(Emails.Email2);
					
					if (!string.IsNullOrEmpty(Emails.Email3))
						m_comContact.AddEmail(Emails.Email3);

					Emails.IsDirty = false;
				}

				if (Phones.IsDirty)
				{
					// Each cached number is added under its own EContactTelephone kind, in this
					// fixed order, and empty ones are skipped.
					m_comContact.ClearPhones();

					if (!string.IsNullOrEmpty(Phones.BusinessTelephoneNumber))
						m_comContact.AddTelephone(Phones.BusinessTelephoneNumber, EContactTelephone.Business);
					
					if (!string.IsNullOrEmpty(Phones.BusinessFaxNumber))
						m_comContact.AddTelephone(Phones.BusinessFaxNumber, EContactTelephone.BusinessFax);
					
					if (!string.IsNullOrEmpty(Phones.HomeTelephoneNumber))
						m_comContact.AddTelephone(Phones.HomeTelephoneNumber, EContactTelephone.Home);
					
					if (!string.IsNullOrEmpty(Phones.HomeFaxNumber))
						m_comContact.AddTelephone(Phones.HomeFaxNumber, EContactTelephone.HomeFax);
					
					if (!string.IsNullOrEmpty(Phones.MobileTelephoneNumber))
						m_comContact.AddTelephone(Phones.MobileTelephoneNumber, EContactTelephone.Mobile);
					
					if (!string.IsNullOrEmpty(Phones.CarTelephoneNumber))
						m_comContact.AddTelephone(Phones.CarTelephoneNumber, EContactTelephone.Car);
					
					if (!string.IsNullOrEmpty(Phones.PagerNumber))
						m_comContact.AddTelephone(Phones.PagerNumber, EContactTelephone.Pager);
					
					if (!string.IsNullOrEmpty(Phones.ISDNNumber))
						m_comContact.AddTelephone(Phones.ISDNNumber, EContactTelephone.ISDN);

					if (!string.IsNullOrEmpty(Phones.PrimaryTelephoneNumber))
						m_comContact.AddTelephone(Phones.PrimaryTelephoneNumber, EContactTelephone.Primary);
					
					if (!string.IsNullOrEmpty(Phones.OtherTelephoneNumber))
						m_comContact.AddTelephone(Phones.OtherTelephoneNumber, EContactTelephone.Other);

					if (!string.IsNullOrEmpty(Phones.OtherFaxNumber))
						m_comContact.AddTelephone(Phones.OtherFaxNumber, EContactTelephone.OtherFax);
					
					if (!string.IsNullOrEmpty(Phones.AssistantTelephoneNumber))
						m_comContact.AddTelephone(Phones.AssistantTelephoneNumber, EContactTelephone.Assistant);
					
					if (!string.IsNullOrEmpty(Phones.CompanyMainTelephoneNumber))
						m_comContact.AddTelephone(Phones.CompanyMainTelephoneNumber, EContactTelephone.CompanyMain);
					
					if (!string.IsNullOrEmpty(Phones.CallbackTelephoneNumber))
						m_comContact.AddTelephone(Phones.CallbackTelephoneNumber, EContactTelephone.Callback);
					
					if (!string.IsNullOrEmpty(Phones.RadioTelephoneNumber))
						m_comContact.AddTelephone(Phones.RadioTelephoneNumber, EContactTelephone.Radio);
					
					if (!string.IsNullOrEmpty(Phones.TTYTDDTelephoneNumber))
						m_comContact.AddTelephone(Phones.TTYTDDTelephoneNumber, EContactTelephone.TTYTTD);
					
					if (!string.IsNullOrEmpty(Phones.TelexNumber))
						m_comContact.AddTelephone(Phones.TelexNumber, EContactTelephone.Telex);

					Phones.IsDirty = false;
				}

				if (Addresses.IsDirty)
				{
					CAddress addr = Addresses.Business;
					CAddress addrH = Addresses.Home;
					CAddress addrO = Addresses.Other;

					m_comContact.ClearAddresses();
					if (!addr.IsEmpty)
						m_comContact.AddAddress(addr.PostOfficeBox, addr.OfficeLocation, addr.Street, addr.City, addr.State, addr.PostalCode, addr.Country, EContactAddress.Business);
					
					if (!addrH.IsEmpty)
						m_comContact.AddAddress(addrH.PostOfficeBox, addrH.OfficeLocation, addrH.Street, addrH.City, addrH.State, addrH.PostalCode, addrH.Country, EContactAddress.Home);
					
					if (!addrO.IsEmpty)
						m_comContact.AddAddress(addrO.PostOfficeBox, addrO.OfficeLocation, addrO.Street, addrO.City, addrO.State, addrO.PostalCode, addrO.Country, EContactAddress.Other);

					Addresses.IsDirty = false;
				}

				if (Urls.IsDirty)
				{
					m_comContact.ClearURLs();

					if (!string.IsNullOrEmpty(Urls.BusinessHomePage))
						m_comContact.AddUrl(Urls.BusinessHomePage, EContactUrl.Business);
					
					if (!string.IsNullOrEmpty(Urls.PersonalHomePage))
						m_comContact.AddUrl(Urls.PersonalHomePage, EContactUrl.Personal);
					
					Urls.IsDirty = false;
				}

				if (Immps.IsDirty)
				{
					m_comContact.ClearIMPPs();
					
					if (!string.IsNullOrEmpty(Immps.IMAddress))
						m_comContact.AddIMAddress(Immps.IMAddress);
					
					Immps.IsDirty = false;
				}

				// DirtyLMT is applied last and reset, so a later ApplyChanges without new edits
				// leaves LastModificationTime alone.
				if (DirtyLMT != null)
				{
					m_comContact.LastModificationTime = DirtyLMT.Value;
					DirtyLMT = null;
				}
			}

			/// <summary>
			/// Runs ApplyChanges before clearing the flag, so the library object holds every edit
			/// once the contact counts as clean.
			/// </summary>
			public void ClearDirty()
			{
				ApplyChanges();
				IsDirty = false;
			}
			/// <summary>
			/// Read live from the library object; the folder save uses it for file names and turns
			/// null into an empty name.
			/// </summary>
			public string FileAs
			{
				get
				{
					return m_comContact.FileAs;
				}
			}
			#endregion
			#region public: save

			/// <summary>
			/// Applies pending edits first so the card reflects the caches. The version goes in as
			/// its integer value divided by ten as a double (a value of 21 would pass 2.1), the
			/// encoding as its code page, and Type.Missing fills the last argument.
			/// </summary>
			public byte[] GenerateCard(ECardVersion version, TextEncoding encoding)
			{
				ApplyChanges();

				return (byte[])m_comContact.GenerateCard((int)version / 10.0, encoding.CodePage, Type.Missing);
			}
			#endregion
		}
		#endregion
		#region ui-localizationservice

		/// <summary>
		/// Looks up localized strings in the CardEditorWnd section; the overload with args hands
		/// them to the lookup for formatting.
		/// </summary>
		private static string GetTEXT(string sLID)
		{
			return Globals.Lang.GetFormText(LANG_SECTION, sLID);
		}
		private static string GetTEXT(string sLID, params object[] args)
		{
			return Globals.Lang.GetFormText(LANG_SECTION, sLID, args);
		}
		private const string LANG_SECTION = "CardEditorWnd";
		#endregion
		#region TEXT-properties

		/// <summary>
		/// Reads from another form's section, so the file-dialog filters and the one-file labels
		/// are the same texts VcfPickerWnd and WizardPageSummaryCtl use.
		/// </summary>
		private static string GetFormTEXT(string sSection, string sLID)
		{
			return Globals.Lang.GetFormText(sSection, sLID);
		}

		public string TEXT_TITLE
		{
			get
			{
				return GetTEXT("LID_TITLE");
			}
		}
		public string TEXT_TOP_LABEL
		{
			get
			{
				return GetTEXT("LID_TOP_LABEL");
			}
		}
		public string TEXT_SRC_FILE_LABEL
		{
			get
			{
				return GetTEXT("LID_SRC_FILES_LABEL");
			}
		}
		public string TEXT_SRC_FILE_HINT
		{
			get
			{
				return GetTEXT("LID_SRC_FILES_HINT");
			}
		}
		public string TEXT_SRC_FILE_PICK
		{
			get
			{
				return GetTEXT("LID_SRC_FILES_PICK");
			}
		}
		public string TEXT_SRC_FILE_PICK_DIR
		{
			get
			{
				return GetTEXT("LID_SRC_FILES_PICK_DIR");
			}
		}
		/// <summary>
		/// Unlike the other texts, this dialog title is a fixed English string rather than a
		/// localized lookup.
		/// </summary>
		public string TEXT_SFD_TITLE
		{
			get
			{
				return "Save As vCard";
			}
		}
		public string TEXT_CARD_LBL_INDEX
		{
			get
			{
				return GetTEXT("LID_CARD_LBL_INDEX");
			}
		}
		/// <summary>
		/// Receives the position already made one-based by ContactsIndex_Of; both numbers are
		/// passed as strings.
		/// </summary>
		public string TEXT_CARD_LBL_INDEX_FORMAT(int index, int count)
		{
			return GetTEXT("LID_CARD_LBL_INDEX_FORMAT", index.ToString(), count.ToString());
		}
		public string TEXT_CARD_BTN_NEXT
		{
			get
			{
				return GetTEXT("LID_CARD_BTN_NEXT");
			}
		}
		public string TEXT_CARD_BTN_PREV
		{
			get
			{
				return GetTEXT("LID_CARD_BTN_PREV");
			}
		}
		public string TEXT_CARD_TXT_HINT
		{
			get
			{
				return GetTEXT("LID_CARD_TXT_HINT");
			}
		}
		/// <summary>
		/// Embeds the plain hint text followed by the count.
		/// </summary>
		public string TEXT_CARD_TXT_HINT_FORMAT(int count)
		{
			return GetTEXT("LID_CARD_TXT_HINT_FORMAT", TEXT_CARD_TXT_HINT, count.ToString());
		}
		public string TEXT_COL_PROP_NAME
		{
			get
			{
				return GetTEXT("LID_COL_PROP_NAME");
			}
		}
		public string TEXT_COL_PROP_VALUE
		{
			get
			{
				return GetTEXT("LID_COL_PROP_VALUE");
			}
		}
		public string TEXT_HIDE_EMPTY_PROPS
		{
			get
			{
				return GetTEXT("LID_HIDE_EMPTY_PROPS");
			}
		}
		public string TEXT_SAVE_SETTINGS
		{
			get
			{
				return GetTEXT("LID_SAVE_SETTINGS");
			}
		}
		public string TEXT_BTN_HELP
		{
			get
			{
				return GetTEXT("LID_BTN_HELP");
			}
		}
		public string TEXT_BTN_SAVE
		{
			get
			{
				return GetTEXT("LID_BTN_SAVE");
			}
		}
		public string TEXT_BTN_SAVE_AS
		{
			get
			{
				return GetTEXT("LID_BTN_SAVE_AS");
			}
		}
		public string TEXT_BTN_CANCEL
		{
			get
			{
				return GetTEXT("LID_BTN_CANCEL");
			}
		}
		public string TEXT_BTN_CLOSE
		{
			get
			{
				return GetTEXT("LID_BTN_CLOSE");
			}
		}
		public string TEXT_MSGBOX_SAVE_CHANGES
		{
			get
			{
				return GetTEXT("LID_MSGBOX_SAVE_CHANGES");
			}
		}
		public string TEXT_MSGBOX_SAVE_OK
		{
			get
			{
				return GetTEXT("LID_MSGBOX_SAVE_OK");
			}
		}
		public string TEXT_MSGBOX_SAVE_SOME
		{
			get
			{
				return GetTEXT("LID_MSGBOX_SAVE_SOME");
			}
		}
		public string TEXT_MSGBOX_SAVE_ERROR
		{
			get
			{
				return GetTEXT("LID_MSGBOX_SAVE_ERROR");
			}
		}
		public string TEXT_OFD_VCF
		{
			get
			{
				return GetFormTEXT("VcfPickerWnd", "LID_OFD_VCF");
			}
		}
		public string TEXT_OFD_ALL_FILES
		{
			get
			{
				return GetFormTEXT("VcfPickerWnd", "LID_OFD_ALL_FILES");
			}
		}
		public static string TEXT_LBL_SAVEONEFILE_TRUE
		{
			get
			{
				return GetFormTEXT("WizardPageSummaryCtl", "LID_LBL_SAVEONEFILE_TRUE");
			}
		}
		public static string TEXT_LBL_SAVEONEFILE_FALSE
		{
			get
			{
				return GetFormTEXT("WizardPageSummaryCtl", "LID_LBL_SAVEONEFILE_FALSE");
			}
		}
		#endregion
		#region view-model-to-view

		/// <summary>
		/// Labels are set once in the constructor from the TEXT_* lookups and have private setters.
		/// </summary>
		public string WindowTitle { get; private set; }

		public string TopLabel { get; private set; }

		public string SrcFiles_Label { get; private set; }
		/// <summary>
		/// Public setters, but the view model updates these through Update_SrcFiles_Text and
		/// Update_SrcFiles_ToolTip, which also raise the change.
		/// </summary>
		public string SrcFiles_Text { get; set; }
		public string SrcFiles_ToolTip { get; set; }
		public string SrcFiles_Hint { get; private set; }

		public string SrcFiles_PickLabel { get; private set; }
		public RelayCommand SrcFiles_PickCommand { get; private set; }

		public string SrcFiles_PickDirLabel { get; private set; }
		public RelayCommand SrcFiles_PickDirCommand { get; private set; }

		public string ContactsIndex_Label
		{
			get
			{
				return TEXT_CARD_LBL_INDEX;
			}
		}
		/// <summary>
		/// Shows a one-based position: index 0 of 3 contacts reads as 1 and 3; with nothing loaded
		/// both numbers are 0.
		/// </summary>
		public string ContactsIndex_Of
		{
			get
			{
				return
					TEXT_CARD_LBL_INDEX_FORMAT(
						IsContacts ? (ContactsIndex + 1) : 0,
						IsContacts ? ContactsCount : 0);
			}
		}

		public string GotoNextContact_Label
		{
			get
			{
				return TEXT_CARD_BTN_NEXT;
			}
		}
		public RelayCommand GotoNextContact_Command { get; private set; }
		/// <summary>
		/// For 3 contacts Next is enabled at indexes 0 and 1 and disabled at 2; Prev below is
		/// enabled at 1 and 2.
		/// </summary>
		public bool GotoNextContact_Enabled
		{
			get
			{
				return ((ContactsCount > 0) && (ContactsIndex < ContactsCount - 1));
			}
		}

		public string GotoPrevContact_Label
		{
			get
			{
				return TEXT_CARD_BTN_PREV;
			}
		}
		public RelayCommand GotoPrevContact_Command { get; private set; }
		public bool GotoPrevContact_Enabled
		{
			get
			{
				return ((ContactsCount > 0) && (ContactsIndex > 0));
			}
		}

		/// <summary>
		/// Jumping by number needs at least two contacts.
		/// </summary>
		public bool GotoContact_IsEnabled
		{
			get
			{
				return ContactsCount > 1;
			}
		}
		public string GotoContact_Hint
		{
			get
			{
				return IsContacts ? (TEXT_CARD_TXT_HINT_FORMAT(ContactsCount)) : TEXT_CARD_TXT_HINT;
			}
		}
		/// <summary>
		/// The setter goes through GotoContact_Text_set, which starts or stops the jump timer.
		/// </summary>
		public string GotoContact_Text
		{
			set
			{
				GotoContact_Text_set(value);
			}
			get
			{
				return m_sGotoContact;
			}
		}
		/// <summary>
		/// Parses the typed text as a one-based contact number and returns it only when it lies in
		/// 1..ContactsCount, else 0: with 3 contacts "2" gives 2, while "4", "0" or "x" give 0.
		/// </summary>
		private int GotoContact_TextAsNumber
		{
			get
			{
				int i = 0;
				if (!string.IsNullOrEmpty(m_sGotoContact))
				{
					if ((int.TryParse(m_sGotoContact, out i)) &&
						(i >= 1) &&
						(i <= ContactsCount))
					{
						return i;
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Red marks typed text that is not a usable number; an empty box keeps the normal colour.
		/// </summary>
		public Brush GotoContact_Foreground
		{
			get
			{
				if (!string.IsNullOrEmpty(m_sGotoContact))
				{
					if (GotoContact_TextAsNumber <= 0)
					{
						return Brushes.Red;
					}
				}
				return SystemColors.ControlTextBrush;
			}
		}
		/// <summary>
		/// Bound to the number box's focus; losing focus commits or resets the typed number.
		/// </summary>
		public bool GotoContact_IsFocused
		{
			get
			{
				return m_bGotoContactFocused;
			}
			set
			{
				GotoContact_IsFocused_set(value);
			}
		}
		public RelayCommand GotoContact_Command { get; private set; }

		public string colPropName_Text
		{
			get
			{
				return TEXT_COL_PROP_NAME;
			}
		}
		/// <summary>
		/// Arrow visibilities come from the shared sort state; Sort raises all four after every
		/// change.
		/// </summary>
		public Visibility colPropName_SortUpVis
		{
			get
			{
				return GetSortMarkVisibility(COL_PROP_NAME_HEADER_BINDED2, true);
			}
		}
		public Visibility colPropName_SortDnVis
		{
			get
			{
				return GetSortMarkVisibility(COL_PROP_NAME_HEADER_BINDED2, false);
			}
		}


		public string colPropValue_Text
		{
			get
			{
				return TEXT_COL_PROP_VALUE;
			}
		}
		public Visibility colPropValue_SortUpVis
		{
			get
			{
				return GetSortMarkVisibility(COL_PROP_VALUE_HEADER_BINDED2, true);
			}
		}

		public Visibility colPropValue_SortDnVis
		{
			get
			{
				return GetSortMarkVisibility(COL_PROP_VALUE_HEADER_BINDED2, false);
			}
		}


		public string HideEmptyProps_Text
		{
			get
			{
				return TEXT_HIDE_EMPTY_PROPS;
			}
		}
		public bool HideEmptyProps_IsEnabled
		{
			get
			{
				return IsContacts;
			}
		}
		/// <summary>
		/// Flips only the HideEmpties bit, drops the filtered list so GetProps rebuilds it for the
		/// current contact, and writes the choice to Globals.Options.CardEditor_HideEmpties, from
		/// which m_propsFilter is initialised.
		/// </summary>
		public bool HideEmptyProps_IsChecked
		{
			get
			{
				return (m_propsFilter & EPropsFilter.HideEmpties) == EPropsFilter.HideEmpties;
			}
			set
			{
				if (HideEmptyProps_IsChecked != value)
				{
					m_propsFilter = (m_propsFilter & ~EPropsFilter.HideEmpties) | (value ? EPropsFilter.HideEmpties : EPropsFilter.None);
					OnPropertyChanged("HideEmptyProps_IsChecked");
					m_propsFiltered = null;
					OnPropertyChanged("Props");
					Globals.Options.CardEditor_HideEmpties = HideEmptyProps_IsChecked;
				}
			}
		}

		public Visibility SaveSettings_Visibility
		{
			get
			{
				return Visibility.Visible;
			}
		}
		/// <summary>
		/// Save settings follow the same read-only and loaded checks as saving.
		/// </summary>
		public bool SaveSettings_IsEnabled
		{
			get
			{
				return !IsReadOnly && IsContacts;
			}
		}
		public string SaveSettings_Label
		{
			get
			{
				return TEXT_SAVE_SETTINGS;
			}
		}
		public string SaveSettings_Link
		{
			get
			{
				return m_oSaveSettings.ToString();
			}
		}
		public RelayCommand SaveSettings_Command { get; private set; }

		public string HelpText
		{
			get
			{
				return TEXT_BTN_HELP;
			}
		}
		public RelayCommand HelpCommand { get; private set; }

		public string SaveText
		{
			get
			{
				return TEXT_BTN_SAVE;
			}
		}
		/// <summary>
		/// Set only in Load: true when one source file was loaded and the editor is not read-only.
		/// </summary>
		public bool SaveEnabled { get; private set; }
		public RelayCommand SaveCommand { get; private set; }

		public string SaveAsText
		{
			get
			{
				return TEXT_BTN_SAVE_AS;
			}
		}
		public bool SaveAsEnabled
		{
			get
			{
				return IsContacts;
			}
		}
		public RelayCommand SaveAsCommand { get; private set; }

		/// <summary>
		/// Shows Close when nothing is dirty and Cancel while edits are pending; it is computed on
		/// read, and Save and Load raise it after changing what it depends on.
		/// </summary>
		public string CancelText
		{
			get
			{
				return !IsContactsDirty ? TEXT_BTN_CLOSE : TEXT_BTN_CANCEL;
			}
		}
		public RelayCommand CancelCommand { get; private set; }
		#endregion
		#region internal model properties
		/// <summary>
		/// Bits of the CardEditorFlags passed to the constructor; m_eFlags is not changed
		/// afterwards.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return (m_eFlags & CardEditorFlags.ReadOnly) == CardEditorFlags.ReadOnly;
			}
		}
		public bool IsShutdownOnClose
		{
			get
			{
				return (m_eFlags & CardEditorFlags.ShutdownOnClose) == CardEditorFlags.ShutdownOnClose;
			}
		}
		public bool IsShowMainWizardOnClose
		{
			get
			{
				return (m_eFlags & CardEditorFlags.ShowMainWizardOnClose) == CardEditorFlags.ShowMainWizardOnClose;
			}
		}
		public int ContactsCount
		{
			get
			{
				return (m_contacts == null) ? 0 : m_contacts.Count;
			}
		}
		public int ContactsIndex
		{
			get
			{
				return m_index;
			}
		}
		public bool IsContacts
		{
			get
			{
				return ContactsCount > 0;
			}
		}
		/// <summary>
		/// The Count check comes first because Contacts.IsDirty walks a list that is null before a
		/// load.
		/// </summary>
		public bool IsContactsDirty
		{
			get
			{
				return (m_contacts != null &&
					m_contacts.Count > 0 &&
					m_contacts.IsDirty);
			}
		}
		/// <summary>
		/// Returns either the full row list or the cached filtered one; which object comes back
		/// changes with the filter, so filter changes raise Props.
		/// </summary>
		public ObservableCollection<CPropVM> Props
		{
			get
			{
				return GetProps();
			}
		}
		#endregion

		#region DispatcherTimer

		/// <summary>
		/// One-shot timer: a valid number typed in the box leads to the jump 500 ms later. A timer
		/// name reaching OnDispatchTimerOnce other than this one triggers the assert.
		/// </summary>
		private const string GOTO_CONTACT_TIMER = "GOTO_CONTACT";
		private const int GOTO_CONTACT_TIMER__INTERVAL = 500;

		protected override void OnDispatchTimerOnce(string sName)
		{
			if (sName == GOTO_CONTACT_TIMER)
			{
				GotoIndexContact(null);
				return;
			}

			Globals.Log.Assert(false, "CardEditorVM.OnDispatchTimerOnce", "1044");
		}
		#endregion
		#region GotoContact

		private string m_sGotoContact;
		/// <summary>
		/// Null and empty count as equal, so clearing an already empty box does nothing. A valid
		/// number starts the one-shot timer; an invalid or empty one stops it, so a jump armed by
		/// an earlier valid entry is dropped.
		/// </summary>
		private void GotoContact_Text_set(string value)
		{
			string s1 = value ?? string.Empty;
			string s2 = m_sGotoContact ?? string.Empty;
			if (s1 == s2) return;

			m_sGotoContact = value;
			OnPropertyChanged("GotoContact_Text");
			OnPropertyChanged("GotoContact_Foreground");

			if (GotoContact_TextAsNumber <= 0)
			{
				StopDispatchTimer(GOTO_CONTACT_TIMER);
			}
			else
			{
				StartDispatchTimerOnce(GOTO_CONTACT_TIMER, GOTO_CONTACT_TIMER__INTERVAL);
			}
		}

		private bool m_bGotoContactFocused;
		/// <summary>
		/// On losing focus, invalid text is reset to the current one-based index; that reset is a
		/// valid number and arms the timer again, which the next check fires at once, and
		/// GotoContact then returns early for the unchanged index.
		/// </summary>
		private void GotoContact_IsFocused_set(bool value)
		{
			if (m_bGotoContactFocused != value)
			{
				m_bGotoContactFocused = value;
				OnPropertyChanged("GotoContact_IsFocused");

				if (!m_bGotoContactFocused)
				{
					if (GotoContact_TextAsNumber == 0)
					{
						GotoContact_Text_set(IsContacts ? (m_index + 1).ToString() : null);
					}
					if (IsDispatcherTimerEnabled(GOTO_CONTACT_TIMER))
					{
						GotoIndexContact(null);
					}
				}
			}
		}
		/// <summary>
		/// Steps by one; GotoContact logs and ignores an index outside the list, which the _Enabled
		/// properties keep the buttons from sending.
		/// </summary>
		private void GotoNextContact(object o)
		{
			this.GotoContact(this.m_index + 1, false);
		}
		private void GotoPrevContact(object o)
		{
			this.GotoContact(this.m_index - 1, false);
		}
		/// <summary>
		/// Runs from the timer, the focus loss or the command, and stops the timer first so it
		/// cannot fire a second jump. A usable number jumps to that contact, converted from
		/// one-based to zero-based; otherwise the box is reset to the current position.
		/// </summary>
		private void GotoIndexContact(object o)
		{
			StopDispatchTimer(GOTO_CONTACT_TIMER);

			int i = GotoContact_TextAsNumber;
			if (i > 0)
			{
				GotoContact(i - 1, false);
			}
			else
			{
				GotoContact_Text_set(IsContacts ? (m_index + 1).ToString() : null);
			}
		}

		/// <summary>
		/// Points every row at the contact at index, rebuilds the filtered list when empties are
		/// hidden, raises the navigation bindings and re-applies sorting. A repeated index returns
		/// early unless force is set; with nothing loaded only the index and box text are reset; an
		/// out-of-range index is logged and changes nothing.
		/// </summary>
		private void GotoContact(int index, bool force = false)
		{
			if (m_index == index && !force) return; //already

			if (!IsContacts)
			{
				m_index = 0;
				m_sGotoContact = null;
			}
			else
			{
				if (index < 0 || index >= ContactsCount)
				{
					Globals.Log.Error("CardEditorVM.GotoContact", "Invalid index");
					return;
				}
				m_index = index;
				// The box text is set directly rather than through the setter, so no timer starts;
				// GotoContact_Text is raised below.
				m_sGotoContact = (m_index + 1).ToString();
				try
				{
					Contact contact = m_contacts.Item(index);

					m_index = index;
					foreach (CPropVM prop in m_propsAll)
					{
						prop.SetContact(contact);
					}
				}
				catch (Exception ex)
				{
					Globals.Log.Error("CardEditorVM.GotoContact", ex);
				}
			}

			// Which rows are empty depends on the contact, so the filtered list must be rebuilt;
			// the full list needs no change.
			if (HideEmptyProps_IsChecked)
			{
				m_propsFiltered = null;
				OnPropertyChanged("Props");
			}

			OnPropertyChanged("ContactsIndex_Of");
			OnPropertyChanged("GotoNextContact_Enabled");
			OnPropertyChanged("GotoPrevContact_Enabled");
			OnPropertyChanged("GotoContact_Text");
			OnPropertyChanged("ContactsIndex");

			// Row values changed in place, so the sort is applied again to order the rows by the
			// new contact's values.
			UpdateSort();
		}
		#endregion

		#region Update_SrcFiles_Text, Update_SrcFiles_ToolTip

		/// <summary>
		/// Joins the source paths with "; " for the one-line box, passing GetDisplayPaths a clone
		/// of the array. Line breaks become spaces, with "\r\n" replaced first so each pair turns
		/// into one space rather than two.
		/// </summary>
		private void Update_SrcFiles_Text()
		{
			string s = ((m_arSrcFiles == null) ? 0 : m_arSrcFiles.Count()) <= 0 ? "" : Globals.GetDisplayPaths((string[])m_arSrcFiles.Clone(), "; ", true, 0, 0);
			//one-line editbox...
			if (s.IndexOf('\n') >= 0 || s.IndexOf('\r') >= 0)
			{
				if (s.IndexOf("\r\n") >= 0)
				{
					s = s.Replace("\r\n", " ");
				}
				if (s.IndexOf('\n') >= 0)
				{
					s = s.Replace('\n', ' ');
				}
				if (s.IndexOf('\r') >= 0)
				{
					s = s.Replace('\r', ' ');
				}
			}
			if (SrcFiles_Text != s)
			{
				SrcFiles_Text = s;
				OnPropertyChanged("SrcFiles_Text");
			}
		}
		/// <summary>
		/// No files give an empty tooltip, one file its full path, and several a newline-separated
		/// list from GetDisplayPaths.
		/// </summary>
		public void Update_SrcFiles_ToolTip()
		{
			int cnt = ((m_arSrcFiles == null) ? 0 : m_arSrcFiles.Count());

			string s = null;

			if (cnt <= 0)
			{
				s = "";
			}
			else if (cnt == 1)
			{
				s = m_arSrcFiles[0];
			}
			else
			{
				s = Globals.GetDisplayPaths((string[])m_arSrcFiles.Clone(), "\n", true, 15, 0);
			}

			if (SrcFiles_ToolTip != s)
			{
				SrcFiles_ToolTip = s;
				OnPropertyChanged("SrcFiles_ToolTip");
			}
		}
		#endregion
        
		#region Properties List

		#region list

		/// <summary>
		/// The numeric order of these keys is the row order: CProps sorts its list with
		/// CmpByPriority, which subtracts key values, so moving an entry here moves its row while
		/// no column sort is active.
		/// </summary>
		public enum EProp
		{
			FormattedName,
			FirstName,
			MiddleName,
			LastName,
			PhoneticFirstName,
			PhoneticLastName,
			PhoneticMiddleName,
			Title,
			Suffix,
			CompanyName,
			JobTitle,
			HasPhoto,
			Department,
			Profession,
			NickName,
			ManagerName,
			AssistantName,
			Spouse,
			Birthday,
			Anniversary,
			InternetFreeBusyAddress,
			Email1,
			Email2,
			Email3,
			BusinessHomePage,
			PersonalHomePage,
			IMAddress,

			BusinessPhone,
			BusinessFax,
			HomePhone,
			HomeFax,
			MobilePhone,
			CarPhone,
			Pager,
			ISDN,
			PrimaryPhone,
			OtherPhone,
			OtherFax,
			AssistantPhone,
			CompanyPhone,
			CallbackPhone,
			RadioPhone,
			TTYTDD,
			Telex,

			//addresses
			BAddressPostOfficeBox,
			BAddressOfficeLocation,
			BAddressStreet,
			BAddressCity,
			BAddressState,
			BAddressPostalCode,
			BAddressCountry,
			HAddressPostOfficeBox,
			HAddressOfficeLocation,
			HAddressStreet,
			HAddressCity,
			HAddressState,
			HAddressPostalCode,
			HAddressCountry,
			OAddressPostOfficeBox,
			OAddressOfficeLocation,
			OAddressStreet,
			OAddressCity,
			OAddressState,
			OAddressPostalCode,
			OAddressCountry,
			//description
			Body,
			Categories,
			Account,
			BillingInformation,
			Children,
			Gender,
			GovernmentIDNumber,
			Hobby,
			Keyword,
			LastModificationTime,
			Location,
			LocationEx,
			MaidenName,
			Mileage,
			NetMeetingAlias,
			NetMeetingServer,
			OrganizationalIDNumber,
			ReferredBy,
			School,
			Sensitivity,
			UID,
			User1,
			User2,
			User3,
			User4,
			YomiCompany,
		}
		public enum EPropType
		{
			Text,
			Date,
			EnumSensitivity, EnumGender, EnumBool,
			URL,
			Binary, //"YES"/""
		}
		/// <summary>
		/// Values are cast to and from EContactSensitivity, so these numbers are what crosses
		/// between the two enums; Default is an alias of Normal, and EEnumGender below follows the
		/// same scheme with EContactGender.
		/// </summary>
		public enum EEnumSensitivity
		{
			Default = Normal,
			Normal = 0, Personal = 1, Private = 2, Confidential = 3
		}
		public enum EEnumGender
		{
			Default = Unspecified,
			Unspecified = 0, Female = 1, Male = 2
		}
		/// <summary>
		/// Describes one row: key, type, display name and read-only flag, all fixed at
		/// construction, plus the text conversions shared by Contact and the rows.
		/// </summary>
		public class CProp
		{
			public EProp Key { get; private set; }
			public EPropType PropType { get; private set; }
			public string DisplayName { get; private set; }
			public bool IsReadOnly { get; private set; }

			public CProp(EProp key, EPropType propertyType, string displayName, bool readOnly = false)
			{
				this.Key = key;
				this.PropType = propertyType;
				this.DisplayName = displayName;
				this.IsReadOnly = readOnly;
			}

			/// <summary>
			/// CmpByName compares display names ignoring case; CmpByPriority orders by key value,
			/// so FirstName (1) sorts before LastName (3).
			/// </summary>
			static public int CmpByName(CProp x, CProp y)
			{
				return string.Compare(x.DisplayName, y.DisplayName, true);
			}
			static public int CmpByPriority(CProp x, CProp y)
			{
				return x.Key - y.Key;
			}
			#region conversion

			static public string Sensitivity2Str(EContactSensitivity e)
			{
				return Sensitivity2Str((EEnumSensitivity)e);
			}
			/// <summary>
			/// A value outside the four names is logged and shown as empty text.
			/// </summary>
			static public string Sensitivity2Str(EEnumSensitivity e)
			{
				string s = "";
				switch (e)
				{
					case EEnumSensitivity.Normal: s = "Normal"; break;
					case EEnumSensitivity.Personal: s = "Personal"; break;
					case EEnumSensitivity.Private: s = "Private"; break;
					case EEnumSensitivity.Confidential: s = "Confidential"; break;
					default:
						Globals.Log.Error("CardEditorVM.Sensitivity2Str", e.ToString());
						break;
				}
				return s;
			}
			static public EEnumSensitivity Str2Sensitivity(string s)
			{
				bool error;
				return Str2Sensitivity(s, out error);
			}
			/// <summary>
			/// Trims and compares ignoring case, so " private " gives Private. Null or blank text
			/// is not an error and gives Normal, as does "Default"; anything else sets error and
			/// returns Normal, which SetValue_ treats as a rejection.
			/// </summary>
			static public EEnumSensitivity Str2Sensitivity(string s, out bool error)
			{
				EEnumSensitivity e = EEnumSensitivity.Normal;
				error = false;
				s = (s ?? "").Trim();
				if (!string.IsNullOrEmpty(s))
				{
					if (string.Compare(s, "Normal", true) == 0)
					{
						e = EEnumSensitivity.Normal;
						error = false;
					}
					else if (string.Compare(s, "Personal", true) == 0)
					{
						e = EEnumSensitivity.Personal;
						error = false;
					}
					else if (string.Compare(s, "Private", true) == 0)
					{
						e = EEnumSensitivity.Private;
						error = false;
					}
					else if (string.Compare(s, "Confidential", true) == 0)
					{
						e = EEnumSensitivity.Confidential;
						error = false;
					}
					else if (string.Compare(s, "Default", true) == 0)
					{
						e = EEnumSensitivity.Normal;
						error = false;
					}
					else
					{
						error = true;
					}
				}
				return e;
			}
			static public string Gender2Str(EContactGender e)
			{
				return Gender2Str((EEnumGender)e);
			}
			static public string Gender2Str(EEnumGender e)
			{
				string s = "";
				switch (e)
				{
					case EEnumGender.Unspecified: s = "Unspecified"; break;
					case EEnumGender.Female: s = "Female"; break;
					case EEnumGender.Male: s = "Male"; break;
					default:
						Globals.Log.Error("CardEditorVM.Gender2Str", e.ToString());
						break;
				}
				return s;
			}
			static public EEnumGender Str2Gender(string s)
			{
				bool error;
				return Str2Gender(s, out error);
			}
			/// <summary>
			/// Same rules as Str2Sensitivity: blank or "Default" gives Unspecified without error,
			/// and unknown text sets error.
			/// </summary>
			static public EEnumGender Str2Gender(string s, out bool error)
			{
				EEnumGender e = EEnumGender.Unspecified;
				error = false;
				s = (s ?? "").Trim();
				if (!string.IsNullOrEmpty(s))
				{
					if (string.Compare(s, "Unspecified", true) == 0)
					{
						e = EEnumGender.Unspecified;
						error = false;
					}
					else if (string.Compare(s, "Female", true) == 0)
					{
						e = EEnumGender.Female;
						error = false;
					}
					else if (string.Compare(s, "Male", true) == 0)
					{
						e = EEnumGender.Male;
						error = false;
					}
					else if (string.Compare(s, "Default", true) == 0)
					{
						e = EEnumGender.Unspecified;
						error = false;
					}
					else
					{
						error = true;
					}
				}
				return e;
			}

			/// <summary>
			/// Both the default DateTime and the fixed value in dt1 count as no date and give null;
			/// other values show only the date in the current culture's short format.
			/// </summary>
			static public string Date2Str(DateTime dt)
			{
				DateTime dt0 = new DateTime();
				DateTime dt1 = new DateTime(1899, 12, 30);
				if (dt == dt0 || dt == dt1) return null;
				return dt.ToShortDateString();
			}
			/// <summary>
			/// Blank text gives DateTime(0) without error, which Date2Str shows as empty;
			/// unparsable text sets error and returns DateTime.MinValue from TryParse; parsed
			/// values lose their time of day. Parsing follows the current culture.
			/// </summary>
			static public DateTime Str2Date(string s, out bool error)
			{
				DateTime dt = new DateTime(0);

				if (string.IsNullOrWhiteSpace(s))
				{
					error = false;
				}
				else if (!DateTime.TryParse(s, out dt))
				{
					error = true;
				}
				else
				{
					dt = dt.Date;
					error = false;
				}

				return dt;
			}
			#endregion
		}
		[SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Reviewed.")]
		public class CPropVM : ViewModelEx
		{
			private const string MODULENAME = "CardEditorVM.СPropVM";

			public CProp Prop { get; private set; }

			/// <summary>
			/// Rows start without a contact, and SetContact has to run before ValueAsText can be
			/// edited. Enum rows get a tooltip listing the accepted names, date rows an empty one,
			/// and other rows none.
			/// </summary>
			public CPropVM(CardEditorVM owner, CProp prop)
			{
				this.Owner = owner;
				this.Prop = prop;
				m_sValue = null;
				m_contact = null;
				// tooltip
				if (prop.PropType == EPropType.EnumSensitivity)
				{
					ToolTip = "Normal\nPersonal\nPrivate\nConfidential";
				}
				else if (prop.PropType == EPropType.EnumGender)
				{
					ToolTip = "Unspecified\nFemale\nMale";
				}
				else if (prop.PropType == EPropType.Date)
				{
					ToolTip = "";
				}
			}
			/// <summary>
			/// The Notes row (Body) gets a height of 110 against 36 for every other row;
			/// IsMultiLine, scrolling and wrapping follow the same key check.
			/// </summary>
			public int EditorHeight
			{
				get
				{
					int cyTextBox = 36;
					int cyMemoBox = 110;
					if (Prop.Key == CardEditorVM.EProp.Body)
						return cyMemoBox;
					else
						return cyTextBox;
				}
			}
			#region binded properties

			public string Name
			{
				get
				{
					return Prop.DisplayName;
				}
			}
			/// <summary>
			/// Setting goes through ChangeValue, which may replace the text with the stored form.
			/// </summary>
			public string ValueAsText
			{
				get
				{
					return m_sValue;
				}
				set
				{
					ChangeValue(value);
				}
			}
			public string ToolTip { get; private set; }
			public bool IsReadOnly
			{
				get
				{
					return Prop.IsReadOnly;
				}
			}
			public bool IsEditable
			{
				get
				{
					return !Prop.IsReadOnly;
				}
			}

			public bool IsMultiLine
			{
				get
				{
					return Prop.Key == CardEditorVM.EProp.Body;
				}
			}
			public ScrollBarVisibility VScrollVisibility
			{
				get
				{
					return IsMultiLine ? ScrollBarVisibility.Visible : ScrollBarVisibility.Hidden;
				}
			}
			public TextWrapping TextWrapping
			{
				get
				{
					return IsMultiLine ? TextWrapping.Wrap : TextWrapping.NoWrap;
				}
			}
			#endregion
			#region view properties

			[SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.")]
			private Contact m_contact;
			/// <summary>
			/// Last text shown for this row; it can differ from the typed text after a conversion
			/// or rejection in ChangeValue.
			/// </summary>
			private string m_sValue;

			private CardEditorVM Owner { get; set; }
			/// <summary>
			/// Reads the value for this row's key from the new contact and raises ValueAsText, the
			/// property named by COL_PROP_VALUE_HEADER_BINDED2.
			/// </summary>
			internal void SetContact(Contact contact)
			{
				m_contact = contact;
				m_sValue = m_contact.GetValue(Prop.Key);
				OnPropertyChanged(CardEditorVM.COL_PROP_VALUE_HEADER_BINDED2);
				UpdateToolTip();
			}
			private void UpdateToolTip()
			{
			}
			/// <summary>
			/// In free mode the limits window is queued on the dispatcher to open later, but the
			/// edit still goes through. The typed text is stored and raised first; if SetValue
			/// rejects it, the stored value is read back and raised through
			/// OnPropertyChangedDelayed. On success it is read back too: typing "female" for Gender
			/// stores Female and the box shows "Female".
			/// </summary>
			private void ChangeValue(string value)
			{
				if (Globals.Lib4Team.GetRest() != 0)
				{
					System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
						{
							new FreeLimitsWnd(EFreeLimitsWnd.CardEditor) { Owner = CardEditorWnd.Instance }.ShowDialog();
						}));
				}

				m_sValue = value;
				OnPropertyChanged(CardEditorVM.COL_PROP_VALUE_HEADER_BINDED2);
				if (!m_contact.SetValue(Prop.Key, m_sValue)) //error
				{
					m_sValue = m_contact.GetValue(Prop.Key);
					OnPropertyChangedDelayed(CardEditorVM.COL_PROP_VALUE_HEADER_BINDED2, 1);
					return;
				}
				//check for conversion
				string s = m_contact.GetValue(Prop.Key);
				if (m_sValue == s)
				{
					OnPropertyChanged(CardEditorVM.COL_PROP_VALUE_HEADER_BINDED2);
				}
				else
				{
					m_sValue = s;
					OnPropertyChangedDelayed(CardEditorVM.COL_PROP_VALUE_HEADER_BINDED2, 1);
				}

				UpdateToolTip();
			}
			#endregion
		}

		#endregion

		/// <summary>
		/// Shared catalogue of rows: a list ordered by key value and a dictionary by key.
		/// Item(EProp) throws for a key that is not listed, while Find returns null.
		/// </summary>
		[SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed.")]
		public class CProps
		{
			// singleton
			public static CProps Instance { get; private set; } = new CProps();

			private List<CProp> items;
			private Dictionary<EProp, CProp> map;

			public int Count
			{
				get
				{
					return this.items.Count;
				}
			}
			public CProp Item(int i)
			{
				return this.items[i];
			}
			public CProp Item(EProp key)
			{
				return this.map[key];
			}
			public CProp Find(EProp key)
			{
				CProp value;
				if (!this.map.TryGetValue(key, out value)) return null;
				return value;
			}
			private CProps()
			{
				// do with no itermediary variable - bool required, since the other
				// variant produces Warning - Unreachable code detected
				bool isReadOnly = true;
				// Entries are grouped here by topic, but the Sort below reorders them by EProp
				// value, so this order is not the order the editor shows. Only Last Modification
				// Time, UID and Photo pass isReadOnly.
				this.items = new List<CProp>();
				// name
				this.items.Add(new CProp(EProp.FirstName,            EPropType.Text,          "First Name", false));
				this.items.Add(new CProp(EProp.MiddleName,           EPropType.Text,          "Middle Name", false));
				this.items.Add(new CProp(EProp.LastName,             EPropType.Text,          "Last Name", false));
				this.items.Add(new CProp(EProp.Title,                EPropType.Text,          "Title", false));
				this.items.Add(new CProp(EProp.Suffix,               EPropType.Text,          "Suffix", false));
				this.items.Add(new CProp(EProp.FormattedName,        EPropType.Text,          "Full Name", false));
				this.items.Add(new CProp(EProp.PhoneticFirstName,    EPropType.Text,          "Phonetic First Name", false));
				this.items.Add(new CProp(EProp.PhoneticMiddleName,   EPropType.Text,          "Phonetic Middle Name", false));
				this.items.Add(new CProp(EProp.PhoneticLastName,     EPropType.Text,          "Phonetic Last Name", false));
				this.items.Add(new CProp(EProp.NickName,             EPropType.Text,          "Nick Name", false));
				this.items.Add(new CProp(EProp.MaidenName,           EPropType.Text,          "Maiden Name", false));
				// work
				this.items.Add(new CProp(EProp.Profession,           EPropType.Text,          "Profession", false));
				this.items.Add(new CProp(EProp.CompanyName,          EPropType.Text,          "Company Name", false));
				this.items.Add(new CProp(EProp.Department,           EPropType.Text,          "Department", false));
				this.items.Add(new CProp(EProp.JobTitle,             EPropType.Text,          "Job Title", false));
				// misc
				this.items.Add(new CProp(EProp.Body,                 EPropType.Text,          "Notes", false));
				this.items.Add(new CProp(EProp.Birthday,             EPropType.Date,          "Birthday", false));
				this.items.Add(new CProp(EProp.Categories,           EPropType.Text,          "Categories", false));
				this.items.Add(new CProp(EProp.NetMeetingServer,     EPropType.Text,          "NetMeeting Server", false));
				this.items.Add(new CProp(EProp.NetMeetingAlias,      EPropType.Text,          "NetMeeting Alias", false));
				this.items.Add(new CProp(EProp.InternetFreeBusyAddress, EPropType.Text,       "Internet Free Busy Address", false));
				this.items.Add(new CProp(EProp.LastModificationTime, EPropType.Date,          "Last Modification Time", isReadOnly));
				this.items.Add(new CProp(EProp.User1,                EPropType.Text,          "User1", false));
				this.items.Add(new CProp(EProp.User2,                EPropType.Text,          "User2", false));
				this.items.Add(new CProp(EProp.User3,                EPropType.Text,          "User3", false));
				this.items.Add(new CProp(EProp.User4,                EPropType.Text,          "User4", false));
				this.items.Add(new CProp(EProp.Sensitivity,          EPropType.EnumSensitivity, "Sensitivity", false));
				this.items.Add(new CProp(EProp.Gender,               EPropType.EnumGender,    "Gender", false));
				this.items.Add(new CProp(EProp.UID,                  EPropType.Text,          "UID", isReadOnly));
				// addresses: business
				this.items.Add(new CProp(EProp.BAddressPostOfficeBox, EPropType.Text,         "Business Address Post Office Box", false));
				this.items.Add(new CProp(EProp.BAddressOfficeLocation, EPropType.Text,        "Business Address Office Location", false));
				this.items.Add(new CProp(EProp.BAddressStreet,       EPropType.Text,          "Business Address Street", false));
				this.items.Add(new CProp(EProp.BAddressCity,         EPropType.Text,          "Business Address City", false));
				this.items.Add(new CProp(EProp.BAddressState,        EPropType.Text,          "Business Address State", false));
				this.items.Add(new CProp(EProp.BAddressPostalCode,   EPropType.Text,          "Business Address Postal Code", false));
				this.items.Add(new CProp(EProp.BAddressCountry,      EPropType.Text,          "Business Address Country", false));
				// addresses: home
				this.items.Add(new CProp(EProp.HAddressPostOfficeBox, EPropType.Text,         "Home Address Post Office Box", false));
				this.items.Add(new CProp(EProp.HAddressOfficeLocation, EPropType.Text,        "Home Address Office Location", false));
				this.items.Add(new CProp(EProp.HAddressStreet,       EPropType.Text,          "Home Address Street", false));
				this.items.Add(new CProp(EProp.HAddressCity,         EPropType.Text,          "Home Address City", false));
				this.items.Add(new CProp(EProp.HAddressState,        EPropType.Text,          "Home Address State", false));
				this.items.Add(new CProp(EProp.HAddressPostalCode,   EPropType.Text,          "Home Address Postal Code", false));
				this.items.Add(new CProp(EProp.HAddressCountry,      EPropType.Text,          "Home Address Country", false));
				// addresses: other
				this.items.Add(new CProp(EProp.OAddressPostOfficeBox, EPropType.Text,         "Other Address Post Office Box", false));
				this.items.Add(new CProp(EProp.OAddressOfficeLocation, EPropType.Text,        "Other Address Office Location", false));
				this.items.Add(new CProp(EProp.OAddressStreet,       EPropType.Text,          "Other Address Street", false));
				this.items.Add(new CProp(EProp.OAddressCity,         EPropType.Text,          "Other Address City", false));
				this.items.Add(new CProp(EProp.OAddressState,        EPropType.Text,          "Other Address State", false));
				this.items.Add(new CProp(EProp.OAddressPostalCode,   EPropType.Text,          "Other Address PostalCode", false));
				this.items.Add(new CProp(EProp.OAddressCountry,      EPropType.Text,          "Other Address Country", false));
				// email
				this.items.Add(new CProp(EProp.Email1,               EPropType.Text,          "Email1", false));
				this.items.Add(new CProp(EProp.Email2,               EPropType.Text,          "Email2", false));
				this.items.Add(new CProp(EProp.Email3,               EPropType.Text,          "Email3", false));
				// phone
				this.items.Add(new CProp(EProp.BusinessPhone,        EPropType.Text,          "Business Phone", false));
				this.items.Add(new CProp(EProp.BusinessFax,          EPropType.Text,          "Business Fax", false));
				this.items.Add(new CProp(EProp.HomePhone,            EPropType.Text,          "Home Phone", false));
				this.items.Add(new CProp(EProp.HomeFax,              EPropType.Text,          "Home Fax", false));
				this.items.Add(new CProp(EProp.MobilePhone,          EPropType.Text,          "Mobile Phone", false));
				this.items.Add(new CProp(EProp.CarPhone,             EPropType.Text,          "Car Phone", false));
				this.items.Add(new CProp(EProp.Pager,                EPropType.Text,          "Pager", false));
				this.items.Add(new CProp(EProp.ISDN,                 EPropType.Text,          "ISDN", false));
				this.items.Add(new CProp(EProp.PrimaryPhone,         EPropType.Text,          "Primary Phone", false));
				this.items.Add(new CProp(EProp.OtherPhone,           EPropType.Text,          "Other Phone", false));
				this.items.Add(new CProp(EProp.OtherFax,             EPropType.Text,          "Other Fax", false));
				this.items.Add(new CProp(EProp.AssistantPhone,       EPropType.Text,          "Assistant Phone", false));
				this.items.Add(new CProp(EProp.CompanyPhone,         EPropType.Text,          "Company Phone", false));
				this.items.Add(new CProp(EProp.CallbackPhone,        EPropType.Text,          "Callback Phone", false));
				this.items.Add(new CProp(EProp.RadioPhone,           EPropType.Text,          "Radio Phone", false));
				this.items.Add(new CProp(EProp.TTYTDD,               EPropType.Text,          "TTYTDD", false));
				this.items.Add(new CProp(EProp.Telex,                EPropType.Text,          "Telex", false));
				// related names
				this.items.Add(new CProp(EProp.ManagerName,          EPropType.Text,          "Manager Name", false));
				this.items.Add(new CProp(EProp.AssistantName,        EPropType.Text,          "Assistant Name", false));
				this.items.Add(new CProp(EProp.Spouse,               EPropType.Text,          "Spouse", false));
				this.items.Add(new CProp(EProp.Children,             EPropType.Text,          "Children", false));
				this.items.Add(new CProp(EProp.ReferredBy,           EPropType.Text,          "Referred By", false));
				// web
				this.items.Add(new CProp(EProp.BusinessHomePage,     EPropType.URL,           "Business Home Page", false));
				this.items.Add(new CProp(EProp.PersonalHomePage,     EPropType.URL,           "Personal Home Page", false));
				this.items.Add(new CProp(EProp.IMAddress,            EPropType.Text,          "IM Address", false));
				// other
				this.items.Add(new CProp(EProp.Anniversary,          EPropType.Date,          "Anniversary", false));
				this.items.Add(new CProp(EProp.HasPhoto,             EPropType.Binary,        "Photo", isReadOnly));
				this.items.Add(new CProp(EProp.Hobby,                EPropType.Text,          "Hobby", false));
				this.items.Add(new CProp(EProp.Account,              EPropType.Text,          "Account", false));
				this.items.Add(new CProp(EProp.BillingInformation,   EPropType.Text,          "Billing Information", false));
				this.items.Add(new CProp(EProp.GovernmentIDNumber,   EPropType.Text,          "Government ID Number", false));
				this.items.Add(new CProp(EProp.Keyword,              EPropType.Text,          "Keyword", false));
				this.items.Add(new CProp(EProp.Location,             EPropType.Text,          "Location", false));
				this.items.Add(new CProp(EProp.LocationEx,           EPropType.Text,          "LocationEx", false));
				this.items.Add(new CProp(EProp.Mileage,              EPropType.Text,          "Mileage", false));
				this.items.Add(new CProp(EProp.OrganizationalIDNumber, EPropType.Text,        "Organizational ID Number", false));
				this.items.Add(new CProp(EProp.School,               EPropType.Text,          "School", false));
				this.items.Add(new CProp(EProp.YomiCompany,          EPropType.Text,          "Yomi Company", false));

				// The dictionary is filled after sorting; for a repeated key the later entry would
				// win.
				this.items.Sort(CProp.CmpByPriority);

				this.map = new Dictionary<EProp, CProp>();
				foreach (CProp p in this.items)
				{
					this.map[p.Key] = p;
				}
			}
		}
		#endregion

		#region properties sorting

		/// <summary>
		/// Property names on CPropVM, used both as sort paths and as change-notification names;
		/// renaming Name or ValueAsText means changing these too.
		/// </summary>
		public const string COL_PROP_NAME_HEADER_BINDED2 = "Name";
		public const string COL_PROP_VALUE_HEADER_BINDED2 = "ValueAsText";

		[Flags]
		private enum EPropsFilter
		{
			None = 0,
			HideEmpties = (1 << 0)
		}
		/// <summary>
		/// Starts from Globals.Options.CardEditor_HideEmpties, which the checkbox setter writes
		/// back.
		/// </summary>
		private EPropsFilter m_propsFilter = Globals.Options.CardEditor_HideEmpties ?
			EPropsFilter.HideEmpties :
			EPropsFilter.None;

		// Held as object, so that the view model's type also loads where PresentationFramework is missing.
		private object m_oPropsSource;
		private CollectionViewSource PropsSource { get { return (CollectionViewSource)m_oPropsSource; } set { m_oPropsSource = value; } }
		private ObservableCollection<CPropVM> m_propsAll;
		/// <summary>
		/// Rows of the current contact with empties removed; null means GetProps must rebuild it,
		/// which GotoContact and the checkbox setter trigger.
		/// </summary>
		private ObservableCollection<CPropVM> m_propsFiltered;
		private CardEditorFlags m_eFlags;

		/// <summary>
		/// With no filter, or with nothing loaded, the full list is returned. Otherwise the
		/// filtered list is built once for the contact at m_index and reused until it is nulled; on
		/// any exception the full list is returned.
		/// </summary>
		private ObservableCollection<CPropVM> GetProps()
		{
			try
			{
				if (m_propsFilter == EPropsFilter.None) 
					return m_propsAll;

				if (m_propsAll == null || m_propsAll.Count == 0 ||
					m_contacts == null || m_contacts.Count == 0)
				{
					return m_propsAll;
				}

				if (m_propsFiltered == null)
				{
					bool hideEmpties = ((m_propsFilter & EPropsFilter.HideEmpties) == EPropsFilter.HideEmpties);
					Contact contact = m_contacts.Item(m_index);

					m_propsFiltered = new ObservableCollection<CPropVM>();

					foreach (CPropVM propVM in m_propsAll)
					{
						if (!hideEmpties || !contact.IsPropEmpty(propVM.Prop.Key))
							m_propsFiltered.Add(propVM);
					}
				}

				return m_propsFiltered;
			}
			catch (Exception ex)
			{
				Globals.Log.Error("CardEditorVM.GetProps", ex);
				return m_propsAll;
			}
		}
		#endregion
		#region sorting headers

		private string m_sSortingProp;
		private Nullable<ListSortDirection> m_peSortingDirection;

		/// <summary>
		/// Off the sort column the up mark is Hidden, which keeps its layout space, and the down
		/// mark Collapsed, so the header keeps one arrow's width. On the sort column only the arrow
		/// for the current direction is Visible.
		/// </summary>
		private Visibility GetSortMarkVisibility(string sProp, bool bUp)
		{
			if (!m_peSortingDirection.HasValue || m_sSortingProp != sProp)
			{
				return bUp ? Visibility.Hidden : Visibility.Collapsed;
			}
			else
			{
				if (m_peSortingDirection.Value != (bUp ? ListSortDirection.Ascending : ListSortDirection.Descending))
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}
		/// <summary>
		/// Each click on a column header cycles it: a new column or no sort gives ascending,
		/// ascending gives descending, and descending clears sorting. Sorting by value adds the
		/// name as a second key, so rows with equal values, such as many empty ones, are ordered by
		/// name.
		/// </summary>
		public void Sort(string sSortingProp)
		{
			Nullable<ListSortDirection> peNewSortingDirection = null;

			if (!m_peSortingDirection.HasValue ||
				(m_sSortingProp != sSortingProp))
			{
				peNewSortingDirection = ListSortDirection.Ascending;
			}
			else if (!m_peSortingDirection.HasValue)
			{
				peNewSortingDirection = ListSortDirection.Ascending;
			}
			else if (m_peSortingDirection.Value == ListSortDirection.Ascending)
			{
				peNewSortingDirection = ListSortDirection.Descending;
			}
			else
			{
				peNewSortingDirection = null;
			}

			// Clearing forgets the direction but keeps m_sSortingProp; GetSortMarkVisibility then
			// treats both columns as unsorted because the direction is null.
			if (!peNewSortingDirection.HasValue)
			{
				//clear sorting
				if (m_peSortingDirection.HasValue)
				{
					m_peSortingDirection = null;
					PropsSource.SortDescriptions.Clear();
				}
			}
			else if (m_sSortingProp != sSortingProp ||
				!m_peSortingDirection.HasValue ||
				m_peSortingDirection.Value != peNewSortingDirection.Value)
			{
				PropsSource.SortDescriptions.Clear();
				PropsSource.SortDescriptions.Add(new SortDescription(sSortingProp, peNewSortingDirection.Value));
				if (sSortingProp == COL_PROP_VALUE_HEADER_BINDED2)
				{
					PropsSource.SortDescriptions.Add(new SortDescription(COL_PROP_NAME_HEADER_BINDED2, peNewSortingDirection.Value));
				}
				m_sSortingProp = sSortingProp;
				m_peSortingDirection = peNewSortingDirection;
			}

			OnPropertyChanged("colPropName_SortUpVis");
			OnPropertyChanged("colPropName_SortDnVis");
			OnPropertyChanged("colPropValue_SortUpVis");
			OnPropertyChanged("colPropValue_SortDnVis");
		}
		/// <summary>
		/// Rebuilds the current sort descriptions, which makes the view sort again after row values
		/// changed in place; does nothing while no sort is active.
		/// </summary>
		private void UpdateSort()
		{
			if (m_peSortingDirection.HasValue &&
				!string.IsNullOrEmpty(m_sSortingProp))
			{
				PropsSource.SortDescriptions.Clear();
				PropsSource.SortDescriptions.Add(new SortDescription(m_sSortingProp, m_peSortingDirection.Value));
				if (m_sSortingProp == COL_PROP_VALUE_HEADER_BINDED2)
				{
					PropsSource.SortDescriptions.Add(new SortDescription(COL_PROP_NAME_HEADER_BINDED2, m_peSortingDirection.Value));
				}
			}
		}
		#endregion
    }
}
