/*
 * Reads one reservation's arrival date, departure date and main contact ID in the constructor. The
 * static GetContactsArray needs no instance and lists the guests linked to a reservation by
 * joining SxReservationContacts to the shared contacts table. The parameterless constructor leaves
 * every field at its default.
 */
using System;
using System.Data;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    /// <summary>A reservation's dates and main contact, read from SdReservations, and its contacts.</summary>
    public class SdhReservation
    {
        public DateTime DateArrival;
        public DateTime DateDeparture;
        /// <summary>
        /// -1 means no contact and stays so when the ID matches no row; both dates then stay at
        /// DateTime.MinValue.
        /// </summary>
        public int ContactID = -1;

        public SdhReservation()
        {
        }

        public SdhReservation(int pReservationID)
        {
            DataTable lTable = GarletorCache.Load("SELECT DateArrival, DateDepart, ContactID FROM SdReservations WHERE ReservationID=@ReservationID",
                                                  new DBParam { Name = "@ReservationID", DBType = DbType.Int32, Value = pReservationID });
            if (lTable.Rows.Count > 0)
            {
                DateArrival = Utils.SQLObjectGetDateTime(lTable.Rows[0][0]);
                DateDeparture = Utils.SQLObjectGetDateTime(lTable.Rows[0][1]);
                ContactID = Utils.SQLObjectGetId(lTable.Rows[0][2]);
            }
        }

        /// <summary>The reservation's contacts (SxReservationContacts), in contact order.</summary>
        public static GuestInfo[] GetContactsArray(int pReservationID)
        {
            // Only the table name goes into the SQL text; the reservation ID goes as a parameter.
            string lContacts = GarletorCache.GetSharedTableName("SdContacts");
            // Name is first and last name joined by a space and then trimmed, so "Ann" with an
            // empty last name gives "Ann" rather than "Ann ".
            return GarletorCache.LoadList("SELECT C.Firstname, C.Lastname, C.TelNumberCell, C.TelNumberHome, C.ContactText1, C.ContactText2 FROM SxReservationContacts X" +
                                          " INNER JOIN " + lContacts + " C ON C.ContactID = X.ContactID WHERE X.ReservationID=@ReservationID ORDER BY X.ContactID",
                                          r => new GuestInfo { Name = (Utils.SQLObjectGetString(r[0]) + " " + Utils.SQLObjectGetString(r[1])).Trim(),
                                                               Cell = Utils.SQLObjectGetString(r[2]), Tel = Utils.SQLObjectGetString(r[3]),
                                                               ContactText1 = Utils.SQLObjectGetString(r[4]), ContactText2 = Utils.SQLObjectGetString(r[5]) },
                                          new DBParam { Name = "@ReservationID", DBType = DbType.Int32, Value = pReservationID }).ToArray();
        }
    }
}
