using System;
using System.IO;

namespace MM.COMMON
{
    /// <summary>
    /// The log: each line goes to the console, to the log file in the temporary folder, or both,
    /// as Setup chose.
    /// </summary>
    public static class MMDebug
    {
        public enum DBGSyslogLevel
        {
            LOG_ERR = 3,
            LOG_INFO = 6,
        }

        public const int DEBUG_TRACE_PRINT_LEVEL_ERROR = (int)DBGSyslogLevel.LOG_ERR;
        public const int DEBUG_TRACE_PRINT_LEVEL_INFO = (int)DBGSyslogLevel.LOG_INFO;

        private static bool _console = false;
        private static bool _file = false;
        private static readonly object _lock = new object();
        private static readonly string _logFile = Path.Combine(Path.GetTempPath(), "MultiMedia.Enc.log");

        public static void Setup(int console, int file)
        {
            _console = console != 0;
            _file = file != 0;
        }

        public static void PurgeLogFile()
        {
            lock (_lock)
            {
                if (File.Exists(_logFile)) File.Delete(_logFile);
            }
        }

        /// <summary>
        /// The format is applied only when arguments are given, so a message may hold braces.
        /// Black stands for the console's own colour.
        /// </summary>
        public static void ConsoleWriteLineDbg(int level, ConsoleColor color, string format, params object[] args)
        {
            string text = (args != null && args.Length > 0) ? String.Format(format, args) : format;
            string line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, text);
            lock (_lock)
            {
                if (_console)
                {
                    if (color != ConsoleColor.Black) Console.ForegroundColor = color;
                    Console.WriteLine(line);
                    if (color != ConsoleColor.Black) Console.ResetColor();
                }
                if (_file) File.AppendAllText(_logFile, line + Environment.NewLine);
            }
        }
    }
}
