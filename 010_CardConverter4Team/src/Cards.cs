using System.Collections.Generic;
using System.IO;

namespace CardConverter4Team
{
	/// <summary>A collection of loaded contacts; a tag per contact holds the id of the item it replaces (DR).</summary>
	public class Cards
	{
		readonly List<CardContact> m_contacts = new List<CardContact>();
		readonly List<string> m_tags = new List<string>();

		public int Count { get { return m_contacts.Count; } }

		public CardContact get_ItemContact(int i)
		{
			return m_contacts[i];
		}

		public string get_Tag(int i)
		{
			return m_tags[i];
		}

		/// <summary>All contacts as one buffer of vCard 3.0 cards in UTF-8; returns byte[].</summary>
		public object GetAllItems()
		{
			MemoryStream ms = new MemoryStream();
			foreach (CardContact c in m_contacts)
			{
				byte[] card = (byte[])c.GenerateCard(3.0, CsvText.CP_UTF8, null);
				ms.Write(card, 0, card.Length);
			}
			return ms.ToArray();
		}

		internal void Add(CardContact contact, string sTag)
		{
			m_contacts.Add(contact);
			m_tags.Add(sTag);
		}

		internal void Set(int i, CardContact contact)
		{
			m_contacts[i] = contact;
		}
	}
}
