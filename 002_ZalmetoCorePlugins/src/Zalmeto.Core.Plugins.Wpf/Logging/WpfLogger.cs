/*
 * Writes each message as one line with a local timestamp, thread id and level. Every level is
 * reported as enabled and every level is written. All instances share one static lock, so lines
 * from concurrent threads are never interleaved, even with several loggers.
 */
using System;
using System.IO;
using System.Threading;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.Wpf.Logging
{
    // Appends to <ApplicationData>/Zalmeto/Zalmeto.log.
    public class WpfLogger : ILogger
    {
        /// <summary>
        /// Static so that separate instances writing the same file still take turns.
        /// </summary>
        private static readonly object _lock = new object();
        private readonly string _logFile;

        public WpfLogger()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zalmeto");
            // Creates the folder when it is missing and does nothing when it exists.
            Directory.CreateDirectory(folder);
            _logFile = Path.Combine(folder, "Zalmeto.log");
        }

        public void Debug(string message, params object[] args) { Write("DEBUG", Format(message, args)); }
        public void Debug(string message) { Write("DEBUG", message); }
        public void Info(string message, params object[] args) { Write("INFO", Format(message, args)); }
        public void Info(string message) { Write("INFO", message); }
        public void Warn(string message, params object[] args) { Write("WARN", Format(message, args)); }
        public void Warn(string message) { Write("WARN", message); }
        public void Error(string message, params object[] args) { Write("ERROR", Format(message, args)); }
        public void Error(string message) { Write("ERROR", message); }
        public void Fatal(string message, params object[] args) { Write("FATAL", Format(message, args)); }
        public void Fatal(string message) { Write("FATAL", message); }

        public bool IsDebugEnabled() { return true; }
        public bool IsInfoEnabled() { return true; }
        public bool IsWarnEnabled() { return true; }
        public bool IsErrorEnabled() { return true; }
        public bool IsFatalEnabled() { return true; }

        // Callers also pass an exception without a placeholder: such arguments are appended.
        private static string Format(string message, object[] args)
        {
            // Without arguments the message is written as is, so braces in it are not parsed.
            if (args == null || args.Length == 0)
                return message;
            // Only a "{0" placeholder triggers formatting. For example, ("Failed", ex) becomes
            // "Failed " followed by ex.ToString(), while ("Scan {0}: {1}", a, b) is formatted
            // normally.
            if (message.Contains("{0"))
                return string.Format(message, args);
            return message + " " + string.Join(" ", args);
        }

        private void Write(string level, string message)
        {
            // Local time with milliseconds, then the thread id in brackets, the level and the
            // message.
            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, message, Environment.NewLine);
            lock (_lock)
            {
                // Opens, appends and closes the file on each call, so the file is not held open
                // between writes.
                File.AppendAllText(_logFile, line);
            }
        }
    }
}
