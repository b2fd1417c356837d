/*
 * Stand-in for the Outlook access library (namespace Redemption). There is no Outlook here: the
 * mailbox is a folder of files, one subfolder per mail folder and one XML file per item, so a run
 * can see what arrived. The mailbox folder is the REDEMPTION_STORE environment variable, or
 * Redemption\Mailbox under the user's local application data. The mailbox owner is read from
 * owner.xml in that folder (an RDOAddressEntry), else taken from the user name. A named profile
 * keeps its mailbox in a subfolder of that name; a folder's ids are its paths, hex-coded.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Redemption
{
    public enum RdoDefaultFolder
    {
        Inbox,
        Contacts
    }

    public interface IRDOSession
    {
        bool LoggedOn { get; }
        RDOAddressEntry CurrentUser { get; }
        void Logon();
        void Logoff();
        RDOFolder GetDefaultFolder(RdoDefaultFolder folder);
        string CreateOneOffEntryID(string name, string addressType, string address, bool unicode, bool richText);
    }

    public class RDOSession : IRDOSession
    {
        public const string StoreVariable = "REDEMPTION_STORE";

        public string StorePath { get; private set; }
        public bool LoggedOn { get; private set; }

        public static string DefaultStorePath =>
            Environment.GetEnvironmentVariable(StoreVariable) is string path && path.Length > 0
                ? path
                : Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Redemption"), "Mailbox");

        public void Logon()
        {
            Logon(null);
        }

        /// <summary>Logs on to a profile: a named profile keeps its mailbox in a subfolder of the same name.</summary>
        public void Logon(string profileName)
        {
            StorePath = string.IsNullOrEmpty(profileName) ? DefaultStorePath : Path.Combine(DefaultStorePath, profileName);
            Directory.CreateDirectory(StorePath);
            LoggedOn = true;
        }

        public void Logoff()
        {
            LoggedOn = false;
        }

        public RDOAddressEntry CurrentUser
        {
            get
            {
                string owner = Path.Combine(Store, "owner.xml");
                if (File.Exists(owner))
                {
                    using (var stream = File.OpenRead(owner))
                    {
                        return (RDOAddressEntry)new XmlSerializer(typeof(RDOAddressEntry)).Deserialize(stream);
                    }
                }
                return new RDOAddressEntry { Name = Environment.UserName, SMTPAddress = Environment.UserName + "@localhost" };
            }
        }

        public RDOFolder GetDefaultFolder(RdoDefaultFolder folder)
        {
            return new RDOFolder(Store, Path.Combine(Store, folder.ToString()));
        }

        /// <summary>The folder of an entry id in the store of a store id (RDOFolder.EntryID, StoreID); a missing one throws.</summary>
        public RDOFolder GetFolderFromID(string entryID, string storeID = null)
        {
            string store = string.IsNullOrEmpty(storeID) ? Store : RDOFolder.FromID(storeID);
            string path = Path.Combine(store, RDOFolder.FromID(entryID));
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("No folder with the entry id " + entryID);
            }
            return new RDOFolder(store, path);
        }

        /// <summary>An entry id that carries the address itself, for a recipient outside any address book.</summary>
        public string CreateOneOffEntryID(string name, string addressType, string address, bool unicode, bool richText)
        {
            var id = new StringBuilder("ONEOFF");
            foreach (byte b in Encoding.UTF8.GetBytes(name + "\n" + addressType + "\n" + address))
            {
                id.Append(b.ToString("X2"));
            }
            return id.ToString();
        }

        private string Store
        {
            get
            {
                if (!LoggedOn)
                {
                    throw new InvalidOperationException("Not logged on.");
                }
                return StorePath;
            }
        }
    }
}
