/*
 * Logs in to a mailbox of the Exchange stand-in (a local store, made afresh in a temporary folder
 * unless EWS_STORE_DIR names one), imports a .vcf into Contacts and exports Contacts back, printing the counts.
 * Usage: ZallaVoExample.exe [file.vcf]
 */
using System;
using System.IO;
using ZallaVo;

class Program
{
    static int Main(string[] args)
    {
        string store = Environment.GetEnvironmentVariable("EWS_STORE_DIR");
        if (string.IsNullOrEmpty(store))
        {
            store = Path.Combine(Path.GetTempPath(), "ZallaVoExample");
            Environment.SetEnvironmentVariable("EWS_STORE_DIR", store);
            if (Directory.Exists(store))
                Directory.Delete(store, true);
        }
        string mailbox = Path.Combine(store, "mail.example.test", "jane@example.test");
        Directory.CreateDirectory(mailbox);
        File.WriteAllText(Path.Combine(mailbox, "account.txt"), "password=secret\nemail=jane@example.test\nname=Jane\n");

        string dir = AppDomain.CurrentDomain.BaseDirectory;
        var lib = new Lib("ZallaVoExample", "ZallaVoExample", null, null, Path.Combine(dir, "ZallaVo.lng"));
        Session session = lib.CreateSession();
        session.Credentials.Username = "jane@example.test";
        session.Credentials.Password = "secret";
        session.Credentials.ManualUrl = "https://mail.example.test/EWS/Exchange.asmx";
        if (!session.Login(null).OK)
        {
            Console.WriteLine("login failed");
            return 1;
        }
        Console.WriteLine("logged in, folder \"{0}\"", session.ContactsFolderDisplayName);

        byte[] cards = File.ReadAllBytes(args.Length > 0 ? args[0] : Path.Combine(dir, "contacts.vcf"));
        int imported, skipped, dups, errors, exported;
        HResult hr = session.ImportFolder(session.ContactsFolderID, cards, 0, out imported, out skipped, out dups, out errors);
        Console.WriteLine("import: {0}, imported {1}, skipped {2}, errors {3}", hr, imported, skipped, errors);

        byte[] back;
        hr = session.ExportFolder(session.ContactsFolderID, out back, out exported, out skipped, out errors);
        Console.WriteLine("export: {0}, exported {1}, skipped {2}, errors {3}", hr, exported, skipped, errors);
        Console.Write(back == null ? string.Empty : System.Text.Encoding.UTF8.GetString(back));
        lib.Done();
        return 0;
    }
}
