using System;
using System.IO;

namespace MainData
{
    /// <summary>
    /// Shared names and paths. All data lives under <see cref="DataFolder"/>; the paths carry no
    /// trailing separator.
    /// </summary>
    public static class Consts
    {
        /// <summary>Command-line switch for a run that only delivers the vendor's messages.</summary>
        public const string CheckOnlyMessages = "/CheckOnlyMessages";

        /// <summary>The updater's data folder under the user's roaming application data.</summary>
        public static string DataFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "braveBex"), "braveBex-Updater");

        /// <summary>Root of the unpacked message folders, one per message id.</summary>
        public static string EmailsFolder => Path.Combine(DataFolder, "Emails");

        /// <summary>JSON list of the ids of messages already put into the mailbox.</summary>
        public static string PreviouslyGeneratedFile => Path.Combine(DataFolder, "PreviouslyGenerated.json");

        /// <summary>Row version of the last messages received, and the products it was asked for.</summary>
        public static string RowVersionFile => Path.Combine(DataFolder, "RowVersion.txt");
    }
}
