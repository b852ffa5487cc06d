using System;
using System.Globalization;
using System.IO;
using TorteBex;
using TorteBex.Contact_And_Accounts;
using TorteBex.ReportConverter;

namespace TorteBex.Example
{
    /// <summary>
    /// Runs the birthdays and anniversaries report for the two dates on the command line
    /// (yyyy-MM-dd) against the database in App.config, and writes it as an .xlsx file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 2)
            {
                Console.Error.WriteLine("usage: TorteBex.Example.exe START END [OUTPUT.xlsx]   (dates as yyyy-MM-dd)");
                return 2;
            }
            DateTime lStart = DateTime.ParseExact(pArgs[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            DateTime lEnd = DateTime.ParseExact(pArgs[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            string lOutput = pArgs.Length > 2 ? pArgs[2] : "BirthdaysAndAnniversaries.xlsx";

            Report lReport = new BirthdayAnniversary().BirthdayAnniversaryReport(lStart, lEnd, true, true);
            File.WriteAllBytes(lOutput, Converter.ConvertToExcel(lReport));
            Console.WriteLine("Wrote " + lOutput);
            return 0;
        }
    }
}
