using System;
using System.Globalization;
using System.IO;
using MainData;
using MainData.Enums;

namespace Logger
{
    /// <summary>
    /// Appends time-stamped lines to a log file under the product's data folder. Safe to share
    /// between threads; a failed write is dropped, so logging never breaks the caller.
    /// </summary>
    public class FTLogger
    {
        private readonly object sync = new object();
        private readonly string fileName;

        public FTLogger(string fileName)
        {
            this.fileName = fileName;
        }

        public string FilePath => Path.Combine(Path.Combine(Consts.DataFolder, "Logs"), fileName);

        public void Log(string message)
        {
            Log(message, LogErrorTypes.Info);
        }

        public void Log(Exception ex, LogErrorTypes type)
        {
            Log(ex?.ToString(), type);
        }

        public void Log(string message, LogErrorTypes type)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, type, message, Environment.NewLine);
            lock (sync)
            {
                try
                {
                    string path = FilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
