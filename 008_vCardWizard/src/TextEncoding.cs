/*
 * Describes one text encoding choice by code page, ISO name, display name and an ID. The ID equals
 * the code page unless one is given. UTF-16 variants and the system default use special IDs, which
 * GetRealCodepage maps back to a usable code page. A shared UTF-8 instance is created on first
 * use.
 */
namespace vCardWizard
{
	public class TextEncoding
	{
		public int ID { get; private set; }
		public int CodePage { get; private set; }
		public string IsoName { get; private set; }
		public string DisplayName { get; private set; }

		public const int ID_SYSTEM = -1;
		public const int ID_UTF16LE = 0x1000FEFF;
		public const int ID_UTF16BE = 0x1000FFFE;
		public bool IsUTF16 { get { return ID == ID_UTF16LE || ID == ID_UTF16BE; } }

		private static TextEncoding m_UTF8;
		public static TextEncoding UTF8 { get { return GetUTF8(); } }

		public TextEncoding(int CodePage, string IsoName, string DisplayName, int? ID = null)
		{
			Globals.Log.Assert(CodePage > 0, $"{nameof(TextEncoding)}", "0");
			// Because ID defaults to CodePage, two ordinary encodings with the same code page are
			// equal under IsEqualTo.
			this.ID = ID ?? CodePage;
			this.CodePage = CodePage;
			this.IsoName = IsoName;
			this.DisplayName = DisplayName;
		}

		// nevytvari zadne objekty!
		// default: ne-UTF16 => system.CodePage
		// bResolveSystem: ne-UTF16 => TextEncoding.ID_SYSTEM --> [System.Text.Encoding.Default.CodePage]
		public int GetRealCodepage(bool bResolveSystem=false)
		{
			// ID_SYSTEM is -1, so it skips the first three branches and yields 0 unless
			// bResolveSystem asks for Encoding.Default's code page.
			if (ID == ID_UTF16LE)
				return 1200;
			else if (ID == ID_UTF16BE)
				return 1201;	// moc nepouzivaji
			else if (ID > 0)
				return CodePage;
			else
				return bResolveSystem ? System.Text.Encoding.Default.CodePage : 0;
		}

		public bool IsEqualTo(TextEncoding other)
		{
			return ID == other.ID;
		}

		public override string ToString()
		{
			// Falls back from display name to ISO name to the numeric ID. Both names must be
			// non-null.
			if (DisplayName.Length > 0)
				return DisplayName;
			else if (IsoName.Length > 0)
				return IsoName;
			else
				return ID.ToString();
		}

		private static TextEncoding GetUTF8()
		{
			// Built on first access and reused on every later call.
			if (m_UTF8 == null)
			{
				m_UTF8 = new TextEncoding(
					System.Text.Encoding.UTF8.CodePage,
					"utf-8",
					Globals.Lang.TEXT_ENCODING_UFT8);
			}
			return m_UTF8;
		}
	}
}
