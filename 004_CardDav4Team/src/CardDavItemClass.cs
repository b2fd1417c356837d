/*
 * COM class for one listed item; GetNameExtFromURL, dispatch ID 11, returns a string taken from
 * its URL, with EnsureExt defaulting to true.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("E7F35839-4E56-4E61-8497-DA7E3E032EBC")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavItemClass : ICardDavItem, CardDavItem
	{
		internal string m_sURL;
		internal string m_sETag;

		public virtual string URL { get { return m_sURL; } }
		public virtual string ETag { get { return m_sETag; } }

		[DispId(11)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetNameExtFromURL([In] bool EnsureExt = true)
		{
			string[] segments = (m_sURL ?? "").TrimEnd('/').Split('/');
			string name = Uri.UnescapeDataString(segments[segments.Length - 1]);
			return EnsureExt && !name.EndsWith(".vcf", StringComparison.OrdinalIgnoreCase) ? name + ".vcf" : name;
		}
	}
}
