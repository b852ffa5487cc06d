namespace GarletorUtils
{
    /// <summary>The kinds of product type: the values of GarletorProductTypes.ProductTypeType.</summary>
    public class GarletorProductType
    {
        public enum ProductTypes { PT_ACCOMM = 1, PT_CONFERENCE = 2, PT_ADDITIONS = 3 }
    }

    /// <summary>
    /// Values of SdReservations.ReservationStatusID beside the literals the SQL uses (below 2 not yet
    /// arrived, 2 in house, 5 cancelled): a closed reservation is 4.
    /// </summary>
    public class GarletorConstants
    {
        public enum ReservationStatus { RESERVATION_CLOSED = 4 }
    }

    /// <summary>SdReservations.ReservationStatusID: below 2 not yet arrived, 2 in house, 5 cancelled.</summary>
    public enum ReservationStatusTypes { InHouse = 2, Cancelled = 5 }

    /// <summary>
    /// The same statuses under their older names: 2 checked in (in house), and 5, which the
    /// housekeeping queries leave out where their twins leave out ReservationStatusTypes.Cancelled.
    /// </summary>
    public enum enumReservationStatus { CheckedIn = 2, CheckedOut = 5 }
}
