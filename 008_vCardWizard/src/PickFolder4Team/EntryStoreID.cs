/*
 * Pairs an entry identifier with a store identifier; the constructor sets both public fields
 * together and nothing here changes them afterwards.
 */
using System.Windows.Forms;
using System.Security.Permissions;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Timers;

namespace PickFolder4Team
{
	class EntryStoreID
	{
		public string EntryID;
		public string StoreID;

		public EntryStoreID(string sEntryID, string sStoreID)
		{
			EntryID = sEntryID;
			StoreID = sStoreID;
		} // EntryStoreID()
	} // class EntryStoreID
} // namespace PickFolder4Team
