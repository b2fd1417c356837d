using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace MainData.Helpers
{
    /// <summary>
    /// Keeps a scheduled task that starts the running program at each logon, through the Task
    /// Scheduler's command line (schtasks.exe, found on the PATH).
    /// </summary>
    public static class TaskHelper
    {
        static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";

        public static bool TaskExists(string name)
        {
            return Run($"/Query /TN \"{name}\"", false);
        }

        /// <summary>Points the task at the running program.</summary>
        public static void EditTask(string name)
        {
            Run($"/Change /TN \"{name}\" /TR \"\\\"{Assembly.GetEntryAssembly().Location}\\\"\"", true);
        }

        public static void AddTask(string name, string description)
        {
            var task = new XDocument(new XElement(Ns + "Task", new XAttribute("version", "1.2"),
                new XElement(Ns + "RegistrationInfo", new XElement(Ns + "Description", description)),
                new XElement(Ns + "Triggers", new XElement(Ns + "LogonTrigger", new XElement(Ns + "Enabled", true))),
                new XElement(Ns + "Actions", new XElement(Ns + "Exec", new XElement(Ns + "Command", Assembly.GetEntryAssembly().Location)))));
            string file = Path.GetTempFileName();
            try
            {
                using (var writer = new StreamWriter(file, false, Encoding.Unicode))
                {
                    task.Save(writer);
                }
                Run($"/Create /TN \"{name}\" /XML \"{file}\" /F", true);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>Runs schtasks.exe; a failed run throws when <paramref name="mustSucceed"/>, else returns false.</summary>
        private static bool Run(string arguments, bool mustSucceed)
        {
            var start = new ProcessStartInfo("schtasks.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 && mustSucceed)
                {
                    throw new InvalidOperationException($"schtasks {arguments} failed ({process.ExitCode}): {error}{output}");
                }
                return process.ExitCode == 0;
            }
        }
    }
}
