using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    /// <summary>
    /// The transactions of a month end, for the month-end reports and the export to the accounting
    /// system. Each filter is a WHERE clause on SdTransactions: the active venue's transactions of
    /// the month end (MonthEndID) not cancelled by the end of its day; a month end ID of 0 or less
    /// means those in no month end yet and not cancelled.
    /// </summary>
    public class GarletorPastelExport
    {
        private readonly int mMonthEndID;
        private readonly DateTime mMonthEndDate;
        private readonly bool mIncludeZeroAmounts;

        public GarletorPastelExport(int pMonthEndID, DateTime pMonthEndDate, bool pIncludeZeroAmounts)
        {
            mMonthEndID = pMonthEndID;
            mMonthEndDate = pMonthEndDate;
            mIncludeZeroAmounts = pIncludeZeroAmounts;
        }

        private string GetSQLWhere(string pColumn)
        {
            return " WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
                   (mMonthEndID > 0 ? " AND SdTransactions.MonthEndID = " + mMonthEndID : " AND SdTransactions.MonthEndID IS NULL") +
                   " AND SdTransactions." + pColumn + " IS NOT NULL AND (SdTransactions.Cancel_TransactionID IS NULL" +
                   (mMonthEndID > 0 ? " OR SdTransactions.DateChanged >= DATEADD(DAY, 1, (SELECT M.MonthEndDate FROM GarletorMonthEnds M WHERE M.MonthEndID = " + mMonthEndID + ")))" : ")") +
                   (mIncludeZeroAmounts ? "" : " AND SdTransactions.Amount <> 0");
        }

        public string GetChargesSQLWhere() { return GetSQLWhere("ProductID"); }
        public string GetLeviesSQLWhere() { return GetSQLWhere("LevyID"); }
        public string GetExpensesSQLWhere() { return GetSQLWhere("ExpenseTypeID"); }
        public string GetPaymentsSQLWhere() { return GetSQLWhere("PaymentTypeID"); }

        /// <summary>
        /// Transactions of an earlier month end reversed in this one: changed after the day of the
        /// month end before @DateChanged (this month end's date) and by the end of that day.
        /// </summary>
        public string GetReversalsSQLWhere()
        {
            return " WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
                   " AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.MonthEndID IS NOT NULL" +
                   (mMonthEndID > 0 ? " AND SdTransactions.MonthEndID <> " + mMonthEndID : "") +
                   " AND SdTransactions.DateChanged < DATEADD(DAY, 1, @DateChanged)" +
                   " AND SdTransactions.DateChanged >= DATEADD(DAY, 1, ISNULL((SELECT MAX(M.MonthEndDate) FROM GarletorMonthEnds M WHERE M.MonthEndDate < @DateChanged), 0))" +
                   (mIncludeZeroAmounts ? "" : " AND SdTransactions.Amount <> 0");
        }

        /// <summary>
        /// Writes the month end's postings into the active venue's ExportPath as five comma-separated
        /// files (Charges, Levies, Expenses, Payments, Reversals), each line holding the month-end date
        /// (yyyy-MM-dd), the GL account, a description and the amount (reversals negated). Summarised,
        /// there is one line per GL code (and per account with pGroupAccounts); otherwise one line per
        /// transaction. pClearExportFolder first deletes the files already in the folder.
        /// </summary>
        public bool Export(bool pSummarise, bool pGroupAccounts, ref string pMessage, bool pClearExportFolder)
        {
            string lPath = GarletorCache.ActiveVenue.ExportPath;
            if (string.IsNullOrEmpty(lPath))
            {
                pMessage = "The venue has no export path";
                return false;
            }
            Directory.CreateDirectory(lPath);
            if (pClearExportFolder)
                foreach (string lFile in Directory.GetFiles(lPath))
                    File.Delete(lFile);

            bool lSummarise = pSummarise || pGroupAccounts;
            int lLines = WriteSection(lPath, "Charges", "GarletorGLCodes.ProductID = SdTransactions.ProductID", GetChargesSQLWhere(), 1, lSummarise, pGroupAccounts)
                       + WriteSection(lPath, "Levies", "GarletorGLCodes.LevyID = SdTransactions.LevyID", GetLeviesSQLWhere(), 1, lSummarise, pGroupAccounts)
                       + WriteSection(lPath, "Expenses", "GarletorGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID", GetExpensesSQLWhere(), 1, lSummarise, pGroupAccounts)
                       + WriteSection(lPath, "Payments", "GarletorGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID", GetPaymentsSQLWhere(), 1, lSummarise, pGroupAccounts)
                       + WriteSection(lPath, "Reversals", "GarletorGLCodes.ProductID = SdTransactions.ProductID OR GarletorGLCodes.LevyID = SdTransactions.LevyID" +
                                      " OR GarletorGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID OR GarletorGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID",
                                      GetReversalsSQLWhere(), -1, lSummarise, pGroupAccounts);
            pMessage = "Exported " + lLines + " posting lines of month end " + mMonthEndID + " to " + lPath;
            return true;
        }

        private int WriteSection(string pPath, string pName, string pJoin, string pWhere, int pSign, bool pSummarise, bool pGroupAccounts)
        {
            string lAccount = "(SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WHERE A.AccountID = SdTransactions.AccountID)";
            string lSql = "SELECT GarletorGLCodes.GLAccount, GarletorGLCodes.GLAccountDescription, " + (pGroupAccounts ? lAccount : "''") + ", " +
                          (pSummarise ? "SUM(SdTransactions.Amount), ''" : "SdTransactions.Amount, SdTransactions.Comments") +
                          " FROM SdTransactions LEFT OUTER JOIN GarletorGLCodes ON " + pJoin + pWhere +
                          (pSummarise ? " GROUP BY GarletorGLCodes.GLAccount, GarletorGLCodes.GLAccountDescription" + (pGroupAccounts ? ", SdTransactions.AccountID" : "") : "") +
                          " ORDER BY GarletorGLCodes.GLAccount";
            DataTable lTable = pSign < 0 ? GarletorCache.Load(lSql, new DBParam { Name = "@DateChanged", DBType = DbType.DateTime, Value = mMonthEndDate })
                                         : GarletorCache.Load(lSql);
            List<string> lLines = new List<string>();
            foreach (DataRow lRow in lTable.Rows)
            {
                string lDescription = Utils.SQLObjectGetString(lRow[4]).Trim();
                if (lDescription.Length == 0)
                    lDescription = Utils.SQLObjectGetString(lRow[1]).Trim();
                if (Utils.SQLObjectGetString(lRow[2]).Length > 0)
                    lDescription += " - " + Utils.SQLObjectGetString(lRow[2]).Trim();
                lLines.Add(string.Join(",", mMonthEndDate.ToString("yyyy-MM-dd"), CsvField(Utils.SQLObjectGetString(lRow[0]).Trim()), CsvField(lDescription),
                                       (pSign * Utils.SQLObjectGetDecimal(lRow[3])).ToString("0.00", CultureInfo.InvariantCulture)));
            }
            File.WriteAllLines(Path.Combine(pPath, "MonthEnd" + mMonthEndID + "_" + pName + ".csv"), lLines);
            return lLines.Count;
        }

        private static string CsvField(string pValue)
        {
            return pValue.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? pValue : "\"" + pValue.Replace("\"", "\"\"") + "\"";
        }
    }
}
