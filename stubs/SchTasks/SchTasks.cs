/*
 * Stand-in for the Windows Task Scheduler command line (schtasks.exe), for systems without a
 * Task Scheduler. It keeps each task as its task XML file in the folder "schtasks" under the
 * user's application data folder and answers the forms 011's TaskHelper uses:
 *   schtasks /Query /TN <name>              exit code 0 if the task exists, 1 if not
 *   schtasks /Create /TN <name> /XML <file> [/F]   records the task (/F replaces one that exists)
 *   schtasks /Change /TN <name> /TR <program>      points the task's action at the program
 * Tasks are recorded only; nothing is started at logon.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SchTasks
{
    public static class Program
    {
        static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        public static int Main(string[] args)
        {
            string Option(string name)
            {
                int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            }

            string name = Option("/TN");
            if (args.Length == 0 || name == null)
            {
                Console.Error.WriteLine("ERROR: Invalid syntax. /TN is required.");
                return 1;
            }
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "schtasks");
            string file = Path.Combine(folder, string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".xml");
            bool exists = File.Exists(file);

            switch (args[0].ToUpperInvariant())
            {
                case "/QUERY":
                    if (!exists)
                    {
                        Console.Error.WriteLine("ERROR: The system cannot find the file specified.");
                        return 1;
                    }
                    Console.WriteLine(name);
                    return 0;
                case "/CREATE":
                    if (exists && !args.Any(a => a.Equals("/F", StringComparison.OrdinalIgnoreCase)))
                    {
                        Console.Error.WriteLine("ERROR: Cannot create a file when that file already exists.");
                        return 1;
                    }
                    XDocument task = XDocument.Load(Option("/XML"));
                    if (task.Root?.Name != Ns + "Task")
                    {
                        Console.Error.WriteLine("ERROR: The task XML is malformed.");
                        return 1;
                    }
                    Directory.CreateDirectory(folder);
                    task.Save(file);
                    Console.WriteLine("SUCCESS: The scheduled task \"{0}\" has successfully been created.", name);
                    return 0;
                case "/CHANGE":
                    string program = Option("/TR");
                    if (!exists || program == null)
                    {
                        Console.Error.WriteLine(exists ? "ERROR: Invalid syntax." : "ERROR: The system cannot find the file specified.");
                        return 1;
                    }
                    XDocument stored = XDocument.Load(file);
                    stored.Descendants(Ns + "Command").Single().Value = program.Trim('"');
                    stored.Save(file);
                    Console.WriteLine("SUCCESS: The parameters of scheduled task \"{0}\" have been changed.", name);
                    return 0;
                default:
                    Console.Error.WriteLine("ERROR: Invalid argument/option - '{0}'.", args[0]);
                    return 1;
            }
        }
    }
}
