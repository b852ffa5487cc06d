using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using SBase;
using TorteBex;

namespace GarletorUtils
{
    /// <summary>
    /// The look-ups the reports share, each loaded from the main database on first use. The active
    /// venue is the GarletorVenues row whose ID is the .config setting VenueID.
    /// </summary>
    public static class GarletorCache
    {
        private static GarletorVenueInfo mActiveVenue;

        public static GarletorVenueInfo ActiveVenue
        {
            get
            {
                if (mActiveVenue == null)
                    mActiveVenue = GarletorVenueInfo.Load(Convert.ToInt32(ConfigurationManager.AppSettings["VenueID"]));
                return mActiveVenue;
            }
        }

        /// <summary>
        /// A table that may live in a shared database: the name behind the .config setting
        /// SharedDatabasePrefix (for example "Shared.dbo."), or the name itself when there is none.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            return (ConfigurationManager.AppSettings["SharedDatabasePrefix"] ?? "") + pTableName;
        }

        internal static DataTable Load(string pSql, params Structs.DBParam[] pParameters)
        {
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2(pSql, new List<Structs.DBParam>(pParameters)));
        }
    }

    public class GarletorVenueInfo
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string ExportPath { get; set; }
        public string CurrencySymbol { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText4 { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }

        internal static GarletorVenueInfo Load(int pVenueID)
        {
            DataTable lTable = GarletorCache.Load("SELECT VenueID, Name, ExportPath, CurrencySymbol, ReservationText1, ReservationText4," +
                                                  " ContactText1, ContactText2 FROM GarletorVenues WHERE VenueID=@VenueID",
                                                  new Structs.DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = pVenueID });
            if (lTable.Rows.Count == 0)
                throw new InvalidOperationException("No venue " + pVenueID + " in GarletorVenues (the .config setting VenueID)");
            DataRow lRow = lTable.Rows[0];
            return new GarletorVenueInfo
            {
                VenueID = Utils.SQLObjectGetId(lRow[0]),
                Name = Utils.SQLObjectGetString(lRow[1]),
                ExportPath = Utils.SQLObjectGetString(lRow[2]),
                CurrencySymbol = Utils.SQLObjectGetString(lRow[3]),
                ReservationText1 = Utils.SQLObjectGetString(lRow[4]),
                ReservationText4 = Utils.SQLObjectGetString(lRow[5]),
                ContactText1 = Utils.SQLObjectGetString(lRow[6]),
                ContactText2 = Utils.SQLObjectGetString(lRow[7])
            };
        }
    }
}
