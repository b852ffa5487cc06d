using System;
using System.Collections.Generic;
using System.Data;
using GarletorUtils;
using GarletorUtils.Structs;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    public static class SdhTransaction
    {
        /// <summary>The expense type of a gratuity transaction.</summary>
        public const int GratuityExpenseTypeID = 26;

        /// <summary>
        /// The active venue's gratuities that are not reversed, by staff member (the originating
        /// user) and date: the paid ones (TipPaidDate set) or the outstanding ones, as pPaid asks.
        /// With pPaidInRange only those paid from pStart to the end of pEnd are given.
        /// </summary>
        public static List<TipInfo> GetTipTransactions(bool pPaid, bool pPaidInRange, DateTime pStart, DateTime pEnd)
        {
            return GarletorCache.LoadList(
                "SELECT T.TransactionID, T.ReservationID, T.DateEffective, T.POSTerminalIds, T.Amount, T.TipPaidDate, (SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WHERE U.UserID = T.Originator_UserID) AS Staff" +
                " FROM SdTransactions T WHERE T.VenueID = @VenueID AND T.ExpenseTypeID = @ExpenseTypeID AND T.Cancel_TransactionID IS NULL" +
                (pPaid ? " AND T.TipPaidDate IS NOT NULL" : " AND T.TipPaidDate IS NULL") +
                (pPaidInRange ? " AND T.TipPaidDate >= @Start AND T.TipPaidDate < @End" : "") + " ORDER BY Staff, T.DateEffective, T.TransactionID",
                r => new TipInfo { TransactionID = Utils.SQLObjectGetId(r[0]), ReservationID = Utils.SQLObjectGetId(r[1]), DateEffective = Utils.SQLObjectGetDateTime(r[2]),
                                   POSTerminal = Utils.SQLObjectGetString(r[3]), Amount = Utils.SQLObjectGetDecimal(r[4]), TipPaid = r[5] != DBNull.Value,
                                   StaffMember = Utils.SQLObjectGetString(r[6]) },
                new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.VenueID },
                new DBParam { Name = "@ExpenseTypeID", DBType = DbType.Int32, Value = GratuityExpenseTypeID },
                new DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStart.Date },
                new DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEnd.Date.AddDays(1) });
        }
    }
}

namespace SdlUtils.Structs
{
    /// <summary>One gratuity transaction.</summary>
    public struct TipInfo
    {
        public int TransactionID;
        public int ReservationID;
        public DateTime DateEffective;
        public string POSTerminal;
        public decimal Amount;
        public bool TipPaid;
        public string StaffMember;
    }
}
