// Stand-in for the outside logging assembly Sage.Logging: each entry is one line on standard error.
using System;

namespace Sage.Logging
{
    public enum LogType
    {
        NornerioLog
    }

    public enum LogSeverity
    {
        Info,
        Warning,
        Error
    }

    public static class Log
    {
        public static void CreateEntry(string title, LogType type, LogSeverity severity)
        {
            Console.Error.WriteLine("{0} {1}: {2}", type, severity, title);
        }

        public static void CreateEntry(string title, LogType type, LogSeverity severity, string category, string message)
        {
            Console.Error.WriteLine("{0} {1}: [{2}] {3}: {4}", type, severity, category, title, message);
        }
    }
}
