// Part of the stand-in for SQL Server: SQL Server's + and date functions, registered in SQLite.
// Dates are text "yyyy-MM-dd HH:mm:ss"; a number as a date counts days from 1900-01-01.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class TSqlFunctions
    {
        // Called once, from StandInConnection's static constructor.
        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(Add));
            SqliteFunction.RegisterFunction(typeof(DatePart));
            SqliteFunction.RegisterFunction(typeof(DateAdd));
            SqliteFunction.RegisterFunction(typeof(DateDiff));
        }

        private static bool IsNull(object pValue) { return pValue == null || pValue is DBNull; }

        private static DateTime ToDate(object pValue)
        {
            if (pValue is string lText) return DateTime.Parse(lText, CultureInfo.InvariantCulture);
            if (pValue is DateTime lDate) return lDate;
            return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(pValue, CultureInfo.InvariantCulture));
        }

        private static string Part(object pValue)
        {
            // Only these four parts exist here; hour, minute, week, quarter and the rest throw,
            // though SQL Server accepts them.
            switch (pValue.ToString().ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "month": case "mm": case "m": return "month";
                case "day": case "dd": case "d": return "day";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                default: throw new NotSupportedException("The SQL Server stand-in has no date part " + pValue);
            }
        }

        [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class Add : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[0]) || IsNull(args[1])) return DBNull.Value;
                // A string is joined as text even when the other side is a number, so '1' + 1
                // gives '11', where SQL Server converts the string and gives 2.
                if (args[0] is string || args[1] is string)
                    return Convert.ToString(args[0], CultureInfo.InvariantCulture) + Convert.ToString(args[1], CultureInfo.InvariantCulture);
                if (args[0] is long lFirst && args[1] is long lSecond) return lFirst + lSecond;
                return Convert.ToDouble(args[0], CultureInfo.InvariantCulture) + Convert.ToDouble(args[1], CultureInfo.InvariantCulture);
            }
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        private sealed class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[1])) return DBNull.Value;
                DateTime lDate = ToDate(args[1]);
                switch (Part(args[0]))
                {
                    case "year": return (long)lDate.Year;
                    case "month": return (long)lDate.Month;
                    case "day": return (long)lDate.Day;
                    default: return (long)lDate.DayOfYear;
                }
            }
        }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[1]) || IsNull(args[2])) return DBNull.Value;
                DateTime lDate = ToDate(args[2]);
                // A fractional count is rounded to the nearest even number, so 1.5 and 2.5 both
                // add 2, where SQL Server truncates it (1.5 adds 1, 2.5 adds 2).
                int lCount = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                switch (Part(args[0]))
                {
                    case "year": lDate = lDate.AddYears(lCount); break;
                    case "month": lDate = lDate.AddMonths(lCount); break;
                    default: lDate = lDate.AddDays(lCount); break;
                }
                return lDate.ToString(TSqlBatch.DateFormat, CultureInfo.InvariantCulture);
            }
        }

        // Counts the boundaries crossed between the two dates, as SQL Server does.
        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        private sealed class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (IsNull(args[1]) || IsNull(args[2])) return DBNull.Value;
                DateTime lStart = ToDate(args[1]), lEnd = ToDate(args[2]);
                switch (Part(args[0]))
                {
                    case "year": return (long)(lEnd.Year - lStart.Year);
                    case "month": return (long)((lEnd.Year - lStart.Year) * 12 + lEnd.Month - lStart.Month);
                    default: return (long)(lEnd.Date - lStart.Date).Days;
                }
            }
        }
    }
}
