/*
 * Builds a departmental revenue report as a spreadsheet and hands it to the report converter.
 * ManageDepartmentReport walks a fixed series of sections in order: income split into
 * Accommodation, Conference, Other and POS, then Expenses, Payments Received and Payments Made.
 * For each line of a section it builds a SQL filter fragment and calls getTaxAmount, which sums
 * the matching SdTransactions rows into exclusive, tax and inclusive amounts. Lines with a
 * non-zero exclusive amount are written to the sheet, and all three figures go into a section
 * accumulator that rolls into report-wide totals when the section's total row is written. Row and
 * column positions are local cursors that each write advances, so the order of the steps fixes the
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClosedXML;
using System.Windows.Forms;
using GarletorUtils.Structs;
using DatabaseHandlers;
using TorteBex.ReportConverter;



namespace TorteBex.Revenue
{
    /// <summary>
    /// Produces one report per call of ManageDepartmentReport. That method sets pPayByEff before
    /// any query uses it, so its value comes from the current call.
    /// </summary>
    public class ManageDepartment
    {

        /// <summary>
        /// Receives the three outputs of one getTaxAmount call. The same local is reused for every
        /// line, and each call overwrites all three fields.
        /// </summary>
        public struct TaxAmountStruct
        {
            /// <summary>
            /// Inclusive amount less the sum of Tax1 to Tax5, as derived in getTaxAmount.
            /// </summary>
            public decimal ExclTax;
            /// <summary>
            /// Sum of SdTransactions.Amount over the matching rows.
            /// </summary>
            public decimal InclTax;
            /// <summary>
            /// Sum of the five tax columns over the matching rows.
            /// </summary>
            public decimal Tax;
        }

        private ClosedXML mExcelView;
        private int mCol, mRow;
        /// <summary>
        /// Copied from pEffective at the start of each report and passed to every getTaxAmount
        /// call. It decides whether payment rows are selected by DateEffective or by BankDate.
        /// </summary>
        private bool pPayByEff;
        /// <summary>
        /// Builds the report for pStartDate to pEndDate. pEffective chooses effective dates rather
        /// than bank dates for payment rows. pBank is not read here. Sections are written top to
        /// bottom, and the totals of each section roll into the running vReportNetTotal,
        /// vReportTaxTotal and vReportGrossTotal.
        /// </summary>
        public Report ManageDepartmentReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank)
        {
            string vHeading;
            // Passed to the converter along with the heading and the period. The first entry
            // repeats the heading, and the next two describe how figures are selected.
            List<string> lstReasons = new List<string>();

            // Set before any query so that every getTaxAmount call in this run uses the same date
            // mode.
            pPayByEff = pEffective;

            vHeading = "Manage by Department";
            lstReasons.Add("Manage by Department");
            lstReasons.Add("This report displays all income where the effective date of the transaction falls between the user specified period, and is summarised per category and split into Accommodation, Conference and POS sections.");
            lstReasons.Add("Expenses are grouped by expense types. For payments, the option is given to generate according to Effective or Bank Dates of payments and these are grouped by payment types.");

            // This value goes to every getTaxAmount call. A value above zero switches both the
            // opening balance block and getTaxAmount to recon-based selection. Any other value
            // uses the date period.
            int vSalesReconID = -1;  // -1 for within range 
            // Declarations     
            mCol = 1; // Start Column
            mRow = 1; // Start Row

            ClosedXML vExcel = null;

            // The workbook is built in memory and is only handed to the converter after the whole
            // try block has run.
            vExcel = new ClosedXML("Manage by Department");

            // Row cursor, 1-based. A line that completes a row writes with vRowIndex++, so the
            // cursor always points at the next free row.
            int vRowIndex = 1;
            int vCol = 1;
            // Section accumulators: exclusive, gross and tax totals of the section being written.
            // They are zeroed after each section total row.
            decimal vTotal = 0;
            decimal vGrossTotal = 0;
            decimal vTaxTotal = 0;
            // Report-wide totals. Each section's accumulators are added here when its total row is
            // written, and they feed the Total Income, Daily Total and Grand Total rows.
            decimal vReportGrossTotal = 0;
            decimal vReportTaxTotal = 0;
            decimal vReportNetTotal = 0;

            string vCurrencyFormat;
            string vWhere;

            DataTable vDataTable;

            // Each getTaxAmount call assigns all three fields through out arguments, which is what
            // makes t definitely assigned before its fields are read.
            TaxAmountStruct t;

            try
            {
                // Set Page Setup Options
                vExcel.setPageOrientation(true);

                // Set Column Widths
                vExcel.setColWidth(vCol, 20);
                // vRowIndex is still 1 here, so these calls size columns 2 to 6.
                vExcel.setColWidth(vRowIndex + 1, 20);
                vExcel.setColWidth(vRowIndex + 2, 20);
                vExcel.setColWidth(vRowIndex + 3, 20);
                vExcel.setColWidth(vRowIndex + 4, 20);
                vExcel.setColWidth(vRowIndex + 5, 20);


                //Set currency formats
                vCurrencyFormat = vExcel.getCurrencyFormat();
                // Columns 4 to 6 hold the amounts. Column 4 is used on every line, and columns 5
                // and 6 are used only on the total rows that show VAT and Total Incl.
                vExcel.setColFormat(4, vCurrencyFormat);
                vExcel.setColFormat(5, vCurrencyFormat);
                vExcel.setColFormat(6, vCurrencyFormat);
                vExcel.setColAlignment(4, HorizontalAlignment.Right);
                vExcel.setColAlignment(5, HorizontalAlignment.Right);
                vExcel.setColAlignment(6, HorizontalAlignment.Right);

                // Bold header col
                vExcel.setColFontBold(1);
                // Columns 1 and 2 carry the section and subgroup labels.
                vExcel.setColFontBold(2);

                // The cursor moves from 1 to 3. Row 1 is left free for the Income summary, which
                // is written back once all income sections have been summed.
                vRowIndex++;
                vRowIndex++;

                #region Headings & Opening Balance
                // Stays 0 unless the recon block below loads it. It is added to the net and gross
                // figures of the Grand Total row.
                decimal vOpeningBalance = 0;

                // The opening balance row is written only for a positive recon ID.
                if (vSalesReconID > 0)
                {
                    vCol = 1;

                    // The recon ID is concatenated into the SQL text. Only the first row's first
                    // column is read.
                    vDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT OpeningBalance FROM SdSalesRecon WHERE SalesReconID = " + vSalesReconID.ToString(), ""));
                    if (vDataTable.Rows.Count > 0)
                    {
                        vOpeningBalance = SBase.Utils.SQLObjectGetDecimal(vDataTable.Rows[0].ItemArray[0]);
                    }


                    vExcel.setRowFontBold(vRowIndex);
                    // The label goes in column 1 and the balance in column 2. Column 2 gets its
                    // own currency format here because the column-wide formats cover only columns
                    // 4 to 6.
                    vExcel.setCellValue(vRowIndex, vCol++, "Opening Balance");
                    vExcel.setCellFormat(vRowIndex, vCol, vExcel.getCurrencyFormat());
                    vExcel.setCellValue(vRowIndex++, vCol, vOpeningBalance.ToString("0.00"));

                }
                #endregion



                #region Accommodation


                //**********************Accommodation*****************************


                vCol = 1;
                // The section accumulators are reset twice in a row. vReportNetTotal,
                // vReportTaxTotal and vReportGrossTotal start the report-wide totals at zero here.
                vTotal = 0;
                vGrossTotal = 0;
                vTaxTotal = 0;
                vReportNetTotal = 0;
                vReportTaxTotal = 0;
                vReportGrossTotal = 0;

                // Writes a small bold right-aligned header with "Total Excl" in column 4, above
                // the amount column, then moves to the next row.
                vCol = 4;
                vRowIndex++;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setRowFontSize(vRowIndex, 8);
                vExcel.setRowAlignment(vRowIndex, HorizontalAlignment.Right);
                vExcel.setCellValue(vRowIndex++, vCol++, "Total Excl");

                vCol = 1;
                vTotal = 0;
                vGrossTotal = 0;
                vTaxTotal = 0;
                vReportNetTotal = 0;
                vReportTaxTotal = 0;
                vReportGrossTotal = 0;
                // The section name goes in column 1. The first accommodation type that has a
                // non-zero amount shares this row in column 2.
                vExcel.setCellValue(vRowIndex, vCol++, "Accommodation");

                //Room Type

                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    // Only active product types of the Accommodation kind get a line. Each
                    // matching type costs one query.
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.Accommodation)
                    {

                        // Type rows put the name in column 2, skip column 3 and put the amount in
                        // column 4. The subgroup lines below use column 3 for the name instead.
                        vCol = 2;
                        // A transaction's CategoryID, when set, overrides the product's own type.
                        // Only uncategorised rows fall back to GarletorProducts.ProductTypeID.
                        vWhere = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " +  type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        // A line is written only when its exclusive amount is non-zero, so the
                        // cursor moves only for written lines. The three figures are added to the
                        // totals whether or not the line is shown.
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vCol++;
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal  += t.Tax;
                        vGrossTotal  += t.InclTax;
                    }
                }
                //Reservations - Extras Income (ExcI POS)
                vRowIndex++;
                vCol = 2;
                // A subgroup label shares its row with the first item written under it. For
                // example, with the label on row 10 and two non-zero types, the items go on rows
                // 10 and 11, the cursor ends on 12, and the vRowIndex++ before the next label
                // leaves row 12 blank.
                vExcel.setCellValue(vRowIndex, vCol++, "Extras(excl POS) ");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    // The extras lines loop over POS-kind product types, not accommodation types.
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // Counts non-POS-tab transactions transferred from a reservation that has
                        // both IsConference and IsConfRoom false. Product 3 is left out here; the
                        // Cancellation Fees line reports it by filtering ProductID = 3.
                        vWhere = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + " And   R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " ) AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;

                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Swopped in POS");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // Counts consumed transactions on non-conference reservations. Only
                        // IsConference is checked here, not IsConfRoom, unlike the extras filter
                        // above.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Levies");
                // The Levies line has no item name, so vCol is stepped from 3 to 4 and the amount
                // lands in the amount column.
                vCol++;

                // A single query, not a loop per type: every non-POS-tab transaction with a LevyID
                // on a non-conference reservation.
                vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.LevyID is not null";
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;





                vRowIndex++;
                //Gratuities

                vCol = 2;
                // vCol is not advanced after this label. The loop sets it to 3 for the item name.
                vExcel.setCellValue(vRowIndex, vCol, "Gratuities");

                foreach (GarletorUtils.GarletorExpenseType Exp in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    // Only the active expense type whose ID is 26 is queried. If no active type
                    // has that ID, nothing is queried and nothing is added to the totals.
                    if (Exp.IsActive && Exp.ExpenseTypeID == 26)
                    {
                        vCol = 3;
                        // Limited to non-POS-tab rows of that expense type on non-conference
                        // reservations.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + Exp.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Exp.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }
                vRowIndex++;

                //Cancellation Fees
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Cancellation Fees");
                vCol++;
                // ProductID 3 on non-conference reservations, with no PosTabID condition.
                vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ProductID=" + 3;
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;

                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                // Three increments take vCol from 1 to 4, so the section total sits in the amount
                // column under the "Total Excl" heading.
                vExcel.setCellValue(vRowIndex, vCol++, "Total Accommodation");
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));


                vCol = 1;
                // Rolls the section into the report totals. The chained assignment on the next
                // lines then sets all three section accumulators to zero.
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;


                //**********************Conference*****************************
                vRowIndex++;

                vCol = 1;
                vExcel.setCellValue(vRowIndex, vCol++, "Conference");
               
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    // The Conference types are matched by the same category rule as the
                    // Accommodation types.
                    if (type.IsActive && (type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.Conference))
                    {
                        //Conference

                        vCol = 2;
                        // This filter has no reservation condition. Every transaction of a
                        // Conference type in the period is counted, whatever it is attached to.
                        vWhere = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vCol++;
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }
                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Extras(excl POS) ");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // Takes reservations with IsConference or IsConfRoom true. This is the
                        // complement of the accommodation extras filter, so for non-null flags
                        // each transferred reservation falls into exactly one of the two lines.
                        vWhere = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where (R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR R.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + " )) AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Swopped in POS");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // Same as the accommodation swopped line but for reservations with
                        // IsConference true. IsConfRoom is not considered.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Levies");
                vCol++;

                // The conference counterpart of the accommodation levies query. It uses the
                // unaliased subquery form and tests IsConference true.
                vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select ReservationID from SdReservations where IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.LevyID is not null";
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;

                
                vRowIndex++;

                //Gratuities

                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Gratuities");

                foreach (GarletorUtils.GarletorExpenseType Exp in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    if (Exp.IsActive && Exp.ExpenseTypeID == 26)
                    {
                        vCol = 3;
                        // Gratuity rows on conference reservations, excluding POS tab rows.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + Exp.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Exp.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;

                //Cancellation Fees
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Cancellation Fees");
                vCol++;
                // Cancellation rows on conference reservations. Together with the accommodation
                // line, this covers product 3 on any reservation with a non-null IsConference.
                vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ProductID=" + 3;
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;


                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Conferences");
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                vCol = 1;
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;

                //**********************Other*****************************
                vRowIndex++;


                vCol = 1;
                // "Other" in column 1, with the Debtors subgroup label in column 2 of the same
                // row.
                vExcel.setCellValue(vRowIndex, vCol++, "Other");

                //Debtors
                vExcel.setCellValue(vRowIndex, vCol++, "Debtors (excl POS Postings)");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && (type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS))
                    { 
                    vCol = 3;
                    // Debtors: no reservation, an account present, and not from a POS tab.
                    vWhere = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                         if (t.ExclTax != 0)
                         {
                             vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                             vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                         }
                         vTotal += t.ExclTax;
                         vTaxTotal += t.Tax;
                         vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Casual Sales");
              

                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && (type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS))
                    {
                        vCol = 3;
                        // Casual sales: neither reservation nor account, and not from a POS tab.
                        vWhere = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                //Levies
                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Levies");
                vCol++;

                // Levies with no reservation and no POS tab, whether or not an account is set.
                vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.LevyID is not null";
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;





                vRowIndex++;

                //Gratuities

                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Gratuities");

                foreach (GarletorUtils.GarletorExpenseType Exp in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    if (Exp.IsActive && Exp.ExpenseTypeID == 26)
                    {
                        vCol = 3;
                        // Gratuities with no reservation and no POS tab, whether or not an account
                        // is set.
                        vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.ExpenseTypeID=" + Exp.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Exp.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Other");
               
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                vCol = 1;
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;




                //**********************POS*****************************


                vRowIndex++;


                vCol = 1;
                vExcel.setCellValue(vRowIndex, vCol++, "POS");
                vCol++;

                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && (type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS))
                    {

                        vCol = 3;
                        // Direct POS sales: POS tab rows with neither reservation nor account.
                        // Postings to reservations and accounts are reported on the lines that
                        // follow.
                        vWhere = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "POS Posting to Reservations");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // Consumed charges are left out in both branches; they are counted under
                        // Swopped in POS.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + ") OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }
                
                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "POS Posting to Conference");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        vCol = 3;
                        // The conference counterpart of the line above: POS tab rows on
                        // reservations with IsConference true, excluding product 3 and consumed
                        // rows.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3 + " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + ") OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "POS Posting to Accounts");
                foreach (GarletorUtils.SdhProductType type in GarletorUtils.GarletorCache.ProductTypes)
                {
                    if (type.IsActive && type.ProductTypeType == GarletorUtils.Enums.ProductTypeTypes.POS)
                    {
                        //POS Consumption transferred to Account Cash Sales   & Debtors 
                        vCol = 3;
                        // POS tab rows posted to an account without a reservation.
                        vWhere = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + type.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + type.ProductTypeID + ")))";
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;

                        
                    }
                }

                //Levies
                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol++, "Levies");
                vCol++;

                // Counts every POS tab levy, with no reservation or account condition.
                vWhere = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.LevyID is not null";
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;
                
                
                
                
                vRowIndex++;

                //Gratuities

                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Gratuities");

                foreach (GarletorUtils.GarletorExpenseType Exp in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    if (Exp.IsActive && Exp.ExpenseTypeID == 26)
                    {
                        vCol = 3;
                        // Counts every POS tab row of the chosen expense type, with no reservation
                        // or account condition.
                        vWhere = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + Exp.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Exp.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                // The POS total is written like the other section totals, in column 4, before the
                // POS section is rolled into the report totals.
                vExcel.setCellValue(vRowIndex, vCol++, "Total POS");
                
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                vCol = 1;
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;


                // Header row for the income summary, labelling columns 4, 5 and 6 to match the
                // three figures written on the next row.
                vCol = 4;
                vRowIndex++;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setRowFontSize(vRowIndex, 8);
                vExcel.setRowAlignment(vRowIndex, HorizontalAlignment.Right);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Excl");
                vExcel.setCellValue(vRowIndex, vCol++, "VAT");
                vExcel.setCellValue(vRowIndex, vCol, "Total Incl");


                vCol = 1;

                vRowIndex++;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Income");

                vCol++;
                vCol++;


                // Writes the net, tax and gross income totals across columns 4, 5 and 6. At this
                // point the report totals hold only the four income sections.
                vExcel.setCellValue(vRowIndex, vCol++, vReportNetTotal.ToString("0.00"));
                vExcel.setCellValue(vRowIndex, vCol++, vReportTaxTotal.ToString("0.00"));
                vExcel.setCellValue(vRowIndex++, vCol++, vReportGrossTotal.ToString("0.00"));


                vCol = 1;
                // Goes back to row 1, left free at the start, and writes the gross income there in
                // column 2 with its own currency format. This has to happen after the POS roll-up
                // so that the figure covers every income section.
                vExcel.setRowFontBold(1);
                vExcel.setCellValue(1, vCol++, "Income");
                vExcel.setCellFormat(1, vCol, vExcel.getCurrencyFormat());
                vExcel.setCellValue(1, vCol, vReportGrossTotal.ToString("0.00"));

                #endregion

                #region Expenses

                //**********************Expenses*****************************



                vCol = 1;
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;
                vRowIndex++;
                vExcel.setRowFontBold(vRowIndex);
                // "Expenses" in column 1. The first written expense type shares this row in column
                // 3.
                vExcel.setCellValue(vRowIndex, vCol++, "Expenses");
                foreach (GarletorUtils.GarletorExpenseType type in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    // Every active expense type is listed except those with these IDs. Type 26 is
                    // reported on the Gratuities lines and type 6 on Commission Paid, so leaving
                    // them out keeps them from being counted twice in the Daily Total.
                    if (type.IsActive && type.ExpenseTypeID != 26
                        && type.ExpenseTypeID != 6
                        && type.ExpenseTypeID != 12
                        && type.ExpenseTypeID != 10
                        && type.ExpenseTypeID != 11
                        && type.ExpenseTypeID != 7
                        )
                    {

                        vCol = 3;
                        // The expense lines filter only on the type. There is no reservation,
                        // account or POS tab condition.
                        vWhere = " AND SdTransactions.ExpenseTypeID=" + type.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, type.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }
                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Expenses");
                
                vCol++;
                vCol++;

                // Total Expenses is written in column 4, and then the section is added to the
                // report totals like an income section.
                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;

                #endregion
                #region Payments

                //**********************Payments*****************************

                vRowIndex++;
                vCol = 1;

                vExcel.setCellValue(vRowIndex, vCol++, "Payments Received");
                // "Payments Received" in column 1, with the first subgroup label in column 2 of
                // the same row.
                vExcel.setCellValue(vRowIndex, vCol++, "Deposit Accommodation");
                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                        vCol = 3;
                        // The DATEADD/DATEDIFF pair truncates DateEffective to midnight before
                        // comparing it with BankDate. For example, a payment effective at 14:30
                        // becomes midnight of that day. It counts here only if that day is after
                        // its BankDate; otherwise it falls on the Accommodation payments line,
                        // which uses <=.
                        vWhere = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Deposit Conference");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                       vCol = 3;
                        // Matches on Conf_ReservationID rather than ReservationID, and has no
                        // PosTabID condition. It uses the same day-versus-BankDate rule as the
                        // accommodation deposit line.
                        vWhere = " AND SdTransactions.Conf_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Accommodation");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                       
                        vCol = 3;
                        // Takes non-POS-tab payments on non-conference reservations whose
                        // effective day is on or before BankDate. This complements the Deposit
                        // Accommodation line.
                        vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Conference");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                        vCol = 3;
                        // As on the accommodation line, only the date of DateEffective is compared.
                        vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Debtors");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                        vCol = 3;
                        // Payments with no reservation and an account present, not from a POS tab.
                        // No date comparison with BankDate is made.
                        vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is not null AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Casual Sales");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                        vCol = 3;
                        // Payments with neither reservation nor account, not from a POS tab.
                        vWhere = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is null AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "POS Payments");

                foreach (GarletorUtils.GarletorPaymentType Pay in GarletorUtils.GarletorCache.PaymentTypes)
                {
                    if (Pay.IsActive)
                    {
                        vCol = 3;
                        // Every POS tab payment of the type, with no reservation or account
                        // condition.
                        vWhere = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.PaymentTypeID = " + Pay.PaymentTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Pay.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);

                vExcel.setCellValue(vRowIndex, vCol++, "Total Payments");
               
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                // Payments Received is added into the report totals as returned by getTaxAmount;
                // no sign is changed in this method.
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;
                #endregion
                #region Payments made
                //**********************Payments Made*****************************
                vRowIndex++;
                vCol = 1;
                vExcel.setCellValue(vRowIndex, vCol++, "Payments Made");
                // "Refund" goes in column 2 without advancing vCol. The loop sets column 3 for
                // each name.
                vExcel.setCellValue(vRowIndex, vCol, "Refund");
                foreach (GarletorUtils.GarletorExpenseType Exp in GarletorUtils.GarletorCache.ExpenseTypes)
                {
                    // Only active expense types flagged ShowAsRefund get a Refund line. This loop
                    // does not use the exclusion list of the Expenses section.
                    if (Exp.IsActive && Exp.ShowAsRefund)
                    {
                        vCol = 3;
                        vWhere = " AND SdTransactions.ExpenseTypeID=" + Exp.ExpenseTypeID;
                        getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                        if (t.ExclTax != 0)
                        {
                            vExcel.setCellValue(vRowIndex, vCol++, Exp.Name);
                            vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                        }
                        vTotal += t.ExclTax;
                        vTaxTotal += t.Tax;
                        vGrossTotal += t.InclTax;
                    }
                }

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Commission Paid");


                vCol = 3;
                // Expense type 6 is queried once without a type loop. This is the type left out of
                // the Expenses list.
                vWhere = " AND SdTransactions.ExpenseTypeID=" + 6;
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    // No item name is written, so vCol moves from 3 to 4 for the amount. When the
                    // amount is zero, nothing is written and the next vRowIndex++ moves past the
                    // label row.
                    vCol++;
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;

                vRowIndex++;
                vCol = 2;
                vExcel.setCellValue(vRowIndex, vCol, "Payouts (Suppliers)");


                vCol = 3;
                // This line filters on the supplier payment type, not on an expense type.
                vWhere = " AND SdTransactions.PaymentTypeID=" + (int)GarletorUtils.Enums.PaymentType.SUPPLIER;
                getTaxAmount(vSalesReconID, pPayByEff, pStartDate, pEndDate, vWhere, out t.ExclTax, out t.Tax, out t.InclTax);
                if (t.ExclTax != 0)
                {
                    vCol++;
                    vExcel.setCellValue(vRowIndex++, vCol++, t.ExclTax.ToString("0.00"));
                }
                vTotal += t.ExclTax;
                vTaxTotal += t.Tax;
                vGrossTotal += t.InclTax;

                vRowIndex++;
                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Payments Made");
                
                vCol++;
                vCol++;

                vExcel.setCellValue(vRowIndex++, vCol++, vTotal.ToString("0.00"));

                // Leaves one blank row between Total Payments Made and the final header.
                vRowIndex++;

                // After this roll-up, the report totals hold all six sections: four income,
                // expenses, payments received and payments made.
                vReportNetTotal += vTotal;
                vReportTaxTotal += vTaxTotal;
                vReportGrossTotal += vGrossTotal;
                vGrossTotal = 0;
                vTotal = vTaxTotal = vGrossTotal;

                //Bold font
                vCol = 4;
                // Header for the closing totals, labelling columns 4 to 6 as on the income summary
                // header.
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setRowFontSize(vRowIndex, 8);
                vExcel.setRowAlignment(vRowIndex, HorizontalAlignment.Right);
                vExcel.setCellValue(vRowIndex, vCol++, "Total Excl");
                vExcel.setCellValue(vRowIndex, vCol++, "VAT");
                vExcel.setCellValue(vRowIndex++, vCol++, "Total Incl");

                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Daily Total");
                
                vCol++;
                vCol++;

                // The Daily Total is the plain sum of every section's figures, as each
                // getTaxAmount call returned them.
                vExcel.setCellValue(vRowIndex, vCol++, vReportNetTotal.ToString("0.00"));
                vExcel.setCellValue(vRowIndex, vCol++, vReportTaxTotal.ToString("0.00"));
                vExcel.setCellValue(vRowIndex++, vCol++, vReportGrossTotal.ToString("0.00"));
                vRowIndex++;


                vCol = 1;
                vExcel.setRowFontBold(vRowIndex);
                vExcel.setCellValue(vRowIndex, vCol++, "Grand Total");
                
                vCol++;
                
                vCol++;


                // The opening balance is added to the net and gross figures but not to tax. For
                // example, a net of 800.00 with an opening balance of 50.00 shows 850.00, and the
                // tax figure stays as it is.
                vExcel.setCellValue(vRowIndex, vCol++, (vReportNetTotal + vOpeningBalance).ToString("0.00"));
                vExcel.setCellValue(vRowIndex, vCol++, vReportTaxTotal.ToString("0.00"));
                vExcel.setCellValue(vRowIndex++, vCol++, (vReportGrossTotal + vOpeningBalance).ToString("0.00"));

                
                #endregion

            }
            catch (Exception ex)
            {
                // Wraps any failure in a plain Exception with the same message and keeps the
                // original as InnerException. No workbook is converted in that case.
                throw new Exception(ex.Message, ex);
            }

            // The heading, the reason list and the period go to the converter together with the
            // finished workbook, and its Report is returned.
            return ReportConverter.Converter.ConvertFromExcel(vExcel, vHeading, lstReasons, pStartDate, pEndDate);
        }

        /// <summary>
        /// Sums Amount and Tax1 to Tax5 of SdTransactions (left-joined to GarletorProducts so
        /// callers can filter on GarletorProducts.ProductTypeID) under the base period filter plus
        /// pWhereStr. Amount is read as the tax-inclusive figure and the exclusive figure is
        /// derived as Amount less the five tax columns. Example: Amount 115.00 with Tax1 15.00 and
        /// the other taxes zero gives amountInc 115.00, tax 15.00, amountExcl 100.00. All three
        /// outputs stay 0 when no row comes back, and SQL SUM over no matching rows returns NULL,
        /// which is passed through SQLObjectGetDecimal.
        /// </summary>
        private static void getTaxAmount(int pReconID, bool pPayByEff, DateTime pStartDate, DateTime pEndDate, string pWhereStr, out decimal amountExcl, out decimal tax, out decimal amountInc) 
        {
            string mSelSQL;

            // Moves the end to the last second of its day, so any time on the end date becomes
            // 23:59:59 that day. This reassigns only the local copy, and the caller passes the
            // same value for every line.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // Starts the outputs at zero so that they are defined even if the query returns no
            // rows.
            amountExcl = 0;
            tax = 0;
            amountInc = 0;

            try
            {

                // Matches the recon test in ManageDepartmentReport: a positive ID selects by
                // recon, and anything else selects by period.
                if (pReconID > 0)
                {
                    // Rows booked to the recon count positive, and rows whose
                    // Reversed_SalesReconID matches count negative. For example, a 100.00 row in
                    // the recon plus a reversed 30.00 row gives 70.00. The period is not part of
                    // this query.
                    mSelSQL = "SELECT SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Amount ELSE (SdTransactions.Amount * -1) END),"
                        + "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax1 ELSE (SdTransactions.Tax1 * -1) END),"
                        + "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax2 ELSE (SdTransactions.Tax2 * -1) END),"
                        + "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax3 ELSE (SdTransactions.Tax3 * -1) END),"
                        + "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax4 ELSE (SdTransactions.Tax4 * -1) END),"
                        + "SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID.ToString() + " THEN SdTransactions.Tax5 ELSE (SdTransactions.Tax5 * -1) END) "
                    + "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID "
                    + "WHERE (SdTransactions.SalesReconID = " + pReconID.ToString() + " OR SdTransactions.Reversed_SalesReconID = " + pReconID.ToString() + ")";
                }
                else
                {
                    // Without GROUP BY, the SUMs return a single row, so the row loop below runs
                    // once.
                    mSelSQL = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5) "
                        + "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID "
                        + "WHERE ";
                    if (pPayByEff)
                    {
                        // In effective mode, every row, payment or not, is selected by
                        // DateEffective inside the widened period.
                        mSelSQL += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                    }
                    else
                    {
                        // In bank mode, only payment rows switch to BankDate. Rows with no
                        // PaymentTypeID are still selected by DateEffective, so income and expense
                        // lines read the same in both modes. The BankDate bound on the next line
                        // uses < against the adjusted end, while the DateEffective bounds use <=.
                        mSelSQL += " ((SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate)";
                        mSelSQL += " OR (SdTransactions.PaymentTypeID is not null and BankDate >= @StartDate and BankDate < @EndDate))";
                    }
                    // In period mode, rows with a Cancel_TransactionID are left out. The recon
                    // query has no such condition.
                    mSelSQL += " AND SdTransactions.Cancel_TransactionID IS NULL";
                }

                // Each caller's fragment begins with " AND ", because it is appended straight
                // after the last WHERE condition. A fragment without that prefix would produce
                // invalid SQL.
                mSelSQL += pWhereStr;

              
                List<DBParam> parameters = new List<DBParam>();
                DBParam param = new DBParam();

                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                // The start is cut to midnight. Together with the widened end, this makes the
                // period cover whole days from pStartDate to pEndDate.
                param.Value = pStartDate.Date;
                parameters.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                parameters.Add(param);


                // The dates are sent as DateTime parameters, while the caller's filter fragment is
                // part of the SQL text.
                DataTable dataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mSelSQL, parameters));
                foreach (DataRow r in dataTable.Rows)
                {
                    // Column 0 is the summed Amount, read as the inclusive figure. Columns 1 to 5
                    // are Tax1 to Tax5, added together into tax.
                    amountInc = SBase.Utils.SQLObjectGetDecimal(r.ItemArray[0]);
                    tax = SBase.Utils.SQLObjectGetDecimal(r.ItemArray[1]);
                    tax += SBase.Utils.SQLObjectGetDecimal(r.ItemArray[2]);
                    tax += SBase.Utils.SQLObjectGetDecimal(r.ItemArray[3]);
                    tax += SBase.Utils.SQLObjectGetDecimal(r.ItemArray[4]);
                    tax += SBase.Utils.SQLObjectGetDecimal(r.ItemArray[5]);
                    // The exclusive amount is derived, not selected. It depends on Amount already
                    // including all five taxes.
                    amountExcl = amountInc - tax;
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with the same message and the original as
                // InnerException. The out values are not usable when this is thrown.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
