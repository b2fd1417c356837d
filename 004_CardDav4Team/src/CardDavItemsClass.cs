/*
 * COM class for a list of items; GetHrefArray returns their hrefs as one array, the form
 * QueryContacts accepts as arHrefs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
namespace CardDav4Team
{
	[Guid("7D6DBFB9-2AEA-41DF-88D5-7C216FEF49C9")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CardDavItemsClass : ICardDavItems, CardDavItems
	{
		internal readonly List<CardDavItemClass> m_items = new List<CardDavItemClass>();

		[DispId(11)]
		public virtual Array GetHrefArray()
		{
			return m_items.ConvertAll(item => item.URL).ToArray();
		}
	}
}
