using System.IO;
using System.Reflection;

namespace Logger
{
    /// <summary>
    /// Hands out the process's one logger, writing to a file named after the running program.
    /// </summary>
    public class LogManager
    {
        public static LogManager Instance { get; } = new LogManager();

        private readonly FTLogger logger;

        private LogManager()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string name = entry != null ? Path.GetFileNameWithoutExtension(entry.Location) : "braveBex";
            logger = new FTLogger(name + ".log");
        }

        public FTLogger GetLogger()
        {
            return logger;
        }
    }
}
