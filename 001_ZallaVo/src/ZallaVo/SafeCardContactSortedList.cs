/*
 * Sorts SafeCardContact objects into four lists, split by whether they carry a photo and whether
 * ID2OVERWRITE is set, and presents them as one flat sequence. The order is fixed: no photo to
 * create, no photo to overwrite, photo to create, photo to overwrite. Add chooses the list. The
 * indexer and RemoveAt turn a flat index into a list and position through Index2List. Flat indices
 * therefore shift whenever an item is added to or removed from an earlier list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZallaVo
{
    class SafeCardContactSortedList
    {
        // 1 - without photo, ID2OVERWRITE is empty
        // 2 - without photo, ID2OVERWRITE is not empty
        // 3 - with photo, ID2OVERWRITE is empty
        // 4 - with photo, ID2OVERWRITE is not empty
        private List<SafeCardContact> m_lstCards1NooPhotoToCreate;
        private List<SafeCardContact> m_lstCards2NooPhotoToOvrwrt;
        private List<SafeCardContact> m_lstCards3HasPhotoToCreate;
        private List<SafeCardContact> m_lstCards4HasPhotoToOvrwrt;

        public SafeCardContactSortedList()
        {
            m_lstCards1NooPhotoToCreate = new List<SafeCardContact>();
            m_lstCards2NooPhotoToOvrwrt = new List<SafeCardContact>();
            m_lstCards3HasPhotoToCreate = new List<SafeCardContact>();
            m_lstCards4HasPhotoToOvrwrt = new List<SafeCardContact>();
        }

        /// <summary>
        /// These return the live lists, not copies; items added through them skip Add's sorting,
        /// but they still count in Count and in flat indexing.
        /// </summary>
        public List<SafeCardContact> Cards1NooPhotoToCreate { get { return m_lstCards1NooPhotoToCreate; } }
        public List<SafeCardContact> Cards2NooPhotoToOvrwrt { get { return m_lstCards2NooPhotoToOvrwrt; } }
        public List<SafeCardContact> Cards3HasPhotoToCreate { get { return m_lstCards3HasPhotoToCreate; } }
        public List<SafeCardContact> Cards4HasPhotoToOvrwrt { get { return m_lstCards4HasPhotoToOvrwrt; } }

        public int Count { get { return (m_lstCards1NooPhotoToCreate.Count + m_lstCards2NooPhotoToOvrwrt.Count + m_lstCards3HasPhotoToCreate.Count + m_lstCards4HasPhotoToOvrwrt.Count); } }
        public int CountNoPhoto { get { return (m_lstCards1NooPhotoToCreate.Count + m_lstCards2NooPhotoToOvrwrt.Count); } }
        public int CountNoPhotoToCreate { get { return m_lstCards1NooPhotoToCreate.Count; } }
        public int CountNoPhotoToOvrwrt { get { return m_lstCards2NooPhotoToOvrwrt.Count; } }
        public int CountHasPhoto { get { return (m_lstCards3HasPhotoToCreate.Count + m_lstCards4HasPhotoToOvrwrt.Count); } }

        /// <summary>
        /// PhotoSize is 0 exactly when Photo is null, so the first branch takes photo-less
        /// contacts. A null or empty ID2OVERWRITE sends a contact to a create list. A null oContact
        /// throws on the first line.
        /// </summary>
        public void Add(SafeCardContact oContact)
        {
            if (oContact.PhotoSize <= 0)
            {
                if (string.IsNullOrEmpty(oContact.ID2OVERWRITE))
                {
                    m_lstCards1NooPhotoToCreate.Add(oContact);
                }
                else
                {
                    m_lstCards2NooPhotoToOvrwrt.Add(oContact);
                }
            }
            else 
            {
                if (string.IsNullOrEmpty(oContact.ID2OVERWRITE))
                {
                    m_lstCards3HasPhotoToCreate.Add(oContact);
                }
                else
                {
                    m_lstCards4HasPhotoToOvrwrt.Add(oContact);
                }
            }
        }

        /// <summary>
        /// Read-only; the out value starts at -1, but Index2List overwrites it on every path that
        /// does not throw.
        /// </summary>
        public SafeCardContact this[int index]
        {
            get
            {
                int iSubIndex = -1;
                return Index2List(index, out iSubIndex)[iSubIndex];
            }
        }

        /// <summary>
        /// Removing shifts every later flat index down by one, so callers that remove while looping
        /// forward skip the next item.
        /// </summary>
        public void RemoveAt(int index)
        {
            int iSubIndex = -1;
            Index2List(index, out iSubIndex).RemoveAt(iSubIndex);
        }

        /// <summary>
        /// Builds running totals of the list sizes and returns the first list whose total exceeds
        /// index. Example: sizes 2, 3, 1, 4 give totals 2, 5, 6, 10. Index 5 falls in the third
        /// list at subIndex 0, index 7 falls in the fourth list at subIndex 1, and index 10 throws.
        /// </summary>
        private List<SafeCardContact> Index2List(int index, out int subIndex)
        {
            int iCount1 = m_lstCards1NooPhotoToCreate.Count;
            int iCount2 = iCount1 + m_lstCards2NooPhotoToOvrwrt.Count;
            int iCount3 = iCount2 + m_lstCards3HasPhotoToCreate.Count;
            int iCount4 = iCount3 + m_lstCards4HasPhotoToOvrwrt.Count;

            // This one check covers every list, so the later branches never need bounds checks.
            // When all lists are empty, any index throws.
            if (index < 0 || index >= iCount4)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (index < iCount1)
            {
                subIndex = index;
                return m_lstCards1NooPhotoToCreate;
            }

            if (index < iCount2)
            {
                subIndex = index - iCount1;
                return m_lstCards2NooPhotoToOvrwrt;
            }

            if (index < iCount3)
            {
                subIndex = index - iCount2;
                return m_lstCards3HasPhotoToCreate;
            }

            // Reached only when iCount3 <= index < iCount4, so subIndex is a valid position in the
            // fourth list.
            subIndex = index - iCount3;
            return m_lstCards4HasPhotoToOvrwrt;
        }
    }
}
