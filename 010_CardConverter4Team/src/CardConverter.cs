using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace CardConverter4Team
{
	/// <summary>The conversion engine: vCard members (the CSV members are in Csv/).</summary>
	public partial class CardConverter : ICardConverter
	{
		string m_sProductShortName, m_sSupEncFilename, m_sVcardProgId, m_sLogName;

		/// <summary>Takes the caller's product name, supported-encodings file (or Type.Missing), vCard ProgID and log name.</summary>
		public void InitEx(string productShortName, object supEncFilename, string vcardProgId, bool bLog, string logName)
		{
			m_sProductShortName = productShortName;
			m_sSupEncFilename = supEncFilename is Missing ? null : supEncFilename as string;
			m_sVcardProgId = vcardProgId;
			m_sLogName = logName;
		}

		public CardContact CreateCardContact()
		{
			return new CardContact();
		}

		/// <summary>True when the file's first non-blank line is BEGIN:VCARD.</summary>
		public bool IsCardFileValid(string path)
		{
			try
			{
				byte[] head = new byte[4096];
				int cRead;
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					cRead = fs.Read(head, 0, head.Length);
				Array.Resize(ref head, cRead);
				foreach (string line in VCardText.ToRawText(head).Split('\n'))
				{
					if (line.Trim().Length > 0)
						return string.Equals(line.Trim(), "BEGIN:VCARD", StringComparison.OrdinalIgnoreCase);
				}
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return false;
		}

		/// <summary>Counts the cards of the files; stops once cMax (when > 0) is reached.</summary>
		public int CountFilesContacts(string[] files, ref int cPicked, int cMax)
		{
			int cCards = 0;
			foreach (string sFile in files)
			{
				cCards += VCardText.CountCards(File.ReadAllBytes(sFile), cMax > 0 ? cMax - cCards : 0);
				cPicked++;
				if (cMax > 0 && cCards >= cMax) break;
			}
			return cCards;
		}

		/// <summary>Loads a vCard file; cMaxContacts > 0 limits the number of loaded contacts.</summary>
		public Cards LoadFile(string path, int cMaxContacts, bool bSkipEmpty, ICardConverterProgress progress)
		{
			return Load(File.ReadAllBytes(path), cMaxContacts, bSkipEmpty, progress);
		}

		/// <summary>Loads and merges files; SkipSameContacts drops a contact identical to one already loaded.</summary>
		public Cards LoadFiles(string[] files, EConverterLoadFlags flags, bool bSkipEmpty, ICardConverterProgress progress)
		{
			Cards result = new Cards();
			HashSet<string> seen = new HashSet<string>();
			foreach (string sFile in files)
			{
				Cards cards = LoadFile(sFile, 0, bSkipEmpty, progress);
				for (int i = 0; i < cards.Count; i++)
				{
					CardContact c = cards.get_ItemContact(i);
					if ((flags & EConverterLoadFlags.SkipSameContacts) == 0 || seen.Add(Encoding.UTF8.GetString((byte[])c.GenerateCard(3.0, CsvText.CP_UTF8, null))))
						result.Add(c, null);
				}
				if (progress != null && progress.IsCardConverterCancelled()) break;
			}
			return result;
		}

		/// <summary>Loads a buffer of concatenated cards; cMaxContacts > 0 limits the number of loaded contacts.</summary>
		public Cards LoadMemory(byte[] cards, int cMaxContacts, ICardConverterProgress progress)
		{
			return Load(cards, cMaxContacts, false, progress);
		}

		Cards Load(byte[] data, int cMax, bool bSkipEmpty, ICardConverterProgress progress)
		{
			int cErrors;
			List<List<VCardLine>> raw = VCardText.ReadCards(data, out cErrors);
			Cards result = new Cards();
			int cTotal = raw.Count + cErrors, cSkipped = 0;
			for (int i = 0; i < raw.Count; i++)
			{
				if (progress != null && progress.IsCardConverterCancelled()) break;
				if (cMax > 0 && result.Count >= cMax) break;
				CardContact c = new CardContact();
				c.Load(raw[i]);
				if (bSkipEmpty && c.IsEmpty()) cSkipped++;
				else result.Add(c, null);
				if (progress != null) progress.OnCardConverterProgress(i + 1, cTotal, result.Count, cSkipped, cErrors);
			}
			return result;
		}

		/// <summary>A vCard file of the target folder with its contacts, for duplicate resolution on save.</summary>
		sealed class TargetFile
		{
			public string Path;
			public List<CardContact> Contacts = new List<CardContact>();
			public bool Changed;
		}

		/// <summary>
		/// Writes a buffer of cards into dstDir, all into baseName.vcf (bSingleFile) or one file per contact, in the
		/// given version and code page. With KeepNewest or DoNotImport the vCard files already in dstDir are read:
		/// a duplicate (same names and organisation) is skipped, or with KeepNewest replaces an older card in its file.
		/// Returns the written paths as string[].
		/// </summary>
		public object SaveMemory(byte[] cards, string dstDir, string baseName, bool bSingleFile, ref int cImported, ref int cSkipped, ref int cErrors,
			double version, int codepage, object isoCharset, EDRMethod eDR, ICardConverterProgress progress)
		{
			Directory.CreateDirectory(dstDir);
			if (string.IsNullOrEmpty(baseName)) baseName = "Contacts";
			if (string.IsNullOrEmpty(Path.GetExtension(baseName))) baseName += ".vcf";

			List<TargetFile> files = new List<TargetFile>();
			Dictionary<string, TargetFile> index = new Dictionary<string, TargetFile>();
			HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (eDR != EDRMethod.TransferAll)
			{
				foreach (string sPath in Directory.GetFiles(dstDir, "*.vcf"))
				{
					TargetFile f = new TargetFile { Path = sPath };
					byte[] data;
					try
					{
						data = File.ReadAllBytes(sPath);
					}
					catch (IOException)
					{
						continue;	// a file that can't be read is neither compared nor rewritten
					}
					int cBroken;
					foreach (List<VCardLine> lines in VCardText.ReadCards(data, out cBroken))
					{
						CardContact c = new CardContact();
						c.Load(lines);
						f.Contacts.Add(c);
						index[c.DRKey()] = f;
					}
					files.Add(f);
				}
			}
			TargetFile single = null;
			if (bSingleFile)
			{
				string sPath = Path.Combine(dstDir, baseName);
				single = files.Find(f => string.Equals(f.Path, sPath, StringComparison.OrdinalIgnoreCase));
				if (single == null)
				{
					single = new TargetFile { Path = UniquePath(dstDir, baseName, taken) };
					files.Add(single);
				}
			}

			int cErrorsRead;
			List<List<VCardLine>> raw = VCardText.ReadCards(cards, out cErrorsRead);
			int cIn = 0, cSkip = 0, cErr = cErrorsRead, cTotal = raw.Count + cErrorsRead;
			for (int i = 0; i < raw.Count; i++)
			{
				if (progress != null && progress.IsCardConverterCancelled()) break;
				CardContact c = new CardContact();
				c.Load(raw[i]);
				string sKey = c.DRKey();
				TargetFile dup;
				if (eDR != EDRMethod.TransferAll && index.TryGetValue(sKey, out dup))
				{
					int iOld = dup.Contacts.FindIndex(o => o.DRKey() == sKey);
					if (eDR == EDRMethod.KeepNewest && c.IsNewerThan(dup.Contacts[iOld]))
					{
						dup.Contacts[iOld] = c;
						dup.Changed = true;
						cIn++;
					}
					else
						cSkip++;
				}
				else
				{
					TargetFile f = single;
					if (f == null)
					{
						f = new TargetFile { Path = UniquePath(dstDir, FileNameOf(c), taken) };
						files.Add(f);
					}
					f.Contacts.Add(c);
					f.Changed = true;
					index[sKey] = f;
					cIn++;
				}
				if (progress != null) progress.OnCardConverterProgress(i + 1, cTotal, cIn, cSkip, cErr);
			}

			List<string> written = new List<string>();
			Encoding enc = VCardWriter.GetEncoding(codepage);
			foreach (TargetFile f in files)
			{
				if (!f.Changed) continue;
				try
				{
					using (FileStream fs = new FileStream(f.Path, FileMode.Create, FileAccess.Write))
					{
						byte[] bom = enc is UnicodeEncoding ? enc.GetPreamble() : new byte[0];
						fs.Write(bom, 0, bom.Length);
						foreach (CardContact c in f.Contacts)
						{
							byte[] card = (byte[])c.GenerateCard(version, codepage, isoCharset);
							fs.Write(card, 0, card.Length);
						}
					}
					written.Add(f.Path);
				}
				catch (Exception)
				{
					cErr += f.Contacts.Count;
					cIn -= f.Contacts.Count;
				}
			}
			cImported += cIn;
			cSkipped += cSkip;
			cErrors += cErr;
			return written.ToArray();
		}

		static string FileNameOf(CardContact c)
		{
			string sName = c.FileAs;
			if (string.IsNullOrEmpty(sName)) sName = "Contact";
			foreach (char ch in Path.GetInvalidFileNameChars())
				sName = sName.Replace(ch, '_');
			return sName.Trim() + ".vcf";
		}

		/// <summary>dstDir\name, or "name (2).ext", "name (3).ext"... when the file exists or was taken in this run.</summary>
		static string UniquePath(string dstDir, string sName, HashSet<string> taken)
		{
			string sBase = Path.GetFileNameWithoutExtension(sName), sExt = Path.GetExtension(sName);
			string sPath = Path.Combine(dstDir, sName);
			for (int n = 2; File.Exists(sPath) || taken.Contains(sPath); n++)
				sPath = Path.Combine(dstDir, sBase + " (" + n + ")" + sExt);
			taken.Add(sPath);
			return sPath;
		}

		/// <summary>
		/// Duplicate resolution of incoming cards against existing ones (cards + ids, null when there are none),
		/// matched on names and organisation. TransferAll imports all; DoNotImport skips duplicates; KeepNewest puts a
		/// newer duplicate into toOverwrite, tagged with the existing item's id, and skips an older one.
		/// </summary>
		public void DR(Cards incoming, byte[] existing, string[] existingIds, EDRMethod eDR, out Cards toImport, out Cards toOverwrite, out int cSkipped,
			ICardConverterProgress progress)
		{
			toImport = new Cards();
			toOverwrite = new Cards();
			cSkipped = 0;
			Dictionary<string, CardContact> index = new Dictionary<string, CardContact>();
			Dictionary<string, string> ids = new Dictionary<string, string>();
			Dictionary<string, int> slots = new Dictionary<string, int>();
			if (existing != null && eDR != EDRMethod.TransferAll)
			{
				int cBroken;
				List<List<VCardLine>> raw = VCardText.ReadCards(existing, out cBroken);
				for (int i = 0; i < raw.Count; i++)
				{
					CardContact c = new CardContact();
					c.Load(raw[i]);
					string sKey = c.DRKey();
					if (index.ContainsKey(sKey)) continue;
					index[sKey] = c;
					ids[sKey] = (existingIds != null && i < existingIds.Length) ? existingIds[i] : null;
				}
			}
			int cIn = incoming == null ? 0 : incoming.Count;
			for (int i = 0; i < cIn; i++)
			{
				if (progress != null && progress.IsCardConverterCancelled()) break;
				CardContact c = incoming.get_ItemContact(i);
				string sKey = c.DRKey();
				CardContact old;
				if (!index.TryGetValue(sKey, out old))
					toImport.Add(c, null);
				else if (eDR == EDRMethod.KeepNewest && c.IsNewerThan(old))
				{
					int iSlot;
					if (slots.TryGetValue(sKey, out iSlot))
					{
						// A newer incoming copy of the same item replaces the one chosen before.
						toOverwrite.Set(iSlot, c);
						cSkipped++;
					}
					else
					{
						slots[sKey] = toOverwrite.Count;
						toOverwrite.Add(c, ids[sKey]);
					}
					index[sKey] = c;
				}
				else
					cSkipped++;
				if (progress != null) progress.OnCardConverterProgress(i + 1, cIn, toImport.Count + toOverwrite.Count, cSkipped, 0);
			}
		}
	}
}
