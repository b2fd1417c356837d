/*
 * COM class for one address book; its own member, ToString (dispatch ID 10), returns its name and
 * URL in one line, or name, URL and description in several lines, depending on bMultiLine.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("0A6881C9-176C-4029-A97F-6CFAAA81D18C")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavAddressBookClass : ICardDavAddressBook, CardDavAddressBook
	{
		internal string m_sURL;
		internal string m_sDisplayName;
		internal string m_sDescription;

		public virtual string URL { get { return m_sURL; } }
		public virtual string DisplayName { get { return m_sDisplayName; } }

		[DispId(10)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual string ToString([In] bool bMultiLine)
		{
			return bMultiLine ? DisplayName + "\r\n" + URL + (string.IsNullOrEmpty(m_sDescription) ? "" : "\r\n" + m_sDescription) : DisplayName + " <" + URL + ">";
		}
	}

	/// <summary>The address books QueryAddressBooks finds under a home set.</summary>
	public class CardDavAddressBooksClass : CardDavAddressBooks
	{
		internal readonly System.Collections.Generic.List<CardDavAddressBookClass> m_items = new System.Collections.Generic.List<CardDavAddressBookClass>();

		public virtual int Count { get { return m_items.Count; } }
		public virtual CardDavAddressBook this[int index] { get { return m_items[index]; } }
		public virtual System.Collections.IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
	}
}
