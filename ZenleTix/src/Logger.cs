using System;
using System.IO;

namespace ZenleTix
{
    /// <summary>
    /// Appends lines with the time, the level and the owner's type name to the file that Start was
    /// given, and to the console when LogToConsole is set. Before Start and after ShutDown, logging
    /// does nothing.
    /// </summary>
    public class Logger
    {
        public static bool LogToConsole { get; set; }

        private static readonly object locker = new object();
        private static StreamWriter writer;

        private readonly string owner;

        public Logger(Type ownerType)
        {
            owner = ownerType.Name;
        }

        public static void Start(FileInfo logFile)
        {
            lock (locker)
            {
                logFile.Directory.Create();
                // Shared, so a second dashboard of another session can log to the same file.
                FileStream stream = new FileStream(logFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                writer = new StreamWriter(stream) { AutoFlush = true };
            }
        }

        public static void ShutDown()
        {
            lock (locker)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        public void WriteLine(string message)
        {
            Write("", message);
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        /// <summary>
        /// The exception may be null; when given, its whole text follows the message.
        /// </summary>
        public void Error(string message, Exception ex)
        {
            Write("ERROR", ex == null ? message : message + " " + ex);
        }

        private void Write(string level, string message)
        {
            lock (locker)
            {
                if (writer == null)
                    return;
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}", DateTime.Now, level, owner, message); //No I18N
                writer.WriteLine(line);
                if (LogToConsole)
                    Console.WriteLine(line);
            }
        }
    }
}
