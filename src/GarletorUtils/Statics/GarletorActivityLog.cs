using System;
using System.Collections.Generic;
using System.Data;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils.Statics
{
    public static class GarletorActivityLog
    {
        /// <summary>
        /// The activities of GarletorActivityLog, oldest first: with pIncludeDates only those from
        /// pStart to the end of pEnd, with a pReservationID above 0 only those referring to it (Tag),
        /// and with a pSearchText only those whose description holds it.
        /// </summary>
        public static List<ActivityDetails> GetActivities(DateTime pStart, DateTime pEnd, int pReservationID, string pSearchText, bool pIncludeDates)
        {
            return GarletorCache.LoadList(
                "SELECT (SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WHERE U.UserID = A.UserID), A.ActionDate, A.Tag, A.Category, A.Description FROM GarletorActivityLog A" +
                " WHERE (@IncludeDates = 0 OR (A.ActionDate >= @Start AND A.ActionDate < @End)) AND (@ReservationID <= 0 OR A.Tag = @ReservationID)" +
                " AND (@Search = '' OR A.Description LIKE '%' + @Search + '%') ORDER BY A.ActionDate, A.ActivityID",
                r => new ActivityDetails { UserName = Utils.SQLObjectGetString(r[0]), ActionDate = Utils.SQLObjectGetDateTime(r[1]), Tag = Utils.SQLObjectGetId(r[2]),
                                           Category = Utils.SQLObjectGetId(r[3]), Description = Utils.SQLObjectGetString(r[4]) },
                new DBParam { Name = "@IncludeDates", DBType = DbType.Int32, Value = pIncludeDates ? 1 : 0 },
                new DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStart.Date },
                new DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEnd.Date.AddDays(1) },
                new DBParam { Name = "@ReservationID", DBType = DbType.Int32, Value = pReservationID },
                new DBParam { Name = "@Search", DBType = DbType.String, Value = pSearchText ?? "" });
        }
    }
}
