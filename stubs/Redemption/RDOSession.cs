/*
 * Stand-in for the Outlook access library (namespace Redemption). There is no Outlook here: the
 * mailbox is a folder of files, one subfolder per mail folder and one XML file per item, so a run
 * can see what arrived. The mailbox folder is the REDEMPTION_STORE environment variable, or
 * Redemption\Mailbox under the user's local application data. The mailbox owner is read from
 * owner.xml in that folder (an RDOAddressEntry), else taken from the user name.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Redemption
{
    public enum RdoDefaultFolder
    {
        Inbox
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
            StorePath = DefaultStorePath;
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
            string name = folder.ToString();
            return new RDOFolder(name, Path.Combine(Store, name));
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
