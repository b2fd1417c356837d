// Reads a .vcf file and writes its contacts back into a folder: one vCard 3.0 file per contact under
// "3.0", and all of them in one vCard 2.1 file under "2.1"; prints the counts.
// Given a .csv file, prints its detected type, separator and code page, writes its contacts as vCards
// under "csv" and writes them back as Outlook and Google CSV files there.
using System;
using System.IO;
using System.Text;
using CardConverter4Team;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: CardConverter4TeamExample <file.vcf|file.csv> <output folder>");
            return 1;
        }
        CardConverter converter = new CardConverter();
        if (string.Equals(Path.GetExtension(args[0]), ".csv", StringComparison.OrdinalIgnoreCase))
            return ConvertCsv(converter, args[0], Path.Combine(args[1], "csv"));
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

    static int ConvertCsv(CardConverter converter, string path, string dir)
    {
        ECsvType type = converter.AutodetectCsv3(path, out bool notCsv, out object separator, out string error, out int codepage,
            out string outlookLID, out bool customHeaders);
        if (notCsv)
        {
            Console.WriteLine(path + " is not a CSV file: " + error);
            return 1;
        }
        string[] typeNames = { "Unknown", "Outlook", "Google", "GoogleLegacy", "Nokia", "Yahoo", "Outlook365", "Outlook2010", "Outlook365En", "Plain", "Custom" };
        Console.WriteLine("type " + typeNames[(int)type]
            + (string.IsNullOrEmpty(outlookLID) ? "" : ", Outlook language " + outlookLID) + (customHeaders ? ", custom headers" : "")
            + ", separator flags " + separator + ", code page " + codepage);

        CsvContent content = converter.LoadCsvContent(path, codepage);
        content.Separators = separator;
        content.OutlookLID = outlookLID;
        CsvCells cells = content.Parse(-1, 0, (ECsvParseFlags)15, Type.Missing, Type.Missing);
        Cards cards = converter.CsvToCards(cells, null, 1);
        Console.WriteLine("read " + cards.Count + " contacts from " + (cells.RowCount - 1) + " rows");
        if (cards.Count == 0) return 1;
        byte[] buffer = (byte[])cards.GetAllItems();
        Save(converter, buffer, dir, true, 3.0);

        foreach (ECsvType dst in new[] { ECsvType.Outlook, ECsvType.Google })
        {
            string[][] rows = converter.CardsToCsv(buffer, dst, null);
            var sb = new StringBuilder();
            foreach (string[] row in rows)
                sb.Append(string.Join(",", Array.ConvertAll(row, v => "\"" + v.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            string file = Path.Combine(dir, (dst == ECsvType.Outlook ? "Outlook" : "Google") + ".csv");
            File.WriteAllText(file, sb.ToString(), new UTF8Encoding(true));
            Console.WriteLine(file + ": " + rows[0].Length + " columns, " + (rows.Length - 1) + " contacts");
        }
        return 0;
    }
}
