/*
 * COM class for one contact. GetNameExtFromURL returns a string taken from the contact URL, with
 * EnsureExt defaulting to true, and GetVCardAsText defaults to code page 65001, the UTF-8 code
 * page.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("B69D07F5-D661-4536-917B-3A553551A8A1")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavContactClass : ICardDavContact, CardDavContact
	{
		internal string m_sURL;
		internal string m_sETag;
		internal byte[] m_arVCard;

		public virtual string URL { get { return m_sURL; } }
		public virtual string ETag { get { return m_sETag; } }
		public virtual Array VCard { get { return m_arVCard; } set { m_arVCard = (byte[])value; } }
		internal string Text { get { return Encoding.UTF8.GetString(m_arVCard); } set { m_arVCard = Encoding.UTF8.GetBytes(value); } }

		[DispId(11)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetNameExtFromURL([In] bool EnsureExt = true)
		{
			string[] segments = (m_sURL ?? "").TrimEnd('/').Split('/');
			string name = Uri.UnescapeDataString(segments[segments.Length - 1]);
			return EnsureExt && !name.EndsWith(".vcf", StringComparison.OrdinalIgnoreCase) ? name + ".vcf" : name;
		}

		[DispId(31)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetVCardAsText([In] int nCodePage = 65001)
		{
			return Encoding.GetEncoding(nCodePage).GetString(m_arVCard ?? new byte[0]);
		}
	}
}
