using System;

namespace GarletorUtils.Structs
{
    /// <summary>One folio's line of the income analysis.</summary>
    public struct reportRow
    {
        public int reservationID;
        public int accountID;
        public DateTime arrive;
        public DateTime depart;
        public string guest;
        public string account;
        public string description;
        public decimal sales;
        public decimal canFee;
        public decimal expenses;
        public decimal levies;
        public decimal GP;
    }

    /// <summary>One permission of GarletorAppSecurities.</summary>
    public struct AppSecurityInfo
    {
        public int mAppSecuretyID;
        public string mName;
        public string mDescription;
    }

    /// <summary>One row of GarletorActivityLog with the user's name.</summary>
    public struct ActivityDetails
    {
        public string UserName;
        public DateTime ActionDate;
        public int Tag;
        public int Category;
        public string Description;
    }
}
