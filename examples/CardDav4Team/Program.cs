using System;
using System.IO;
using System.Runtime.InteropServices;
using CardDav4Team;

namespace CardDav4TeamExample
{
    /// <summary>Uploads the vCards of a file to an address book and reads the address book back.</summary>
    class Program : ICardDavWriterProgress
    {
        const string REG_PATH = @"Software\CardDav4Team\Example";

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: CardDav4TeamExample <server or address book URL> <file.vcf> [--login]");
                return 2;
            }
            SessionClass session = new SessionClass();
            session.Init("CardDav4TeamExample", "en", "", "", "example key", 256, "CardDav4TeamExample/1.0", Type.Missing, Type.Missing, false);
            DavAuth auth = session.CreateDavAuth();
            if (args.Length > 2 && args[2] == "--login")
            {
                if (!session.ShowCloudLogin(auth)) return 1;
                auth.RegSave(REG_PATH, "Login");
            }
            else if (auth.IsRegSaved(REG_PATH, "Login")) auth.RegLoad(REG_PATH, "Login");
            try
            {
                CardDav dav = session.CreateCardDav(args[0], auth, null);
                try { dav.QueryItems(args[0]); }
                catch (COMException ex) when (session.tools_HResult2HttpStatusCode(ex.ErrorCode) == 404) { dav.QueryAddAddressBook(args[0], "Contacts", "created by the example"); }

                session.CreateCardDavWriter(args[0], auth).WriteContactsEx(File.ReadAllBytes(args[1]), null, EDRMethod.KeepNewest, null, null, true, new Program());
                CardDavContacts contacts = session.CreateCardDavReader(args[0], auth).ReadContacts();
                Console.WriteLine("read back: {0} contacts", contacts.GetHrefArray().Length);
                return 0;
            }
            catch (COMException ex)
            {
                Console.WriteLine("error 0x{0:X8}: {1}", ex.ErrorCode, ex.Message);
                return 1;
            }
        }

        public void OnUploadBegin() { }
        public void OnDRPreviewBegin(int cServerContacts) { Console.WriteLine("on the server: {0} contacts", cServerContacts); }
        public void OnDRPreviewProgress(int cDowloadedServerContacts, int cDowloadedBytes) { }
        public void OnDRPreviewEnd(int cDowloadedServerContacts) { }
        public void OnDRLocalBegin(int cServerContacts, int cUploadingBeforeDR) { }
        public void OnDRLocalProgress(int iCur, int cMax) { }
        public void OnDRLocalEnd(int cUploadingAfterDR) { }
        public void OnContactsUploadBegin(int cContacts) { }
        public void OnContactsUploadProgress(int iContact, int hrContact) { }
        public void OnUploadEnd(int cItems, int cAdded, int cOverwrited, int cSkipped, int cErrors)
        {
            Console.WriteLine("uploaded: {0} cards, {1} added, {2} overwritten, {3} skipped as duplicates, {4} errors", cItems, cAdded, cOverwrited, cSkipped, cErrors);
        }
        public void OnWaitResponse() { }
    }
}
