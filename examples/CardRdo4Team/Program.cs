/*
 * Imports a .vcf into the Contacts folder of the Outlook stand-in (a mailbox in a temporary folder
 * unless REDEMPTION_STORE names one), skipping duplicates, and exports Contacts back, printing the counts.
 * Usage: CardRdo4TeamExample.exe file.vcf [out.vcf]
 */
using System;
using System.IO;
using CardRdo4Team;
using Redemption;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("Usage: CardRdo4TeamExample.exe file.vcf [out.vcf]");
            return 2;
        }
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(RDOSession.StoreVariable)))
            Environment.SetEnvironmentVariable(RDOSession.StoreVariable, Path.Combine(Path.GetTempPath(), "CardRdo4TeamExample"));

        var session = new RDOSession();
        session.Logon();
        RDOFolder contacts = session.GetDefaultFolder(RdoDefaultFolder.Contacts);
        var rdo = new CardRdo();
        int imported, skipped, dups, errors, exported;
        rdo.ImportFolder(contacts, File.ReadAllBytes(args[0]), EConflictResolution.DoNotImport, out imported, out skipped, out dups, out errors, null);
        Console.WriteLine("{0}: imported {1}, duplicates skipped {2}, errors {3}", contacts.FolderPath, imported, dups, errors);
        byte[] cards = rdo.ExportFolder(contacts, -1, 3.0, 65001, null, out exported, out skipped, out errors, null);
        Console.WriteLine("exported {0} of {1} contacts", exported, rdo.CountContacts(contacts));
        if (args.Length > 1 && cards != null)
            File.WriteAllBytes(args[1], cards);
        session.Logoff();
        return 0;
    }
}
