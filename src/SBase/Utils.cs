using System;
using System.Diagnostics;
using System.Drawing;

namespace SBase
{
    /// <summary>
    /// Shared helpers: logging and colour text.
    /// </summary>
    public static class Utils
    {
        public enum LogType
        {
            Hotel
        }

        /// <summary>
        /// Writes the exception to the trace log; nothing is thrown.
        /// </summary>
        public static void WriteLog(Exception pException, LogType pLogType = default(LogType))
        {
            Trace.TraceError("{0}: {1}", pLogType, pException);
        }

        /// <summary>
        /// The colour's name where it has one, else "#rrggbb".
        /// </summary>
        public static string ToHtmlColor(this Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
    }
}
