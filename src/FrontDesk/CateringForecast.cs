/*
 * Builds a day-by-day catering forecast sheet for the active venue and passes it to the report
 * converter. CateringForecastReport creates the sheet and resets the row cursor.
 * CateringAndForecast then lays out the columns and a header, and runs one batched SQL script that
 * returns a result table per day. It writes one sheet row per day, then a totals row. mRow and
 * mCol are a cursor that both methods share, so the sheet must exist and mRow be reset before
 * CateringAndForecast runs. Vacant rooms are not counted in SQL; they come from the venue's
 * per-product reservation counts for each day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using TorteBex.ReportConverter;
using GarletorUtils;
using GarletorUtils.Structs;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;


namespace TorteBex.FrontDesk 
{
    /// <summary>
    /// Keeps the sheet being filled and a row/column cursor in fields that both methods read and
    /// advance.
    /// </summary>
    public class CateringForecast
    {
        #region Member Variables
        // Member variables
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based column cursor; each write made with mCol++ moves it one column to the right.
        /// </summary>
        private int mCol= 0;
        /// <summary>
        /// Row cursor; it is reset to 0 for each report, so the header lands on row 1 after the
        /// first increment.
        /// </summary>
        private int mRow= 0;
        private DateTime mStartDate;
        private DateTime mEndDate;
        #endregion

        #region Catering and Forecast Report

        /// <summary>
        /// Fills a fresh sheet on every call, starting again at its top.
        /// </summary>
        public Report CateringForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            string reportTitle;
            List<string> reportDescription = new List<string>();

            reportTitle = "Catering Forecast";

            reportDescription.Add(
                "This report shows a breakdown of arrivals, departures, inhouse guests, vacant rooms and products sold per meal category per day inbetween the user selected period.");
            reportDescription.Add("Items are sorted according to the all transactions effective dates.");

            mExcelView = new ClosedXML(@"Catering Forecast");
            mRow = 0;
            // Fills mExcelView in place; the converter then reads the finished sheet together with
            // the title, the description and the requested period.
            CateringAndForecast(pStartDate, pEndDate);
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, reportDescription, pStartDate, pEndDate);
        }
        #endregion

        #region Catering and Forecast
        /// <summary>
        /// The header's meal-category columns and the per-category subqueries in the SQL are both
        /// built from active entries in GarletorCache.MealCategories in the same order, so the
        /// header lines up with the result columns.
        /// </summary>
        private void CateringAndForecast(DateTime pStartDate, DateTime pEndDate)
        {
            DateTime effDate = DateTime.Today;

            int days;
            int arrivals = 0;
            int departures = 0;
            int inHouse = 0;
            List<int> reservationCounts;
            DataSet resultSet = null;
            int vacant = 0;
            int TotArrivals = 0;
            int TotDepatures = 0;
            int TotInhouse = 0;
            int mealCount = 0;
            int noMealCategories = 0;

            mExcelView.setPageOrientation(false);

            // Sizes eight columns up front: column 1 holds dates as dd/MM/yyyy and is 15 wide, and
            // columns 2 to 8 are 10 wide. Meal columns beyond the eighth keep the sheet's default
            // width.
            mCol = 1;
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

            // The header goes on row 1: five fixed titles, then one title per active meal category
            // from column 6 on.
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setCellValue(mRow, mCol++, "Arrivals");
            mExcelView.setCellValue(mRow, mCol++, "Departures");
            mExcelView.setCellValue(mRow, mCol++, "Inhouse");
            mExcelView.setCellValue(mRow, mCol++, "Vacant");

            // Only active categories are counted in noMealCategories, which later sets how many
            // meal values are read per result row and how many sum formulas are written.
            foreach (GarletorMealCategory mealCategory in GarletorCache.MealCategories)
            {
                if (mealCategory.IsActive)
                {
                    mExcelView.setCellValue(mRow, mCol++, mealCategory.Description);
                    noMealCategories++;
                }
            }

            mRow++;

            // Remembers the first data row (row 2) as the top of each meal column's sum formula.
            int rowTotals = mRow;

            try
            {
                // Builds a T-SQL loop that runs one SELECT per day, so the DataSet holds one table
                // per day with one row each: the date, Arrivals, Depatures, Inhouse, then one
                // count per active meal category. Inhouse counts stays that arrived before the day
                // and depart after it: a 3 to 6 March stay is in house on 4 and 5 March, but not
                // on 3 or 6. All three counts exclude inactive, no-show and cancelled reservations
                // and other venues.
                string sqlString =
                    @"DECLARE @count AS int SET @count=0 WHILE (@count < @tempDaysCount) BEGIN SELECT @Date1,(select COUNT(*) FROM SdReservations (NOLOCK) WHERE SdReservations.IsActive= " +
                    DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID +
                    " AND SdReservations.DateArrival=@Date1 AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + ") AS Arrivals"
                    + ", (select COUNT(*) FROM SdReservations (NOLOCK) WHERE SdReservations.IsActive= " +
                    DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID +
                    " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled +
                    " AND SdReservations.DateDepart=@Date1) AS Depatures" +
                    @", (select COUNT(*) FROM SdReservations (NOLOCK) WHERE SdReservations.IsActive= " +
                    DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID +
                    " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival < @Date1 AND SdReservations.ReservationStatusID<>" +
                    (int)ReservationStatusTypes.Cancelled + ") AS Inhouse,";

                // Uses the same filter and order as the header loop, so the Nth meal subquery
                // feeds the Nth meal column. Each subquery counts uncancelled transactions for
                // products of that category whose DateEffective equals the day's @Date1 value.
                foreach (GarletorMealCategory mealCategory in GarletorCache.MealCategories)
                {
                    if (mealCategory.IsActive)
                    {
                        sqlString += " (select COUNT(*) FROM SdTransactions INNER JOIN GarletorProducts (NOLOCK) ON (SdTransactions.ProductID = GarletorProducts.ProductID) " +
                             "WHERE SdTransactions.DateEffective>=@Date1 " +
                             "AND SdTransactions.DateEffective<=@Date1 AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
                             "AND GarletorProducts.MealCategoryID IS NOT NULL AND GarletorProducts.MealCategoryID = " +
                             mealCategory.MealCategoryID + " ),";
                    }
                }
                // Drops the trailing comma, which the last meal subquery leaves or, when no
                // category is active, the "AS Inhouse," text leaves.
                sqlString = sqlString.Remove(sqlString.Length - 1);
                // Each pass moves @Date1 on by one day; the loop stops after @tempDaysCount
                // passes.
                sqlString += " SET @count = @count + 1; set @Date1 = DATEADD(DAY,1,@Date1) set @Date2 = DATEADD(DAY,1,@Date1) END";

                // Counts the days from the start date to the end date, both included: 1 to 4 March
                // gives 4.
                days = (pEndDate.Date - pStartDate.Date).Days + 1;

                // Pinned to midnight so that @Date1 starts at 00:00 and each DATEADD lands on the
                // next midnight.
                mStartDate = pStartDate.Date;
                mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                List<DBParam> dbParams = new List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@tempDaysCount";
                dbParam.DBType = DbType.Int32;
                dbParam.Value = days;
                dbParams.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = mStartDate;
                dbParams.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = mEndDate;
                dbParams.Add(dbParam);

                // A null result, or one with no tables, writes neither day rows nor totals and
                // leaves only the header.
                resultSet = HelperClass.GetDataSet2(sqlString, dbParams);

                if (resultSet != null)
                {
                    if (resultSet.Tables.Count > 0)
                    {
                        // One table per looped day, in date order, each holding the single row of
                        // that day's SELECT.
                        foreach (DataTable dayTable in resultSet.Tables)
                        {
                            foreach (System.Data.DataRow dr in dayTable.Rows)
                            {
                                int column = 0;

                                // Columns are read by position in SELECT order: 0 is the date, 1
                                // to 3 are the counts, and the meal counts start at index 4.
                                effDate = Utils.SQLObjectGetDateTime(dr[column++]);
                                arrivals = Utils.SQLObjectGetId(dr[column++]);
                                departures = Utils.SQLObjectGetId(dr[column++]);
                                inHouse = Utils.SQLObjectGetId(dr[column++]);

                                TotArrivals += arrivals;
                                TotDepatures += departures;
                                TotInhouse += inHouse;

                                // The returned list is read by position against
                                // GarletorCache.Products, so the two must share the same order;
                                // entries beyond the product cache are ignored.
                                reservationCounts =
                                    GarletorCache.ActiveVenue.CountReservationsOnAllProducts(effDate, effDate.AddDays(1), "",
                                        "", -1);
                                if (reservationCounts != null)
                                {
                                    // Vacant becomes the number of active accommodation products
                                    // with no reservation between effDate and the next day.
                                    for (int productIndex = 0; productIndex < reservationCounts.Count; productIndex++)
                                    {
                                        if (productIndex < GarletorCache.Products.Count)
                                        {
                                            int productID = GarletorCache.Products[productIndex].ProductID;
                                            if (reservationCounts[productIndex] == 0 &&
                                                GarletorCache.IsAccommodation(productID) &&
                                                GarletorCache.Products[productIndex].IsActive)
                                            {
                                                vacant++;
                                            }
                                        }
                                    }
                                }

                                mCol = 1;
                                mExcelView.setRowWrapText(mRow);

                                mExcelView.setCellValue(mRow, mCol++, effDate);
                                mExcelView.setCellValue(mRow, mCol++, arrivals.ToString());
                                mExcelView.setCellValue(mRow, mCol++, departures.ToString());
                                mExcelView.setCellValue(mRow, mCol++, inHouse.ToString());
                                mExcelView.setCellValue(mRow, mCol++, vacant.ToString());

                                // Reads noMealCategories values from result index 4 onward and
                                // writes them from sheet column 6 onward.
                                for (int mealIndex = 0; mealIndex < noMealCategories; mealIndex++)
                                {
                                    mealCount = Utils.SQLObjectGetId(dr[column++].ToString());
                                    mExcelView.setCellValue(mRow, mCol++, mealCount);
                                }
                                // Cleared after each row, so the vacant count is per day and
                                // does not accumulate.
                                vacant = 0;
                                mRow++;
                            }
                        }
                        // The totals row sits under the last day. Columns 2 to 4 get the summed
                        // values, and each meal column gets a sum formula from rowTotals down to
                        // the row above; the Vacant column gets no total. With 3 days, data fills
                        // rows 2 to 4, and row 5 holds formulas summing rows 2 to 4.
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setCellValue(mRow, 1, "Totals");
                        mExcelView.setCellValue(mRow, 2, TotArrivals);
                        mExcelView.setCellValue(mRow, 3, TotDepatures);
                        mExcelView.setCellValue(mRow, 4, TotInhouse);

                        for (int mealIndex = 0; mealIndex < noMealCategories; mealIndex++)
                        {
                            mExcelView.setCellSumFormula(mRow, 6 + mealIndex, rowTotals, 6 + mealIndex, mRow - 1, 6 + mealIndex, 0);
                        }

                        mRow++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception with the same message, with the original kept as
                // the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion
    }
}
