/*
 * Loads localized texts from INI-style language files and applies them to WinForms forms. Init
 * checks the [version] section, then reads the main section, whose "globals" and "forms" lists
 * name subsections; ReadSection loads each one into a dictionary with lowercased keys. A sibling
 * file whose extension ends in '_' can then override single entries. The indexer and GetFormText
 * look texts up and expand escapes and placeholders. LocalizeForm walks a form's control tree,
 * setting texts and geometry, and can dump the form's current state to a file. InitEx chooses the
 * file by language id from a directory. Done resets all loaded state, and Init must succeed before
 * lookups return anything but the id they were given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace JaldaRel.IO
{
	/// <summary>
	/// One instance holds one loaded language file. Each public lookup turns any failure into a log
	/// entry and returns the requested id or leaves the control as it was, so callers never see an
	/// exception.
	/// </summary>
	public class Lang
	{
		private const string MODULENAME = "Lang";
		/// <summary>
		/// GetAvailableLangs searches the directory once for each extension, using "*" plus the
		/// extension as the pattern.
		/// </summary>
		private static readonly string[] LANG_EXTS = { ".lng", ".ini" };
		/// <summary>
		/// Either character starts a comment. It can open a whole line or follow a section header.
		/// Inside a value it cuts the rest of the line, unless it lies between quotes.
		/// </summary>
		private const string STR_COMMENTS=";'";
		/// <summary>
		/// Compared case-sensitively with the [version] signature entry, both by Init and by
		/// GetAvailableLangs.
		/// </summary>
		private const string STR_SIGNATURE = "4Team.LangIniFile";
		private const string VERSION_SECTION="version";
		private const string VERSION_SIGNATURE="signature";
		private const string VERSION_LANG_ID="langid";
		private const string VERSION_LANG_NAME="lang";
		/// <summary>
		/// This and the following entry names are read from the main section passed to Init. Their
		/// values are comma-separated subsection names.
		/// </summary>
		private const string ENTRY_GLOBALS="globals";
		private const string ENTRY_FORMS="forms";
		private const string ENTRY_DUMP_FORMS = "dumpforms";
		private const string ENTRY_FORMAT = "format";

		/// <summary>
		/// One entry of GetAvailableLangs. sNameExt holds only the file name with its extension;
		/// InitEx joins it to the directory.
		/// </summary>
		public class TLang
		{
			public TLang(string sLangID_, string sLangName_, string sNameExt_)
			{
				sLangID = sLangID_;
				sLangName = sLangName_;
				sNameExt = sNameExt_;
			}

			public string sLangID;
			public string sLangName;
			public string sNameExt;
		}

		/// <summary>
		/// Flat map from lowercased text id to text, merged from every globals subsection. It stays
		/// null until Init succeeds, and while it is null the indexer returns the id unchanged.
		/// </summary>
		Dictionary<string, string> m_mapGlobals;
		/// <summary>
		/// Lowercased form name (the subsection suffix) mapped to that form's own lowercased
		/// key-to-text map.
		/// </summary>
		Dictionary<string, Dictionary<string, string>> m_mapmapForms;
		string m_filename;
		string m_langID;
		string m_langName;
		string m_MainSection;
		/// <summary>
		/// File write time taken at Init. LocalizeForm compares it with the current one to reload a
		/// file that was edited.
		/// </summary>
		DateTime m_dtLMT;
		/// <summary>
		/// Chooses between printf-style and string.Format placeholders. Done does not reset it, so
		/// it keeps the last value Init set.
		/// </summary>
		EFormat m_eFormat;
		EDumpForm m_eDumpForms;
		char[] m_arComments;
		/// <summary>
		/// Static, so the instance constructed last decides the log used by all instances and by
		/// the static helpers.
		/// </summary>
		static Log m_log = null;

		/// <summary>
		/// Values 1 to 3 can come from the "dumpforms" entry. dumpAll adds type comments, bounds,
		/// AutoSize and ClientSize. dumpTexts writes every text, empty ones included.
		/// dumpNotEmptyTexts leaves out empty texts.
		/// </summary>
		public enum EDumpForm
		{
			dumpNull = 0,
			dumpAll = 1,
			dumpTexts = 2,
			dumpNotEmptyTexts = 3
		}

		enum EFormat {cpp, net, Default=cpp}

		public Lang(Log log)
		{
			m_log = log;
		}

		/// <summary>
		/// Builds a debug-mode fallback log the first time one is needed and none was supplied. The
		/// static helpers, which have no instance, rely on this.
		/// </summary>
		static Log Log
		{
			get
			{
				if( m_log == null )
				{
					m_log = new Log(
						Assembly.GetExecutingAssembly().Location,
						@"ExampleVendor",
						@"Unknown",
						null,
						Log.EMode.Debug,
						false,
						Log.ELogHeader.None);
				}

				return m_log;
			}
		}

		/// <summary>
		/// When set, every text returned or applied is wrapped in '!' marks; for example, "OK"
		/// becomes "!OK!".
		/// </summary>
		public bool DebugTexts 
		{ 
			get; 
			set; 
		}

		/// <summary>
		/// Looks up the id in lowercase. A missing id raises KeyNotFoundException, which is caught
		/// and logged, and the id itself is returned. The upper-bound test is true only for an
		/// empty args array, and then only the escapes are expanded. Otherwise the "cpp" format
		/// uses sprintf1, and "net" expands escapes before string.Format. For example, "{0} files"
		/// with 3 gives "3 files".
		/// </summary>
		public string this[string sLID, params object[] args]
		{
			get
			{
				if (m_mapGlobals == null) return sLID;

				try
				{
					string s = m_mapGlobals[sLID.ToLower()];
					if (args.GetUpperBound(0) < args.GetLowerBound(0))
					{
						s = sprintf2(s);
					}
					else if (m_eFormat == EFormat.cpp)
					{
						s = sprintf1(s, args);
					}
					else
					{
						Log.Assert(m_eFormat == EFormat.net, MODULENAME, "106");
						s = string.Format(sprintf2(s), args);
					}

					if (DebugTexts)
					{
						s = @"!" + s + @"!";
					}

					return s;
				}
				catch (Exception ex)
				{
					Log.Error(@"Lang.[]", ex, sLID);
					return sLID;
				}
			}
		}

		/// <summary>
		/// Works like the indexer, but looks the id up only inside the named form section. An empty
		/// section name, no loaded forms or an unknown section each return sLID after logging.
		/// </summary>
		public string GetFormText(string sSection, string sLID, params object[] args)
		{
			Dictionary<string, string> mapSection=null;

			if( string.IsNullOrEmpty(sSection) )
			{
				Log.Assert(false, "Lang.GetFormText", "sSection");
				return sLID;
			}

			if( m_mapmapForms == null )
			{
				Log.Assert(false, "Lang.GetFormText", "m_mapmapForms");
				return sLID;
			}

			m_mapmapForms.TryGetValue(sSection.ToLower(), out mapSection);

			if( mapSection == null )
			{
				Log.ErrorFormat("Lang.GetFormText", 0, "No section({0}) in lang file", sSection);
				return sLID;
			}

			try
			{
				string s = mapSection[sLID.ToLower()];
				if (args.GetUpperBound(0) < args.GetLowerBound(0))
				{
					s = sprintf2(s);
				}
				else if (m_eFormat == EFormat.cpp)
				{
					s = sprintf1(s, args);
				}
				else
				{
					Log.Assert(m_eFormat == EFormat.net, MODULENAME, "106");
					s = string.Format(sprintf2(s), args);
				}

				if (DebugTexts)
				{
					s = @"!" + s + @"!";
				}

				return s;
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.[]", ex, sLID);
				return sLID;
			}
		}

		public string Filename { get { return m_filename; } }
		public string LangID { get { return m_langID; } }
		public string LangName { get { return m_langName; } }

		/// <summary>
		/// Returns the object to its unloaded state. Init calls it first and again on an exception,
		/// so a failed Init never leaves partial or stale tables behind.
		/// </summary>
		void Done()
		{
			m_mapGlobals = null;
			m_mapmapForms = null;
			m_filename = @"";
			m_langID = @"";
			m_langName = @"";
			m_MainSection = @"";
			m_dtLMT = DateTime.MinValue;
			m_eDumpForms = EDumpForm.dumpNull;

			m_arComments = STR_COMMENTS.ToCharArray();
		}

		/// <summary>
		/// Steps, in order: check [version]; read the main section and its format, globals, forms
		/// and dumpforms entries; load every listed subsection; commit the fields; merge an
		/// override file if one is present. A missing section, a wrong signature or a bad list item
		/// returns false.
		/// </summary>
		public bool Init(string sFilename, string sMainSection)
		{
			bool bRes = false;
			Dictionary<string, string> mapGlobals = null;
			Dictionary<string, Dictionary<string, string>> mapmapForms = null;

			Dictionary<string, string> mapTemp;
			string sVersionSignature = @"";
			string sVersionLangId = @"";
			string sVersionLangName = @"";
			string sFormat = @"";

			string sGlobals;
			string sForms;
			string[] arTemp;
			string sSection;

			try
			{
				// Clearing first means any early return false below leaves the instance empty. The
				// indexer then returns ids again instead of texts from an earlier file.
				Done();

				// проверим наличие [version]
				mapTemp = ReadSection(sFilename, VERSION_SECTION);
				if (mapTemp == null)
				{
					Log.Error(@"Lang.Init", 0, @"file """ + sFilename + @""" has no version section");
					return false;
				}
				if (mapTemp.ContainsKey(VERSION_SIGNATURE)) sVersionSignature = mapTemp[VERSION_SIGNATURE];
				if (mapTemp.ContainsKey(VERSION_LANG_ID)) sVersionLangId = mapTemp[VERSION_LANG_ID];
				if (mapTemp.ContainsKey(VERSION_LANG_NAME)) sVersionLangName = mapTemp[VERSION_LANG_NAME];

				// The signature must match exactly, and the lang id and lang name must both be
				// non-empty.
				if ((string.Compare(sVersionSignature, STR_SIGNATURE) != 0) ||
					(sVersionLangId.Length == 0) ||
					(sVersionLangName.Length == 0))
				{
					Log.Error(@"Lang.Init", 0, string.Format("file \"{0}\" has no(or wrong) signature or lang or langid in [version] section", sFilename));
					return false;
				}

				mapTemp = ReadSection(sFilename, sMainSection);
				if (mapTemp == null)
				{
					Log.Error(@"Lang.Init", 0, string.Format("file \"{0}\" has no [{1}] section", sFilename, sMainSection));
					return false;
				}

				// A missing or unknown format value is only logged. Loading continues with the cpp
				// style.
				sFormat = mapTemp.ContainsKey(ENTRY_FORMAT) ? mapTemp[ENTRY_FORMAT] : @"";
				if (string.IsNullOrEmpty(sFormat))
				{
					Log.Error(@"Lang.Init", 0, string.Format(@"file ""{0}"" has no [{1}].{2}", sFilename, sMainSection, ENTRY_FORMAT));
					m_eFormat = EFormat.cpp;
				}
				else if (string.Compare(sFormat, "cpp", true) == 0) m_eFormat = EFormat.cpp;
				else if (string.Compare(sFormat, "net", true) == 0) m_eFormat = EFormat.net;
				else
				{
					Log.Error(@"Lang.Init", 0, string.Format(@"file ""{0}"" has invalid [{1}].{2} = {3}", sFilename, sMainSection, ENTRY_FORMAT, sFormat));
					m_eFormat = EFormat.cpp;
				}

				// An empty globals list is only logged. Init goes on with an empty table, so every
				// indexer lookup falls back to its id.
				sGlobals = mapTemp.ContainsKey(ENTRY_GLOBALS) ? mapTemp[ENTRY_GLOBALS] : @"";
				if (sGlobals.Length == 0)
				{
					Log.Error(@"Lang.Init", 0, string.Format(@"file ""{0}"" has no (or empty) [{1}].texts", sFilename, sMainSection));
				}
				sForms = mapTemp.ContainsKey(ENTRY_FORMS) ? mapTemp[ENTRY_FORMS] : @"";
				m_eDumpForms = EDumpForm.dumpNull;
				// The dumpforms value reuses sFormat. Only the integers 1, 2 and 3 switch dumping
				// on; any other value leaves dumpNull without a message.
				sFormat = mapTemp.ContainsKey(ENTRY_DUMP_FORMS) ? mapTemp[ENTRY_DUMP_FORMS] : @"";
				if (sFormat.Length > 0)
				{
					int n;
					if (int.TryParse(sFormat, out n))
					{
						if (n == 1 || n == 2 || n == 3)
						{
							m_eDumpForms = (EDumpForm)n;
							Log.Warning(@"Lang.Init", @"The forms will be dumped when they will appear");
						}
					}
				}

				// Every globals subsection is read into this one dictionary. ReadSection logs and
				// skips a key that is already present, so on a clash the subsection listed first
				// wins. For example, "common, errors" reads [main.common] and then [main.errors].
				mapGlobals = new Dictionary<string, string>();
				if (sGlobals.Length > 0)
				{
					arTemp = sGlobals.Split(@",".ToCharArray());
					for (int i = arTemp.GetLowerBound(0); i <= arTemp.GetUpperBound(0); i++)
					{
						sSection = arTemp[i].Trim();
						// An empty item, such as "a,,b" or a trailing comma, fails the whole Init.
						if (sSection.Length == 0)
						{
							Log.Error(@"Lang.Init", 0, string.Format(@"file ""{0}"" has error in [{1}].texts", sFilename, sMainSection));
							return false;
						}

						// The subsection's name is the main section, a dot and the list item.
						// ReadSection matches it without regard to case.
						if (!ReadSection(sFilename, sMainSection + @"." + sSection, mapGlobals))
						{
							Log.Error(@"Lang.Init", 0, string.Format(@"Error readig section [{0}] in file ""{1}""", sMainSection + @"." + sSection, sFilename));
							return false;
						}
					}
				}

				// Each form gets its own dictionary. A form named twice in the list makes
				// Dictionary.Add throw; the catch below then clears everything and returns false.
				mapmapForms = new Dictionary<string, Dictionary<string, string>>();
				if (sForms.Length > 0)
				{
					arTemp = sForms.Split(@",".ToCharArray());
					for (int i = arTemp.GetLowerBound(0); i <= arTemp.GetUpperBound(0); i++)
					{
						sSection = arTemp[i].Trim();
						if (sSection.Length == 0)
						{
							Log.Error(@"Lang.Init", 0, string.Format(@"file ""{0}"" has error in [{1}].forms", sFilename, sMainSection));
							return false;
						}

						mapTemp = ReadSection(sFilename, sMainSection + @"." + sSection);
						if (mapTemp == null)
						{
							Log.Error(@"Lang.Init", 0, string.Format(@"Error readig section [{0}] in file //{1}//", sMainSection + @"." + sSection, sFilename));
							return false;
						}

						mapmapForms.Add(sSection.ToLower(), mapTemp);
					}
				}

				// OK. Теперь нужно сформировать таблицу lid->text
				m_mapGlobals = mapGlobals;
				m_mapmapForms = mapmapForms;
				m_filename = sFilename;
				m_langID = sVersionLangId;
				m_langName = sVersionLangName;
				m_MainSection = sMainSection;
				m_dtLMT = GetLMT(m_filename);
				bRes = true;

				// Определим наличие файла переопределения расширенным ресурсом
				// Пример: fmain.exe основной ресурс, fmain.exe_ переопределенный
				Lang langPlus = null;
				// The override file has the same directory and name, with '_' added to the
				// extension; for example, "ru.lng" becomes "ru.lng_". The path is joined with a
				// backslash. It is skipped when the extension already ends in '_', which stops the
				// override's own Init from looking for "ru.lng__".
				string sExt = Path.GetExtension(sFilename);
				if (!string.IsNullOrEmpty(sExt) )
				{
					if (sExt[sExt.Length - 1] != '_')
					{
						sExt = Path.GetDirectoryName(sFilename) + @"\" + Path.GetFileNameWithoutExtension(sFilename) + sExt + '_';

						if (File.Exists(sExt))
						{
							// The override goes through a full, recursive Init with the same main
							// section. If it fails or declares a different lang id, it is dropped
							// and the base file stays as loaded.
							langPlus = new Lang(Log);
							if (!langPlus.Init(sExt, sMainSection)) langPlus = null;
							if (langPlus != null && string.Compare(LangID, langPlus.LangID) != 0)
							{
								Log.Error(@"Lang.Init", 0, @"LangPlus.LangID(" + langPlus.LangID + @") != LangID(" + LangID + @")");
								langPlus = null;
							}

						}
					}
				}

				// Если есть [-] замещаем все точно равные переменные из [+]
				if (langPlus != null)
				{
					// Each override global either replaces the base entry with the same lowercased
					// key or is added as a new one.
					foreach (KeyValuePair<string, string> kvpInsert in langPlus.m_mapGlobals)
					{
						if (m_mapGlobals.ContainsKey(kvpInsert.Key)) m_mapGlobals.Remove(kvpInsert.Key);
						m_mapGlobals.Add(kvpInsert.Key, kvpInsert.Value);
					}

					// Пробегаем по словарям форм
					foreach (KeyValuePair<string, Dictionary<string, string>> kvpExtSect in langPlus.m_mapmapForms)
					{
						// Если словаря формы расширенного ресурса нет в оригинале добавляем его целиком
						if ( !m_mapmapForms.ContainsKey(kvpExtSect.Key))
						{
							// The override's dictionary object is taken over as it is. langPlus is
							// discarded after this method, so nothing else holds it.
							m_mapmapForms.Add(kvpExtSect.Key, kvpExtSect.Value);
						}
						// иначе
						else
						{
							// получаем словарь формы
							Dictionary<string, string> dctSect = m_mapmapForms[kvpExtSect.Key];
							// и перебираем переменные формы
							foreach (KeyValuePair<string, string> kvpExtVar in kvpExtSect.Value)
							{
								// Only keys that match exactly are replaced. Keys in the base form
								// that the override does not name stay as they were.
								if (dctSect.ContainsKey(kvpExtVar.Key)) dctSect.Remove(kvpExtVar.Key);
								dctSect.Add(kvpExtVar.Key, kvpExtVar.Value);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.Init", ex);
				Done();
			}

			return bRes;
		}

		/// <summary>
		/// Resolves which file to load from oOptions and writes the choice back. A missing lang id
		/// becomes "EN". If no file name is stored, the directory is searched. If a name is stored
		/// but it fails to load or holds another language, it is remembered as failed and the loop
		/// runs once more. That second pass takes the search branch, which always returns, so there
		/// are at most two passes.
		/// </summary>
		public bool InitEx(string sDir, string sMainSection, Options oOptions)
		{
			// sFailedLangFileName - имя файла, который выбран для локализации, но не подходит как ресурс. Например, нет секции.
			string sFailedLangFileName = null;
			string sLangID = null;
			string sLangFilename = null;

			try
			{
				bool bError = false;

				sLangID = oOptions.LangID;
				// по умолчанию используем английский
				if (string.IsNullOrEmpty(sLangID))
				{
					sLangID = @"EN";
					oOptions.LangID = sLangID;
					sLangFilename = @"";
				}

				sLangFilename = oOptions.LangFilename;

				do
				{
					bError = false;

					if (string.IsNullOrEmpty(sLangFilename))
					{
						// GetAvailableLangs returns null when it finds nothing. The empty list
						// stands in, so the loop just ends without a match. The first match in
						// sorted file order wins, and the id comparison is case-sensitive.
						foreach (TLang lang in GetAvailableLangs(sDir, sFailedLangFileName) ?? new List<TLang>())
						{
							if (lang.sLangID == sLangID)
							{
								sLangFilename = lang.sNameExt;
								break;
							}
						}

						if (string.IsNullOrEmpty(sLangFilename))
						{
							Log.Error(@"Lang.InitEx", 0, @"Cant find lang file by langID = " + sLangID);
							return false;
						}


						// If the chosen file fails, InitEx returns false at once; no other file is
						// tried.
						if (!Init(sDir + @"\" + sLangFilename, sMainSection))
						{
							sLangFilename = @"";
							return false;
						}

						// Stores the bare file name, so a later call uses the else branch and its
						// retry logic.
						oOptions.LangFilename = sLangFilename;
					}
					else
					{
						// иначе надо отловить ошибки чтения файла. возможны несколько причин
						// во-первых, файл может быть бракованным
						// еще одна : может исчезнуть из-за действий пользователя или тотального рефакторинга (тм).
						// кроме того, после обновлений файл appdir\lang.current может быть пустым
						// стоит проверить, возможно - ошибка чтения - именно вследствии этого, и в случае положительного
						// ответа не очищать данные (так проще), а попытаться использовать любой из доступных языков
						if (!Init(sDir + @"\" + sLangFilename, sMainSection))
						{
							// The failed file is excluded from the search on the next pass, so
							// another file with the same lang id can be picked.
							sFailedLangFileName = sLangFilename;
							sLangFilename = @"";
							bError = true;
						}
						else if (string.Compare(LangID, sLangID, true) != 0)
						{
							sFailedLangFileName = sLangFilename;
							sLangFilename = @"";
							Done();	// Necessary to reset m_mapGlobals = null and clear m_filename
							bError = true;
						}
					}
				}
				while (bError);

				return true;
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.InitEx", ex);
				return false;
			}
		}

		// получить список доступных языков
		public static List<TLang> GetAvailableLangs(string sDir)
		{
			return GetAvailableLangs(sDir, null);
		}
		/// <summary>
		/// Lists the language files in sDir that carry a valid [version] section, sorted by full
		/// path. It returns null rather than an empty list when there are none, or when directory
		/// access throws.
		/// </summary>
		public static List<TLang> GetAvailableLangs(string sDir, string sIgnoreNameExt)
		{
			List<string> arFiles = new List<string>();
			List<TLang> arLangs = new List<TLang>();
			try
			{
				for (int i = 0; i < LANG_EXTS.GetLength(0); i++)
				{
					string[] ar = Directory.GetFiles(sDir, @"*" + LANG_EXTS[i]);
					if (ar != null && ar.GetLength(0) != 0)
					{
						arFiles.AddRange(ar);
					}
				}

				if (arFiles.Count == 0) return null;

				// Sorting keeps the result order, and so InitEx's first match, stable across runs.
				arFiles.Sort();

				foreach (string sFilename in arFiles)
				{
					string sExt = Path.GetExtension(sFilename);
					String sNameExt = Path.GetFileName(sFilename);
					Dictionary<string, string> mapTemp = null;
					string sVersionSignature = null;
					string sVersionLangId = null;
					string sVersionLangName = null;

					// Override files whose extension ends in '_' are never listed as languages of
					// their own. On Windows a three-character extension pattern such as "*.lng"
					// also matches ".lng_", so such files do reach this loop.
					if (sExt.Length > 0 && sExt[sExt.Length - 1] == '_') continue;
					// Skips the one file equal to sIgnoreNameExt, ignoring case. A null or empty
					// value skips nothing.
					if (!(string.IsNullOrEmpty(sIgnoreNameExt) || (string.Compare(sIgnoreNameExt, sNameExt, true) != 0)))
					{
						continue;
					}

					mapTemp = ReadSection(sFilename, VERSION_SECTION);
					if (mapTemp == null)
					{
						Log.Error(@"Lang.GetAvailableLangs", 0, string.Format(@"file ""{0}"" has no version section", sFilename));
						continue;
					}
					if (mapTemp.ContainsKey(VERSION_SIGNATURE)) sVersionSignature = mapTemp[VERSION_SIGNATURE];
					if (mapTemp.ContainsKey(VERSION_LANG_ID)) sVersionLangId = mapTemp[VERSION_LANG_ID];
					if (mapTemp.ContainsKey(VERSION_LANG_NAME)) sVersionLangName = mapTemp[VERSION_LANG_NAME];

					// Applies the same checks as Init. A file that fails them is logged and left
					// out, without stopping the scan.
					if (string.IsNullOrEmpty(sVersionSignature) ||
						(string.Compare(sVersionSignature, STR_SIGNATURE) != 0) ||
						string.IsNullOrEmpty(sVersionLangId) ||
						string.IsNullOrEmpty(sVersionLangName))
					{
						Log.Error(@"Lang.GetAvailableLangs", 0, string.Format(@"file ""{0}"" has no(or wrong) signature or lang or langid in [version] section", sFilename));
						continue;
					}

					arLangs.Add(new TLang(sVersionLangId, sVersionLangName, sNameExt));
				}
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.GetAvailableLangs", ex);
			}

			return (arLangs.Count == 0) ? null : arLangs;
		}




		/// <summary>
		/// Returns the section's entries, or null when the section is absent or reading failed. An
		/// empty section gives an empty map, not null.
		/// </summary>
		static Dictionary<string, string> ReadSection(string sFilename, string sFindSection)
		{
			Dictionary<string, string> mapSection = new Dictionary<string, string>();
			return ReadSection(sFilename, sFindSection, mapSection) ? mapSection : null;
		}
		/// <summary>
		/// Reopens and scans the file from the start on every call. It takes the first header that
		/// matches sFindSection, ignoring case, and adds its name=value lines to map until the next
		/// header. A malformed header found before that point aborts with false. Bad entry lines
		/// are logged and skipped.
		/// </summary>
		static bool ReadSection(string sFilename, string sFindSection, Dictionary<string, string> map)
		{
			bool bRes = false;
			StreamReader sr = null;

			try
			{
				bool bFound = false;
				int nLineCount = 0;

				// StreamReader detects a byte order mark, so the UTF-16 files DumpForm writes for
				// .ini extensions read back correctly.
				sr = new StreamReader(sFilename);
				while (!sr.EndOfStream)
				{
					string str = sr.ReadLine();
					str = str.Trim();
					nLineCount++;

					if (str.Length == 0 || STR_COMMENTS.IndexOf(str[0]) != -1) continue;

					if (str[0] == '[')
					{
						// имя секции
						int nIndex = str.IndexOf(']');
						if (nIndex == -1)
						{
							Log.Error(@"Lang.ReadSection", 0, string.Format(@"symbol ""]"" is absent, line = {0}, file = ""{1}""", nLineCount, sFilename));
							return false;
						}

						// The section name is the text between '[' and the first ']', trimmed.
						string sTmp = str.Substring(1, nIndex - 1).Trim();

						if (sTmp.Length == 0)
						{
							Log.Error(@"Lang.ReadSection", 0, string.Format(@"empty section name, line - {0}, file = ""{1}""", nLineCount, sFilename));
							return false;
						}

						// After ']' only a comment may follow; anything else makes the whole read
						// fail.
						str = str.Substring(nIndex + 1).Trim();
						if ((str.Length > 0) && (STR_COMMENTS.IndexOf(str[0]) == -1))
						{
							Log.Error(@"Lang.ReadSection", 0, string.Format(@"""{0}"" is not the comment, line - {1}, file = ""{2}""", str, nLineCount, sFilename));
							return false;
						}

						// Any header reached after the target section ends the read. A second
						// section with the same name later in the file is never read.
						if (bFound) break;

						if (String.Compare(sTmp, sFindSection, true) == 0)
						{
							bFound = true;
						}
					}
					else
					{
						if (bFound)
						{
							// Читаем имена констант и их значения
							int nIndex = str.IndexOf('=');

							if (nIndex == -1)
							{
								Log.Error(@"Lang.ReadSection", 0, string.Format(@"symbol ""="" is absent, line = {0}, file = ""{1}""", nLineCount, sFilename));
								continue;
							}

							string sName = str.Substring(0, nIndex).Trim();

							string sValue = str.Substring(nIndex + 1).Trim();

							if (sName.Length == 0)
							{
								Log.Error(@"Lang.ReadSection", 0, string.Format(@"Const's name does not exist, line - {0}, file = ""{1}""", nLineCount, sFilename));
								continue;
							}

							// The comment is removed before unquoting. For example, `"Save; now" ;
							// tip` becomes `"Save; now"` and then Save; now.
							sValue = RemoveComment(sValue).Trim();

							if (sValue.Length == 0)
							{
								Log.Error(@"Lang.ReadSection", 0, string.Format(@"Const's value does not exist, line - {0}, file = ""{1}""", nLineCount, sFilename));
								continue;
							}

							string sErr;
							if (!UnQuoteString(ref sValue, out sErr))
							{
								Log.Error(@"Lang.ReadSection", 0, string.Format(@"Syntactic error - ""{0}"", line - {1}, file = ""{2}""", sErr, nLineCount, sFilename));
								continue;
							}

							// Keys are stored in lowercase. Every lookup in this class lowercases
							// its key as well, which makes ids case-insensitive.
							sName = sName.ToLower();

							if (map.ContainsKey(sName))
							{
								Log.Error(@"Lang.ReadSection", 0, string.Format(@"declaration of constant ""{0}"" repeats in a line {1} of ""{2}"" file", sName, nLineCount, sFilename));
								continue;
							}

							// Формирование карты секции
							map.Add(sName, sValue);
						}
					}
				}

				// True only when the header was found, even if every entry line was skipped. A
				// missing file throws, and the catch turns that into false.
				if (bFound) bRes = true;
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.ReadSection", ex, sFilename);
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}

			return bRes;
		}

		public EDumpForm DumpFormMode { get { return m_eDumpForms; } set { m_eDumpForms = value; } }

		/// <summary>
		/// Writes the form's current texts, and with dumpAll its layout too, to "&lt;form
		/// name&gt;&lt;lang file extension&gt;" in the log directory, replacing any existing file.
		/// The header and key paths match what LocalizeForm reads, so the output can be used as a
		/// language section. Files get UTF-16 for .ini and .ini_, and UTF-8 otherwise.
		/// </summary>
		private void DumpForm(Form frm, EDumpForm nDump)
		{
			StreamWriter sw = null;
			Encoding enc = null;
			String sOutputFilename = null;
			String sExt = null;

			if (nDump == EDumpForm.dumpNull) return;

			try
			{
				sExt = Path.GetExtension(m_filename);

				String sOutputDir = Log.Directory;
				sOutputFilename = frm.Name + sExt;

				String sDump = Path.Combine(sOutputDir, sOutputFilename);
				enc = sExt != null && (string.Compare(sExt, ".ini", true) == 0 || string.Compare(sExt, ".ini_", true) == 0) ? Encoding.Unicode : Encoding.UTF8;
				sw = new StreamWriter(sDump, false, enc);

				List<string> lines = new List<string>();

				sw.WriteLine(@"[" + m_MainSection + @"." + frm.Name + @"]");

				// Text всегда там
				string sText = EncodeText(frm.Text);
				// dumpNotEmptyTexts leaves out an empty caption; the other modes write it as "".
				if (sText.Length > 0 || nDump != EDumpForm.dumpNotEmptyTexts)
				{
					lines.Add(@".Text =""" + sText + @"""");
				}

				if (nDump == EDumpForm.dumpAll)
				{
					// Uses the same Width=..,Height=.. syntax that the .clientsize branch of
					// LocalizeForm parses.
					lines.Add(@".ClientSize =""" + @"Width=" + frm.ClientSize.Width.ToString() + @",Height=" + frm.ClientSize.Height.ToString() + @"""");
				}

				// получим отсортированный но визуальному порядку набор контролов для дампа
				SortedList<string, Control> lstSortedControls = DumpForm_SortControls(frm.Controls);

				// пройдемся по ним и заполним строки
				foreach (KeyValuePair<string, Control> kvp in lstSortedControls)
				{
					DumpForm_DumpControl(lines, "", kvp.Value, nDump);
				}

				//  запишем строки
				DumpForm_WriteLines(sw, lines);
			}
			catch (Exception ex)
			{
				Log.Error("Lang.PROCNAME", ex);
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}
		}

		// формирует и возвращает список контролов для дампа
		private SortedList<string, Control> DumpForm_SortControls(Control.ControlCollection colControls)
		{
			SortedList<string, Control> lstControls = new SortedList<string, Control>();

			int n = 0;
			foreach (Control ctl in colControls)
			{
				string sSortKey = ctl.Top.ToString().PadLeft(5, '0') + '.' + ctl.Left.ToString().PadLeft(5, '0') + '.' + n.ToString().PadLeft(3);
				if (ctl is LangControl) sSortKey = "Z" + sSortKey;
				lstControls.Add(sSortKey, ctl);
				n++;
			}
			return lstControls;
		}

		/// <summary>
		/// Extends the dotted control path, for example "panel1.button1". For a LangControl it
		/// writes every entry from GetDictionary and does not descend into its children. Other
		/// controls get their text and, with dumpAll, Bounds and AutoSize, and then their children
		/// in on-screen order.
		/// </summary>
		private void DumpForm_DumpControl(List<string> lines, string sPrefix, Control ctl, EDumpForm nDump)
		{
			sPrefix = sPrefix + (sPrefix.Length > 0 ? "." : "") + ctl.Name;

			if (nDump == EDumpForm.dumpAll)
			{
				lines.Add(";");
				lines.Add(";" + ctl.GetType().ToString());
			}

			LangControl lc = ctl as LangControl;
			if (lc != null)
			{
				// добавление данных от интерфейсного контрола

				Dictionary<string, string> map = lc.GetDictionary();
				foreach (string s in map.Keys)
				{
					lines.Add(sPrefix + "." + s + "=\"" + EncodeText(map[s]) + "\"");
				}
			}
			else
			{
				string sText = EncodeText(ctl.Text);
				if (sText.Length > 0 || nDump != EDumpForm.dumpNotEmptyTexts)
				{
					lines.Add(sPrefix + "=\"" + sText + "\"");
				}

				if (nDump == EDumpForm.dumpAll)
				{
					lines.Add(sPrefix + ".Bounds=\"" + "Left=" + ctl.Left.ToString() + ",Top=" + ctl.Top.ToString() + ",Width=" + ctl.Width.ToString() + ",Height=" + ctl.Height.ToString() + @"""");
					// AutoSize is written only when true, so the value is always "1".
					if (ctl.AutoSize) lines.Add(sPrefix + ".AutoSize=" + (ctl.AutoSize ? "1" : "0"));
				}
			}

			// для интерфейсных контролов больше не идем, работа только с верхним предком (контрактом)
			if (lc == null)
			{
				// получим отсортированный но визуальному порядку набор контролов для дампа
				SortedList<string, Control> lstSortedControls = DumpForm_SortControls(ctl.Controls);

				// пройдемся по ним и заполним строки
				foreach (KeyValuePair<string, Control> kvp in lstSortedControls)
				{
					DumpForm_DumpControl(lines, sPrefix, kvp.Value, nDump);
				}
			}
		}

		/// <summary>
		/// Pads each line's text before its first '=' to a shared width. For example, "a=1" and
		/// "abc=2" become "a   =1" and "abc =2". Lines without '=', such as the ";" comment lines,
		/// and lines that start with '=' are written unchanged.
		/// </summary>
		private void DumpForm_WriteLines(StreamWriter sw, List<string> lines)
		{
			if (lines.Count == 0) return;

			int[] n = new int[lines.Count];
			int iMax = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				n[i] = lines[i].IndexOf('=');
				if (iMax < n[i]) iMax = n[i];
			}
			iMax++;

			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				if ((n[i] > 0) && (n[i] < iMax))
				{
					line = line.Substring(0, n[i]).PadRight(iMax) + line.Substring(n[i]);
				}
				sw.WriteLine(line);

			}
		}

		/// <summary>
		/// Reverses sprintf2's escapes and UnQuoteString's quote doubling. Backslashes are doubled
		/// first, so the ones added later are not doubled again. CRLF is handled before LF, so a
		/// CRLF becomes a single \n, which sprintf2 turns back into CRLF. For example, C:\a, a line
		/// break and "x" becomes C:\\a\n""x"".
		/// </summary>
		private string EncodeText(string sText)
		{
			sText = sText.Replace(@"\", @"\\");
			sText = sText.Replace("\r\n", @"\n");
			sText = sText.Replace("\n", @"\n");
			sText = sText.Replace("\t", @"\t");
			sText = sText.Replace(@"""", @"""""");

			return sText;
		}

		/// <summary>
		/// Reloads the file first if its write time has changed. MinValue means the time could not
		/// be read, and then no reload happens. A form without a section is logged and handled with
		/// an empty map, so its controls stay as they are but the dump still runs.
		/// </summary>
		public void LocalizeForm(Form oFrm)
		{
			string sFormName = @"";
			string sKey = @"";

			// Проверим обновлен ли lng-файл (вдруг в нем редактируют)
			DateTime dtLMT = GetLMT(m_filename);
			if (dtLMT != m_dtLMT && dtLMT != DateTime.MinValue)
			{
				Log.Warning(@"Lang.LocalizeForm", sprintf1(@"last modification time of file '%s' was changed, reloading file...", m_filename));
				Init(m_filename, m_MainSection);
			}

			try
			{
				// 1. Установка параметров основной формы
				sFormName = oFrm.Name;

				Dictionary<string, string> map;
				if (!m_mapmapForms.TryGetValue(sFormName.ToLower(), out map))
				{
					Log.ErrorFormat("Lang.LocalizeForm", 0, "No section({0}) in lang file", sFormName);
					map = new Dictionary<string, string>();
				}

				// 1.1 .text
				string sValue;
				sKey = ".text";
				if (map.TryGetValue(sKey, out sValue))
				{
					sValue = sprintf2(sValue);
					if (DebugTexts)
					{
						sValue = @"!" + sValue + @"!";
					}
					oFrm.Text = sValue;
				}

				// 1.2 .clientsize
				sKey = ".clientsize";
				if (map.TryGetValue(sKey, out sValue))
				{
					// A comma list of name=value pairs. width and height set the size; dwidth and
					// dheight add to it. For example, "dWidth=40,Height=300" on a 400x250 form
					// gives 440x300. The first bad item stops processing, and items already
					// applied stay applied.
					string[] arValues = sValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					bool blnError = (arValues.GetLength(0) == 0);
					for (int i = 0; i <= arValues.GetUpperBound(0); i++)
					{
						string[] arVar = arValues[i].Split(new char[] { '=' });
						if (arVar.GetLength(0) != 2)
						{
							blnError = true;
							break;
						}
						string sVar = arVar[0].Trim().ToLower();
						string sWhat = arVar[1].Trim();

						int nWhat = 0;
						if (!int.TryParse(sWhat, out nWhat))
						{
							blnError = true;
							break;
						}

						switch (sVar)
						{
							case "width":
								oFrm.ClientSize = new Size(nWhat, oFrm.ClientSize.Height);
								break;
							case "height":
								oFrm.ClientSize = new Size(oFrm.ClientSize.Width, nWhat);
								break;
							case "dwidth":
								oFrm.ClientSize = new Size(oFrm.ClientSize.Width + nWhat, oFrm.ClientSize.Height);
								break;
							case "dheight":
								oFrm.ClientSize = new Size(oFrm.ClientSize.Width, oFrm.ClientSize.Height + nWhat);
								break;
							default:
								blnError = true;
								break;
						}

						if (blnError) break;
					}
					if (blnError)
					{
						Log.Error("Lang.LocalizeForm", "Invalid value in [" + sFormName + "] -> " + sKey);
					}


				}

				// 2. Установка параметров контролов, содержащихся в форме
				foreach (Control child in oFrm.Controls)
				{
					// sKey is the parent path passed to LocalizeFormControl and starts empty for
					// top-level controls. Afterwards it holds the last key tried, which the catch
					// puts into the log.
					sKey = @"";
					LocalizeFormControl(child, map, sFormName, ref sKey);
				}

				if (m_eDumpForms != EDumpForm.dumpNull)
				{
					DumpForm(oFrm, m_eDumpForms);
				}
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.LocalizeForm", ex, @"[" + sFormName + @"] -> " + sKey);
			}
		}

		/// <summary>
		/// The key path is the parent's path, a dot and the lowercased control name. sKey is passed
		/// by reference, so after a call it holds the last key looked up, for error reports. Keys
		/// are applied in a fixed order: text, then left, dleft, top, dtop, width, dwidth, height
		/// and dheight, then bounds, then autosize.
		/// </summary>
		public void LocalizeFormControl(Control ctl, Dictionary<string, string> map, string sSectionName, ref string sKey)
		{
			// sSectionName - имя секции для выдачи человеку с понятными подсказками: где проблема
			string sBaseKey = (sKey.Length == 0 ? "" : sKey + '.') + ctl.Name.ToLower();

			string sValue;
			int nValue;

			// для интерфейсных контролов берем все из них, обработка на этом закончена
			LangControl lc = ctl as LangControl;
			// Each key of the control's dictionary is looked up as "<path>.<key>", and any value
			// found is written back into that dictionary. The keys are copied to an array first,
			// so the dictionary can be written without modifying a collection that is being
			// enumerated. Children of such controls are not visited.
			if (lc != null)
			{
				Dictionary<string, string> map_ = lc.GetDictionary();
				if (map_.Count > 0)
				{
					string[] arKeys = new string[map_.Count];
					int n = 0;
					foreach (string sPartKey in map_.Keys)
					{
						arKeys[n] = sPartKey;
						n++;
					}

					foreach (string sPartKey in arKeys)
					{
						sKey = sBaseKey + '.' + sPartKey.ToLower();
						if (map.TryGetValue(sKey, out sValue))
						{
							sValue = sprintf2(sValue);
							if (DebugTexts)
							{
								sValue = @"!" + sValue + @"!";
							}
							map_[sPartKey] = sValue;
						}
					}
				}
				return;
			}

			//2.1 Установка текста контрола
			// Прямое указание текста контрола в идентификаторе (или интерфейсный)
			sKey = sBaseKey;
			// A bare path key takes precedence. The ".text" form is tried only when the bare key
			// is missing.
			if (map.TryGetValue(sKey, out sValue))
			{
				sValue = sprintf2(sValue);
				if (DebugTexts)
				{
					sValue = @"!" + sValue + @"!";
				}
				ctl.Text = sValue;
			}
			else
			{
				// а в этом раннем формате варианте тоже присутствует, но как всегда вместе с метой .TEXT
				sKey = sBaseKey + ".text";
				if (map.TryGetValue(sKey, out sValue))
				{
					sValue = sprintf2(sValue);
					if (DebugTexts)
					{
						sValue = @"!" + sValue + @"!";
					}
					ctl.Text = sValue;
				}
			}

			// 2.2. .left
			sKey = sBaseKey + ".left";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Left = nValue;
				}
			}

			// 2.3 .dleft
			sKey = sBaseKey + ".dleft";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Left += nValue;
				}
			}

			// 2.4 .top
			sKey = sBaseKey + ".top";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Top = nValue;
				}
			}

			// 2.5 .dtop
			sKey = sBaseKey + ".dtop";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Top += nValue;
				}
			}

			// 2.6 .width
			sKey = sBaseKey + ".width";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Width = nValue;
				}
			}

			// 2.7 .dwidth
			sKey = sBaseKey + ".dwidth";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Width += nValue;
				}
			}

			// 2.8 .height
			sKey = sBaseKey + ".height";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Height = nValue;
				}
			}

			// 2.9 .dheight
			sKey = sBaseKey + ".dheight";

			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					ctl.Height += nValue;
				}
			}

			// 3. .bounds
			sKey = sBaseKey + ".bounds";
			// Applied after the single keys, so its items win. Items run in the order written, and
			// one bad item stops the rest.
			if (map.TryGetValue(sKey, out sValue))
			{
				string[] arValues = sValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				bool blnError = (arValues.GetLength(0) == 0);
				for (int i = 0; i <= arValues.GetUpperBound(0); i++)
				{
					string[] arVar = arValues[i].Split(new char[] { '=' });
					if (arVar.GetLength(0) != 2)
					{
						blnError = true;
						break;
					}
					string sVar = arVar[0].Trim().ToLower();
					string sWhat = arVar[1].Trim();

					int nWhat = 0;
					if (!int.TryParse(sWhat, out nWhat))
					{
						blnError = true;
						break;
					}

					switch (sVar)
					{
						case "left":
							ctl.Left = nWhat;
							break;
						case "dleft":
							ctl.Left += nWhat;
							break;
						case "top":
							ctl.Top = nWhat;
							break;
						case "dtop":
							ctl.Top += nWhat;
							break;
						case "width":
							ctl.Width = nWhat;
							break;
						case "dwidth":
							ctl.Width += nWhat;
							break;
						case "height":
							ctl.Height = nWhat;
							break;
						case "dheight":
							ctl.Height += nWhat;
							break;
						default:
							blnError = true;
							break;
					}

					if (blnError) break;
				}
				if (blnError)
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
			}

			// AutoSize
			sKey = sBaseKey + ".autosize";
			if (map.TryGetValue(sKey, out sValue))
			{
				if (!int.TryParse(sValue, out nValue))
				{
					Log.Error("Lang.LocalizeFormControl", "Invalid value in [" + sSectionName + "] -> " + sKey);
				}
				else
				{
					// Any non-zero integer turns AutoSize on, and 0 turns it off.
					ctl.AutoSize = nValue != 0;
				}
			}

			// Each child is resolved under this control's path; for example, button1 inside panel1
			// reads "panel1.button1".
			foreach (Control child in ctl.Controls)
			{
				sKey = sBaseKey;
				LocalizeFormControl(child, map, sSectionName, ref sKey);
			}
		}

		/// <summary>
		/// Returns the text before the first comment character that lies outside a pair of double
		/// quotes. It walks the comment and quote positions together, toggling bInQuotes each time
		/// a comment character lies past the current quote. For example, in `"a;b" ;c` the first
		/// ';' is inside quotes, so the result is `"a;b" `.
		/// </summary>
		static private String RemoveComment(string sString)
		{
			char[] arComments = STR_COMMENTS.ToCharArray();

			int i, i1;
			bool bInQuotes = false;
			i = sString.IndexOfAny(arComments, 0);
			i1 = sString.IndexOf('"');
			for (; ; )
			{
				if (i1 == -1)
				{
					if (i != -1)
					{
						return sString.Substring(0, i);
					}
					return sString;
				}

				for (; ; )
				{
					if (i == -1) return sString;
					if (i > i1)
					{
						bInQuotes = !bInQuotes;
						break;
					}
					if (!bInQuotes) return sString.Substring(0, i);
					i = sString.IndexOfAny(arComments, i + 1);
				}

				i1 = sString.IndexOf('"', i1 + 1);
			}
		}

		/// <summary>
		/// The value must start and end with '"'. Inner quotes must come in doubled pairs, which
		/// collapse to one. For example, `"say ""hi"""` becomes say "hi", while `"a"b"` is
		/// rejected.
		/// </summary>
		static private bool UnQuoteString(ref /*in out*/ string s, out string sErr)
		{
			sErr = @"";

			if (s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"')
			{
				sErr = @"The string should be in quotes";
				return false;
			}

			s = s.Substring(1, s.Length - 2);

			// если кавычки - не литералы, то должно быть четное количество кавычек
			int i = s.IndexOf('"', 0);
			if (i != -1)
			{
				do
				{
					if (i + 1 >= s.Length || s[i + 1] != '"')
					{
						sErr = @"quoted string has unary quotes";
						return false;
					}
					i = s.IndexOf('"', i + 2);
				}
				while (i != -1);

				// если все кавычки вдвоем(и ничего больше), удаляем одну
				s = s.Replace("\"\"", "\"");
			}

			return true;
		}

		/// <summary>
		/// Expands escapes first, then replaces %s with a string argument, %d with an int argument
		/// and %% with %, ignoring case. The %d argument must be a boxed int; another numeric type
		/// throws. An unknown specifier is logged and both characters are dropped, and a lone
		/// trailing '%' is kept. Any exception, such as having too few arguments, returns the input
		/// exactly as given, without escape expansion. Example: "%s: %d, 100%%" with ("List", 3)
		/// gives "List: 3, 100%".
		/// </summary>
		static private String sprintf1(string strFormat, params object[] args)
		{
			string str1 = strFormat;

			int iCurrentArg = args.GetLowerBound(0);
			strFormat = sprintf2(strFormat);
			try
			{
				string sRes = @"";
				int nIndex = 0;
				int i;
				do
				{
					i = strFormat.IndexOf('%', nIndex);
					if (i == -1 || i == strFormat.Length - 1)
					{
						sRes += strFormat.Substring(nIndex);
					}
					else
					{
						sRes += strFormat.Substring(nIndex, i - nIndex);
						char ch = strFormat[i + 1];
						switch (char.ToLower(ch))
						{
							case '%':
								sRes += @"%";
								break;
							case 's':	// string arg
								sRes += (string)args[iCurrentArg];
								iCurrentArg++;
								break;
							case 'd':	// integer arg
								sRes += ((int)args[iCurrentArg]).ToString();
								iCurrentArg++;
								break;
							default:
								Log.Error(@"Lang.sprintf1", 0, @"Invalid format specificator(" + ch.ToString() + @")", str1);
								break;
						}
					}
					// This skips over the '%' and its specifier; when no '%' was found, the loop
					// condition ends it.
					nIndex = i + 2;
				}
				while (i != -1 && nIndex < strFormat.Length);

				str1 = sRes;
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.sprintf1", ex, strFormat + "\r\n" + iCurrentArg.ToString());
			}

			return str1;
		}

		/// <summary>
		/// Replaces \\ with \, \n with CRLF, \t with a tab and \" with a quote, ignoring case.
		/// Unknown escapes are logged and kept. A lone trailing backslash is left alone.
		/// </summary>
		static private String sprintf2(string strFormat)
		{
			string str1 = strFormat;

			try
			{
				int n1 = str1.IndexOf('\\');
				while (n1 != -1 && n1 + 1 < str1.Length)
				{
					char ch = str1[n1 + 1];
					string str2;
					switch (char.ToLower(ch))
					{
						case '\\':
							str2 = @"\";
							break;
						case 'n':
							str2 = "\r\n";
							break;
						case 't':
							str2 = "\t";
							break;
						case '"':
							str2 = "\"";
							break;
						default:
							Log.Error(@"Lang.sprintf2", 0, @"Invalid format specificator '\" + ch.ToString() + @"'", strFormat);
							str2 = @"\" + ch.ToString();
							break;
					}
					str1 = str1.Substring(0, n1) + str2 + str1.Substring(n1 + 2);
					// The search resumes after the inserted text, so a backslash that was just
					// produced is not read again. For example, `a\\n` becomes a literal `a\n`, not
					// a line break.
					n1 = str1.IndexOf('\\', n1 + str2.Length);
				}
			}
			catch (Exception ex)
			{
				Log.Error(@"Lang.sprintf2", ex, strFormat);
			}

			return str1;
		}

		/// <summary>
		/// Gives MinValue when the time cannot be read. LocalizeForm treats that value as "do not
		/// reload".
		/// </summary>
		static private DateTime GetLMT(String sFilename)
		{
			try
			{
				return new FileInfo(sFilename).LastWriteTime;
			}
			catch
			{
				return DateTime.MinValue;
			}
		}
	}
}
