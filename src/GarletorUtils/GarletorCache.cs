/*
 * Lazily loaded look-up lists for the reports. Each property runs its query the first time it is
 * read, through LoadList and Load, and keeps the list in a static field for the rest of the
 * process, so later changes in the database are not seen. Readers build each item by column
 * position, so a SELECT and its reader lambda must keep the same column order. Helpers such as
 * GetPaymentTypeName or UserDisplayName search these cached lists and give "" or false for IDs not
 * found. GarletorVenueInfo holds the active venue's row and counts reservations per product for a
 * date range.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using GarletorUtils.Structs;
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
        /// <summary>
        /// Null until ActiveVenue is first read; it is never reloaded.
        /// </summary>
        private static GarletorVenueInfo mActiveVenue;

        public static GarletorVenueInfo ActiveVenue
        {
            get
            {
                // A missing VenueID setting becomes 0 through Convert.ToInt32, and Load then
                // throws unless a venue 0 exists. A non-numeric setting throws FormatException.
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
            // The prefix is joined to the name unchanged, so it must end with its own dot; a
            // missing setting gives the bare table name.
            return (ConfigurationManager.AppSettings["SharedDatabasePrefix"] ?? "") + pTableName;
        }

        /// <summary>
        /// Each list stays null until its property or method first needs it and is then shared by
        /// every caller, so adding to or removing from a returned list changes it for all.
        /// </summary>
        private static List<SdhProduct> mProducts;
        private static List<SdhProductType> mProductTypes;
        private static List<GarletorMealCategory> mMealCategories;
        private static List<GarletorUser> mUsers;
        private static List<SdhRateName> mRateNames;
        private static List<GarletorReservationStatus> mReservationStatuses;
        private static List<AccountsStruct> mAccounts;
        private static List<GarletorPaymentType> mPaymentTypes;
        private static List<GarletorExpenseType> mExpenseTypes;
        private static List<LevyInfo> mLevies;
        private static List<AppSecurityInfo> mAppSecurities;

        /// <summary>The permissions an employee can be granted (GarletorAppSecurities).</summary>
        public static List<AppSecurityInfo> AppSecurities
        {
            get
            {
                // The ?? assignment runs the query only while the field is null. An empty result
                // is still a list, so it is not queried again.
                return mAppSecurities ?? (mAppSecurities = LoadList("SELECT AppSecurityID, Name, Description FROM GarletorAppSecurities ORDER BY AppSecurityID",
                    r => new AppSecurityInfo { mAppSecuretyID = Utils.SQLObjectGetId(r[0]), mName = Utils.SQLObjectGetString(r[1]), mDescription = Utils.SQLObjectGetString(r[2]) }));
            }
        }

        public static List<GarletorExpenseType> ExpenseTypes
        {
            get
            {
                return mExpenseTypes ?? (mExpenseTypes = LoadList("SELECT ExpenseTypeID, Name, Description, IsActive, ShowRefund FROM GarletorExpenseTypes ORDER BY ExpenseTypeID",
                    r => new GarletorExpenseType { ExpenseTypeID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]), Description = Utils.SQLObjectGetString(r[2]),
                                                   IsActive = Utils.SQLGetObjectBoolean(r[3]), ShowAsRefund = Utils.SQLGetObjectBoolean(r[4]) }));
            }
        }

        public static List<LevyInfo> Levies
        {
            get
            {
                return mLevies ?? (mLevies = LoadList("SELECT LevyID, Name, Description, IsActive FROM GarletorLevies ORDER BY LevyID",
                    r => new LevyInfo { mLevyID = Utils.SQLObjectGetId(r[0]), mName = Utils.SQLObjectGetString(r[1]), mDescription = Utils.SQLObjectGetString(r[2]),
                                        mIsActive = Utils.SQLGetObjectBoolean(r[3]) }));
            }
        }

        /// <summary>The payment type's name, or "" for an unknown one.</summary>
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            // Find returns the first matching entry, so with duplicate IDs the first one in
            // PaymentTypeID order wins.
            GarletorPaymentType lType = PaymentTypes.Find(t => t.PaymentTypeID == pPaymentTypeID);
            return lType == null ? "" : lType.Name;
        }

        /// <summary>The expense type's description, or "" for an unknown one.</summary>
        public static string GetExpenseTypeDescription(int pExpenseTypeID)
        {
            GarletorExpenseType lType = ExpenseTypes.Find(t => t.ExpenseTypeID == pExpenseTypeID);
            return lType == null ? "" : lType.Description;
        }

        /// <summary>The condition that a row of the table is a deposit: a payment whose payment type is a deposit type.</summary>
        public static string GetIsDepositString(string pTableName)
        {
            // The table name goes in front of the column as it is: GetIsDepositString("p") gives
            // p.PaymentTypeID IN (...), which the caller joins into a WHERE clause.
            return pTableName + ".PaymentTypeID IN (SELECT PaymentTypeID FROM GarletorPaymentTypes WHERE IsDeposit = 1)";
        }

        public static List<AccountsStruct> Accounts
        {
            get
            {
                // SdAccounts may sit in the shared database, hence GetSharedTableName; this list
                // is ordered by Name, not by ID.
                return mAccounts ?? (mAccounts = LoadList("SELECT AccountID, Name, AccountTypeID, IsActive FROM " + GetSharedTableName("SdAccounts") + " ORDER BY Name",
                    r => new AccountsStruct { mAccountID = Utils.SQLObjectGetId(r[0]), mName = Utils.SQLObjectGetString(r[1]), mAccountTypeID = Utils.SQLObjectGetId(r[2]),
                                              mIsActive = Utils.SQLGetObjectBoolean(r[3]) }));
            }
        }

        public static List<GarletorPaymentType> PaymentTypes
        {
            get
            {
                return mPaymentTypes ?? (mPaymentTypes = LoadList("SELECT PaymentTypeID, Name, Description, IsActive FROM GarletorPaymentTypes ORDER BY PaymentTypeID",
                    r => new GarletorPaymentType { PaymentTypeID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]),
                                                   Description = Utils.SQLObjectGetString(r[2]), IsActive = Utils.SQLGetObjectBoolean(r[3]) }));
            }
        }

        /// <summary>Whether the amount is nil to the cent.</summary>
        public static bool IsZero(decimal pValue)
        {
            // Math.Round here rounds halves to even. 0.004 and 0.005 both round to 0.00 and count
            // as zero, while 0.015 rounds to 0.02 and does not.
            return Math.Round(pValue, 2) == 0;
        }

        /// <summary>The products in display order.</summary>
        public static List<SdhProduct> Products
        {
            get
            {
                // The DispSequence order is also the order in which GetReservationsOnAllProducts
                // returns its products.
                return mProducts ?? (mProducts = LoadList("SELECT ProductID, ProductTypeID, IsActive, Name, Description, IsHidden FROM GarletorProducts ORDER BY DispSequence, ProductID",
                    r => new SdhProduct { ProductID = Utils.SQLObjectGetId(r[0]), ProductTypeID = Utils.SQLObjectGetId(r[1]), IsActive = Utils.SQLGetObjectBoolean(r[2]),
                                          Name = Utils.SQLObjectGetString(r[3]), Description = Utils.SQLObjectGetString(r[4]), IsHidden = Utils.SQLGetObjectBoolean(r[5]) }));
            }
        }

        public static List<SdhProductType> ProductTypes
        {
            get
            {
                // ProductTypeType is cast straight from its integer, so an unknown value still
                // becomes an enum value and simply fails the Accommodation test.
                return mProductTypes ?? (mProductTypes = LoadList("SELECT ProductTypeID, ProductTypeType, IsActive, Name, Description, MaxPax FROM GarletorProductTypes ORDER BY ProductTypeID",
                    r => new SdhProductType { ProductTypeID = Utils.SQLObjectGetId(r[0]), ProductTypeType = (Enums.ProductTypeTypes)Utils.SQLObjectGetId(r[1]),
                                              IsActive = Utils.SQLGetObjectBoolean(r[2]), Name = Utils.SQLObjectGetString(r[3]), Description = Utils.SQLObjectGetString(r[4]),
                                              MaxPax = Utils.SQLObjectGetId(r[5]) }));
            }
        }

        public static List<GarletorMealCategory> MealCategories
        {
            get
            {
                return mMealCategories ?? (mMealCategories = LoadList("SELECT MealCategoryID, Description, IsActive FROM GarletorMealCategories ORDER BY MealCategoryID",
                    r => new GarletorMealCategory { MealCategoryID = Utils.SQLObjectGetId(r[0]), Description = Utils.SQLObjectGetString(r[1]), IsActive = Utils.SQLGetObjectBoolean(r[2]) }));
            }
        }

        public static List<GarletorUser> Users
        {
            get
            {
                return mUsers ?? (mUsers = LoadList("SELECT UserID, Firstname, Lastname FROM SdUsers ORDER BY UserID",
                    r => new GarletorUser { UserID = Utils.SQLObjectGetId(r[0]), Firstname = Utils.SQLObjectGetString(r[1]), Lastname = Utils.SQLObjectGetString(r[2]) }));
            }
        }

        public static List<SdhRateName> RateNames
        {
            get
            {
                return mRateNames ?? (mRateNames = LoadList("SELECT RateNameID, Name FROM GarletorRateNames ORDER BY RateNameID",
                    r => new SdhRateName { RateNameID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]) }));
            }
        }

        /// <summary>The user's first name and last name, or "" for a user who is not in SdUsers.</summary>
        public static string UserDisplayName(int pUserID)
        {
            GarletorUser lUser = Users.Find(u => u.UserID == pUserID);
            // Trim removes the joining space when one part is empty: an empty first name with the
            // last name Lee gives "Lee".
            return lUser == null ? "" : (lUser.Firstname + " " + lUser.Lastname).Trim();
        }

        /// <summary>Whether the product's type is an accommodation type.</summary>
        public static bool IsAccommodation(int pProductID)
        {
            // A product that GetProduct does not return counts as not accommodation.
            SdhProduct lProduct = SdhProducts.GetProduct(pProductID);
            return lProduct != null && !IsTypeNonAccommodation(lProduct.ProductTypeID);
        }

        public static bool IsTypeNonAccommodation(int pProductTypeID)
        {
            SdhProductType lType = ProductTypes.Find(t => t.ProductTypeID == pProductTypeID);
            // A type ID missing from ProductTypes also counts as non-accommodation, so products of
            // such a type are never accommodation.
            return lType == null || lType.ProductTypeType != Enums.ProductTypeTypes.Accommodation;
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        /// <summary>The GarletorReservationStatuses row of the ID.</summary>
        public static GarletorReservationStatus GetReservationStatus(int pReservationStatusID)
        {
            // Loaded here on the first call rather than by a property, and in no particular order;
            // an unknown ID gives null.
            if (mReservationStatuses == null)
                mReservationStatuses = LoadList("SELECT ReservationStatusID, Description FROM GarletorReservationStatuses",
                    r => new GarletorReservationStatus { ReservationStatusID = Utils.SQLObjectGetId(r[0]), Description = Utils.SQLObjectGetString(r[1]) });
            return mReservationStatuses.Find(s => s.ReservationStatusID == pReservationStatusID);
        }

        internal static DataTable Load(string pSql, params Structs.DBParam[] pParameters)
        {
            // The parameters are copied into a List for HelperClass, and the table of the returned
            // data set is handed back.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2(pSql, new List<Structs.DBParam>(pParameters)));
        }

        internal static List<T> LoadList<T>(string pSql, Func<DataRow, T> pRead, params Structs.DBParam[] pParameters)
        {
            List<T> lList = new List<T>();
            // One item per row, in table order; an empty result gives an empty list, never null.
            foreach (DataRow lRow in Load(pSql, pParameters).Rows)
                lList.Add(pRead(lRow));
            return lList;
        }
    }

    public class GarletorMealCategory
    {
        public int MealCategoryID { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }

    public class GarletorUser
    {
        public int UserID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }

    public class SdhRateName
    {
        public int RateNameID { get; set; }
        public string Name { get; set; }
    }

    public class GarletorPaymentType
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }

    public class GarletorExpenseType
    {
        public int ExpenseTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool ShowAsRefund { get; set; }
    }

    public class GarletorReservationStatus
    {
        public int ReservationStatusID { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Holds one GarletorVenues row and the reservation counting that uses its VenueID.
    /// </summary>
    public class GarletorVenueInfo
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string ExportPath { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>The month (1 to 12) whose last day ends the financial year.</summary>
        public int YearEnd { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText4 { get; set; }
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }

        public List<int> CountReservationsOnAllProducts(DateTime pStart, DateTime pEnd, string pProductIDs, string pProductTypeIDs, int pExcludeReservationID)
        {
            // Passing "" as the statuses counts every status but Cancelled; the counts come in the
            // same product order as GetReservationsOnAllProducts.
            return GetReservationsOnAllProducts(pStart, pEnd, pProductIDs, pProductTypeIDs, pExcludeReservationID, "").ConvertAll(a => a.Count);
        }

        /// <summary>
        /// For each product, in GarletorCache.Products order, its ID and the number of this venue's
        /// reservations that occupy it between pStart and pEnd (active, no no-show, arriving before
        /// pEnd and departing after pStart). The comma-separated pProductIDs and pProductTypeIDs narrow
        /// the products listed, pExcludeReservationID (-1 for none) is left out of the counts, and the
        /// comma-separated pReservationStatusIDs are the statuses counted ("" for all but cancelled).
        /// </summary>
        public List<AvailableProductType> GetReservationsOnAllProducts(DateTime pStart, DateTime pEnd, string pProductIDs, string pProductTypeIDs,
                                                                       int pExcludeReservationID, string pReservationStatusIDs)
        {
            // A stay from the 3rd to the 5th counts for a window from the 4th to the 6th, but one
            // departing on the 4th itself does not, because the departure must be strictly after
            // pStart. Only this instance's VenueID is used, and it may differ from the active
            // venue.
            DataTable lReservations = GarletorCache.Load("SELECT ProductID, ReservationStatusID FROM SdReservations WHERE IsActive=1 AND NoShow=0 AND VenueID=@VenueID" +
                                                         " AND ProductID IS NOT NULL AND DateArrival<@End AND DateDepart>@Start AND ReservationID<>@ExcludeID",
                                                         new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = VenueID },
                                                         new DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStart },
                                                         new DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEnd },
                                                         new DBParam { Name = "@ExcludeID", DBType = DbType.Int32, Value = pExcludeReservationID });
            // An empty list in any of these means no narrowing by it.
            List<int> lProductIDs = IDList(pProductIDs), lProductTypeIDs = IDList(pProductTypeIDs), lStatusIDs = IDList(pReservationStatusIDs);
            List<AvailableProductType> lResult = new List<AvailableProductType>();
            foreach (SdhProduct lProduct in GarletorCache.Products)
            {
                // With pProductTypeIDs "2,5", only products of types 2 or 5 are listed; a product
                // must pass both filters.
                if ((lProductIDs.Count > 0 && !lProductIDs.Contains(lProduct.ProductID)) || (lProductTypeIDs.Count > 0 && !lProductTypeIDs.Contains(lProduct.ProductTypeID)))
                    continue;
                int lCount = 0;
                // Every product scans all loaded reservations, so the work grows with products
                // times reservations.
                foreach (DataRow lRow in lReservations.Rows)
                {
                    int lStatusID = Utils.SQLObjectGetId(lRow[1]);
                    // With status IDs given, only those statuses count; with none, everything but
                    // Cancelled counts. A reservation with status 1 therefore counts under "" but
                    // not under "3".
                    if (Utils.SQLObjectGetId(lRow[0]) == lProduct.ProductID &&
                        (lStatusIDs.Count > 0 ? lStatusIDs.Contains(lStatusID) : lStatusID != (int)ReservationStatusTypes.Cancelled))
                        lCount++;
                }
                // Every listed product gets an entry, with Count 0 when nothing occupies it; its
                // ID is wrapped in a one-item list.
                lResult.Add(new AvailableProductType { ProductID = new List<int> { lProduct.ProductID }, Count = lCount });
            }
            return lResult;
        }

        private static List<int> IDList(string pIDs)
        {
            List<int> lIDs = new List<int>();
            // Null becomes "" and blank pieces are skipped, so "" gives no IDs and "3, ,7" gives 3
            // and 7. A non-numeric piece makes int.Parse throw FormatException.
            foreach (string lID in (pIDs ?? "").Split(','))
                if (lID.Trim().Length > 0)
                    lIDs.Add(int.Parse(lID.Trim()));
            return lIDs;
        }

        internal static GarletorVenueInfo Load(int pVenueID)
        {
            DataTable lTable = GarletorCache.Load("SELECT VenueID, Name, ExportPath, CurrencySymbol, ReservationText1, ReservationText4," +
                                                  " ContactText1, ContactText2, YearEnd FROM GarletorVenues WHERE VenueID=@VenueID",
                                                  new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = pVenueID });
            // A missing venue throws here, and ActiveVenue passes the exception on to its caller.
            if (lTable.Rows.Count == 0)
                throw new InvalidOperationException("No venue " + pVenueID + " in GarletorVenues (the .config setting VenueID)");
            // Only the first row is read.
            DataRow lRow = lTable.Rows[0];
            // Columns are read by position, so YearEnd comes from index 8 even though the class
            // lists it fifth.
            return new GarletorVenueInfo
            {
                VenueID = Utils.SQLObjectGetId(lRow[0]),
                Name = Utils.SQLObjectGetString(lRow[1]),
                ExportPath = Utils.SQLObjectGetString(lRow[2]),
                CurrencySymbol = Utils.SQLObjectGetString(lRow[3]),
                ReservationText1 = Utils.SQLObjectGetString(lRow[4]),
                ReservationText4 = Utils.SQLObjectGetString(lRow[5]),
                ContactText1 = Utils.SQLObjectGetString(lRow[6]),
                ContactText2 = Utils.SQLObjectGetString(lRow[7]),
                YearEnd = Utils.SQLObjectGetId(lRow[8])
            };
        }
    }
}
