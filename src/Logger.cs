using System;
using System.Diagnostics;

namespace LTDClient.Core
{
    /// <summary>
    /// The library's log: each line goes to System.Diagnostics.Trace, indented by the current
    /// Indent level.
    /// </summary>
    public static class Logger
    {
        public enum Verbosity
        {
            DEFAULT,
            DEBUG
        }

        public static void Log(string message, Verbosity verbosity = Verbosity.DEFAULT)
        {
            Trace.WriteLine(message, verbosity.ToString());
        }

        /// <summary>
        /// Written only when the registry settings have a debug section.
        /// </summary>
        public static void DebugLog(string message)
        {
            if (Common.RegSettings?.Debug != null)
            {
                Log(message, Verbosity.DEBUG);
            }
        }

        public static void Indent(int levels = 1)
        {
            Trace.IndentLevel += levels;
        }

        public static void Unindent(int levels = 1)
        {
            Trace.IndentLevel = Math.Max(0, Trace.IndentLevel - levels);
        }
    }
}
