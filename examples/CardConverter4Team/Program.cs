// Reads a .vcf file and writes its contacts back into a folder: one vCard 3.0 file per contact under
// "3.0", and all of them in one vCard 2.1 file under "2.1"; prints the counts.
using System;
using System.IO;
using CardConverter4Team;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: CardConverter4TeamExample <file.vcf> <output folder>");
            return 1;
        }
        CardConverter converter = new CardConverter();
        if (!converter.IsCardFileValid(args[0]))
        {
            Console.WriteLine(args[0] + " is not a vCard file");
            return 1;
        }
        Cards cards = converter.LoadFile(args[0], -1, false, null);
        Console.WriteLine("loaded " + cards.Count + " contacts from " + args[0]);
        if (cards.Count == 0) return 1;
        byte[] buffer = (byte[])cards.GetAllItems();
        Save(converter, buffer, Path.Combine(args[1], "3.0"), false, 3.0);
        Save(converter, buffer, Path.Combine(args[1], "2.1"), true, 2.1);
        return 0;
    }

    static void Save(CardConverter converter, byte[] buffer, string dir, bool singleFile, double version)
    {
        int imported = 0, skipped = 0, errors = 0;
        string[] paths = (string[])converter.SaveMemory(buffer, dir, "Contacts", singleFile, ref imported, ref skipped, ref errors,
            version, 65001, "utf-8", EDRMethod.TransferAll, null);
        Console.WriteLine("vCard " + version.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ": " + imported + " written, "
            + skipped + " skipped, " + errors + " errors, " + paths.Length + " files in " + dir);
    }
}
