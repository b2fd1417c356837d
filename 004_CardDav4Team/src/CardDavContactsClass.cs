/*
 * COM class for a set of contacts with three bulk readers: an href array, the vCards as an array
 * and the vCards as a string. By default they append a zero at the end, ensure CR LF line ends and
 * use code page 65001, which is UTF-8.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("03F2123F-C5E3-440C-A881-6F3670E88421")]
	public class CardDavContactsClass : ICardDavContacts, CardDavContacts
	{
		internal readonly List<CardDavContactClass> m_items = new List<CardDavContactClass>();

		[DispId(11)]
		public virtual Array GetHrefArray()
		{
			return m_items.ConvertAll(item => item.URL).ToArray();
		}

		[DispId(12)]
		public virtual Array GetVCardsAsBinary([In] bool AppendZeroAtEnd = true, [In] bool bEnsureCrLf = true)
		{
			string text = GetVCardsAsText(65001, bEnsureCrLf);
			byte[] data = Encoding.UTF8.GetBytes(text);
			if (AppendZeroAtEnd) Array.Resize(ref data, data.Length + 1);
			return data;
		}

		[DispId(13)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string GetVCardsAsText([In] int nCodePage = 65001, [In] bool bEnsureCrLf = true)
		{
			StringBuilder sb = new StringBuilder();
			foreach (CardDavContactClass contact in m_items)
			{
				string card = contact.GetVCardAsText(nCodePage);
				if (bEnsureCrLf) card = VCardText.EnsureCrLf(card);
				sb.Append(card);
				if (!card.EndsWith("\n")) sb.Append(bEnsureCrLf ? "\r\n" : "\n");
			}
			return sb.ToString();
		}
	}
}
