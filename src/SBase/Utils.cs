using System;
using System.Data.SqlTypes;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace SBase
{
    /// <summary>
    /// Readers for values that come out of a DataRow or a reader, each with a default for DBNull,
    /// and the program's log file.
    /// </summary>
    public static class Utils
    {
        public enum LogType { logDEBUG, Software, Error }

        private static bool IsNull(object pValue) { return pValue == null || pValue is DBNull; }

        /// <summary>An ID or count; -1 for DBNull.</summary>
        public static int SQLObjectGetId(object pValue)
        {
            return IsNull(pValue) ? -1 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>Any value as text; "" for DBNull.</summary>
        public static string SQLObjectGetString(object pValue)
        {
            return IsNull(pValue) ? "" : Convert.ToString(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>An amount; 0 for DBNull.</summary>
        public static decimal SQLObjectGetDecimal(object pValue)
        {
            return IsNull(pValue) ? 0 : Convert.ToDecimal(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A date; SQL Server's minimum date (1753-01-01) for DBNull.</summary>
        public static DateTime SQLObjectGetDateTime(object pValue)
        {
            return IsNull(pValue) ? SqlDateTime.MinValue.Value : Convert.ToDateTime(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A percentage; 0 for DBNull.</summary>
        public static double SQLGetDouble(object pValue)
        {
            return IsNull(pValue) ? 0 : Convert.ToDouble(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A flag; false for DBNull.</summary>
        public static bool SQLGetObjectBoolean(object pValue)
        {
            return !IsNull(pValue) && Convert.ToBoolean(pValue, CultureInfo.InvariantCulture);
        }

        public static void WriteLog(Exception pException, LogType pType)
        {
            WriteLog(pException.ToString(), pType);
        }

        /// <summary>Appends a dated line to TorteBex.log beside the program.</summary>
        public static void WriteLog(string pMessage, LogType pType)
        {
            string lPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorteBex.log");
            File.AppendAllText(lPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pType + " " + pMessage + Environment.NewLine);
        }

        /// <summary>A colour as HTML text: its name where it has one, else #RRGGBB.</summary>
        public static string ToHtmlColor(this Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
    }
}
