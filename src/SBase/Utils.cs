using System;
using System.Diagnostics;
using System.Drawing;

namespace SBase
{
    /// <summary>
    /// Shared helpers: values read from SQL, logging and colour text.
    /// </summary>
    public static class Utils
    {
        public enum LogType
        {
            Hotel
        }

        #region SQL values
        /// <summary>
        /// The value's text, untrimmed; "" for NULL.
        /// </summary>
        public static string SQLObjectGetString(object pValue)
        {
            return isNull(pValue) ? "" : Convert.ToString(pValue);
        }

        /// <summary>
        /// The value as an id; -1 for NULL.
        /// </summary>
        public static int SQLObjectGetId(object pValue)
        {
            return isNull(pValue) ? -1 : Convert.ToInt32(pValue);
        }

        /// <summary>
        /// The value as a date; DateTime.MinValue for NULL.
        /// </summary>
        public static DateTime SQLObjectGetDateTime(object pValue)
        {
            return isNull(pValue) ? DateTime.MinValue : Convert.ToDateTime(pValue);
        }

        /// <summary>
        /// The value as a decimal; 0 for NULL.
        /// </summary>
        public static decimal SQLObjectGetDecimal(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDecimal(pValue);
        }

        /// <summary>
        /// The value as a boolean; false for NULL.
        /// </summary>
        public static bool SQLGetObjectBoolean(object pValue)
        {
            return !isNull(pValue) && Convert.ToBoolean(pValue);
        }

        /// <summary>
        /// The value as a double; 0 for NULL.
        /// </summary>
        public static double SQLGetDouble(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDouble(pValue);
        }

        /// <summary>
        /// The value as a T-SQL string literal, quotes doubled.
        /// </summary>
        public static string SQLString(this string pValue)
        {
            return "'" + pValue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The last second of the value's day.
        /// </summary>
        public static DateTime ToEndOfDay(this DateTime pValue)
        {
            return pValue.Date.AddDays(1).AddSeconds(-1);
        }

        private static bool isNull(object pValue)
        {
            return pValue == null || pValue == DBNull.Value;
        }
        #endregion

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
