using System;
using System.IO;

namespace LogOperation
{
    /// <summary>
    /// Appends one line a call, the time and the message, to FileOperation.log beside the running
    /// program.
    /// </summary>
    public class LOG
    {
        private static readonly string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileOperation.log");

        public void WriteLog(string format, params object[] args)
        {
            WriteLog(string.Format(format, args));
        }

        public void WriteLog(string message)
        {
            File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
