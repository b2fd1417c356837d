using System;
using System.Collections.Generic;

namespace CardConverter4Team
{
    public partial interface ICardConverter
    {
        Cards CsvToCards(CsvCells cells, int[] headerCodes, int firstRow);
        string[][] CardsToCsv(byte[] cards, ECsvType type, string outlookLID);
    }

    public partial class CardConverter
    {
        /// <summary>
        /// Turns CSV rows into contacts. Column i's field is given by <paramref name="headerCodes"/>[i]
        /// (0: not mapped), or, when it is null, by the header codes of the cells' row 0. Rows before
        /// <paramref name="firstRow"/> and rows without any mapped value are skipped.
        /// </summary>
        public Cards CsvToCards(CsvCells cells, int[] headerCodes, int firstRow)
        {
            if (headerCodes == null)
            {
                headerCodes = new int[cells.ColCount];
                for (int i = 0; i < headerCodes.Length; i++) headerCodes[i] = cells.get_HeaderCode(i);
            }
            var cards = new Cards();
            for (int r = Math.Max(firstRow, 0); r < cells.RowCount; r++)
            {
                CardContact c = CsvContactFields.FromRow(cells.row[r], headerCodes);
                if (!c.IsEmpty()) cards.Add(c, null);
            }
            return cards;
        }

        /// <summary>
        /// Turns a buffer of vCards into CSV rows of a dialect: row 0 holds its headers (in the language
        /// of <paramref name="outlookLID"/> for desktop Outlook), each further row one contact. Google's
        /// grouped columns are repeated as often as the contacts need them.
        /// </summary>
        public string[][] CardsToCsv(byte[] cards, ECsvType type, string outlookLID)
        {
            Cards loaded = LoadMemory(cards, 0, null);
            var contacts = new List<CardContact>();
            for (int i = 0; loaded != null && i < loaded.Count; i++) contacts.Add(loaded.get_ItemContact(i));

            int[] codes = CsvContactFields.Columns(type, outlookLID, contacts, out string[] names);
            var rows = new string[contacts.Count + 1][];
            rows[0] = names;
            for (int i = 0; i < contacts.Count; i++) rows[i + 1] = CsvContactFields.ToRow(contacts[i], codes);
            return rows;
        }
    }
}
