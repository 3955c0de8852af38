/*
 * Appends time-stamped lines to Migration.log in a per-user local application data folder, which
 * is made on demand. A lock keeps lines from interleaving when several threads in this process
 * write at once.
 */
using System;
using System.IO;

namespace BELRAVEL.Migration.Service.Utilities
{
    public static class Logger
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// The folder of the log and of the migration reports, made when first asked for.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                // The path is recomputed on every access.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BELRAVEL", "Migration");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void WriteLine(string message)
        {
            lock (logLock)
            {
                // Each line is the local time, a tab, then the message.
                File.AppendAllText(Path.Combine(LogFolder, "Migration.log"), string.Format("{0}\t{1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }

        public static void LogException(string message)
        {
            WriteLine("Exception: " + message);
        }
    }
}
