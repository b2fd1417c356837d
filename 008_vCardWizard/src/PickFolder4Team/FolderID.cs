/*
 * Holds one folder's entry ID and store ID, plus an optional folder path that only the
 * three-argument constructor sets; FolderPath stays null otherwise.
 */
namespace PickFolder4Team
{
    class FolderID
    {
        public string EntryID;
        public string StoreID;
        public string FolderPath;

        public FolderID(string sEntryID, string sStoreID)
        {
            EntryID = sEntryID;
            StoreID = sStoreID;
            FolderPath = null;
        }

        public FolderID(string sEntryID, string sStoreID, string sFolderPath)
        {
            EntryID = sEntryID;
            StoreID = sStoreID;
            FolderPath = sFolderPath;
        }


    }
}
