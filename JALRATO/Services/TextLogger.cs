using System;
using System.IO;

namespace JALRATO.Services
{
    /// <summary>The program's log: a text file "handover.log" in the app's data folder.</summary>
    public static class TextLogger
    {
        private static readonly object _lock = new object();

        private static void Write(string pLine)
        {
            lock (_lock)
            {
                try { File.AppendAllText(Path.Combine(FileRepository.GetAppFolder(), "handover.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {pLine}{Environment.NewLine}"); }
                catch (IOException) { }
            }
        }

        public static void Log(Exception pException) => Write("ERROR " + pException);

        public static void Log(string pMessage) => Write(pMessage);

        public static void Debug(string pFormat, params object[] pArgs) => Write("DEBUG " + (pArgs.Length == 0 ? pFormat : string.Format(pFormat, pArgs)));

        /// <summary>Records an event: who, what kind of object, which one, what happened.</summary>
        public static void LogEvent(string pUser, string pObjectType, string pObjectId, string pEvent, string pMessage)
        {
            Write($"EVENT {pUser} {pObjectType} {pObjectId} {pEvent}: {pMessage}");
        }
    }
}
