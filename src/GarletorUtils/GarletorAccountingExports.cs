/*
 * Reads the closing date of an accounting export by its ID, and holds the per-user cash-up record
 * that the cash-up screen fills in.
 */
using System;
using System.Data;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    public static class GarletorAccountingExports
    {
        /// <summary>The date up to which the accounting export closed the books (GarletorAccountingExports).</summary>
        public static DateTime GetClosedAccountingDate(int pExportID)
        {
            // The ID goes in as a parameter through GarletorCache.Load, the same query path the
            // cache uses.
            DataTable lTable = GarletorCache.Load("SELECT ClosedDate FROM GarletorAccountingExports WHERE ExportID=@ExportID",
                                                  new DBParam { Name = "@ExportID", DBType = DbType.Int32, Value = pExportID });
            // An unknown export ID throws rather than returning a default date.
            if (lTable.Rows.Count == 0)
                throw new InvalidOperationException("No accounting export " + pExportID);
            // Only the first row's ClosedDate is read.
            return Utils.SQLObjectGetDateTime(lTable.Rows[0][0]);
        }
    }

    /// <summary>
    /// Serves only as the container of its nested data class.
    /// </summary>
    public class CashupManagement
    {
        /// <summary>One user's cash-up, as the cash-up screen hands it in.</summary>
        public class ManagementUsersData
        {
            public int CashupNumberID { get; set; }
            public int UserID { get; set; }
            public string User { get; set; }
            public DateTime CashupDate { get; set; }
            public decimal Sales { get; set; }
            public decimal Posting { get; set; }
            public decimal Expenses { get; set; }
            public decimal Revenue { get; set; }
            public decimal Cash { get; set; }
            public decimal CreditCard { get; set; }
            public decimal Transfer { get; set; }
            public decimal OtherTotalPayment { get; set; }
            public decimal Payout { get; set; }
            public decimal Grautities { get; set; }
            public decimal Balance { get; set; }
            public decimal EmployeeComissions { get; set; }
            public decimal floatReceived { get; set; }
            public decimal Over { get; set; }
        }
    }
}
