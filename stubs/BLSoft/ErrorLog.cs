// Stand-in for the maker's shared BLSoft logging library, which cannot be had: every call writes
// one timestamped line with its level to a log file beside the program and to the console.
using System;
using System.IO;

namespace BLSoft
{
    public static class ErrorLog
    {
        private static readonly object s_objLock = new object();

        public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.log");

        public static void Log(string strMsg) { write("INFO", strMsg); }
        public static void LogError(string strMsg) { write("ERROR", strMsg); }
        public static void LogWarning(string strMsg) { write("WARNING", strMsg); }
        public static void LogDebug(string strMsg) { write("DEBUG", strMsg); }

        private static void write(string strLevel, string strMsg)
        {
            string strLine = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, strLevel, strMsg);
            lock (s_objLock)
            {
                Console.WriteLine(strLine);
                File.AppendAllText(LogFile, strLine + Environment.NewLine);
            }
        }
    }
}
