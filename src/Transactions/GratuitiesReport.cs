/*
 * Builds a per-staff gratuities sheet, listing either tips paid in a date range or tips still
 * outstanding, and converts it to a Report. The single method fetches the tips, writes a header
 * row, then walks the list and opens a new group whenever the staff name changes. Each group ends
 * with a bold subtotal row and an outline group over its detail rows, and a grand total follows
 * the last group. When the query returns nothing, one message cell is written instead.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Structs;
using SdlUtils.Enums;

namespace TorteBex.Transactions
{
    public class GratuitiesReport
    {
        //Member Data******************************************************************

        private ClosedXML mExcelView;
        /// <summary>
        /// Cursors start at row 1, column 1, where the header row is written.
        /// </summary>
        private int mCol = 1,
                    mRow = 1;
        //Member Data******************************************************************
        //Function:         GetGratuityReport () 
        //Parameters:       startDate, endDate - Start and End Dates
        //Return Values:    Report
        //Description:      This function contains the printing details for the both tipped and untipped 
        //                  gratuities for a staff member. These untipped gratuities are gratuities that have been 
        //                  assigned to a staff member but not yet paid out 
        public Report GetGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            mExcelView = new ClosedXML("Gratuities Report");
            string reportName = "";
            // Subtotal for the current staff group, zeroed when that group is closed; totalAmount
            // sums every listed tip.
            decimal staffTotalTips = 0;
            decimal totalAmount = 0;
            // First detail row of the current group, used as the top of its outline group.
            int startRow = 0;
            string prevStaffName = "";
            // Stops a subtotal row being written before the first group.
            bool firstTime = true;

            List<string> reportdescription = new List<string>() { "This report generates either a list of all outstanding gratuities to be paid, or a list of gratuities that were paid between a user specified date, depending on the user's choice.",
                                                                   "The report lists the names of the staff members the gratuity is assigned to, the amounts, and a total amount for all gratuities between that period or outstanding." };
            
            // The paid flag drives both this query and the per-tip filter below.
            List<TipInfo> tipTransactions = SdhTransaction.GetTipTransactions(pPaidGratuities, pPaidGratuities, pStartDate, pEndDate);
            
            // The header, the groups and the totals are written only when at least one tip was
            // returned.
            if (tipTransactions.Count > 0)
            {
                //Report Header information 
                if (pPaidGratuities == true)
                    reportName = "Gratuities Report for gratuities paid from " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy");
                else
                    reportName = "Gratuities Report for all outstanding gratuities to be paid";

                // Header row with six columns: Staff Member, Folio, Transaction ID, Date
                // Effective, Terminal and Amount. All use font size 8, and Amount is right-aligned
                // in currency format.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 22);
                mExcelView.setCellValue(mRow, mCol++, "Staff Member");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol++, "Folio");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol++, "Transaction ID");

                mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellValue(mRow, mCol++, "Date Effective");

                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol++, "Terminal");
                                
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellValue(mRow, mCol++, "Amount");

                foreach (TipInfo tipInfo in tipTransactions)
                {
                    // Tips whose paid state differs from the requested one are skipped.
                    if (tipInfo.TipPaid == pPaidGratuities)
                    {
                        // Groups follow consecutive names, so list order decides grouping; a name
                        // that comes back after another name starts a second group.
                        if (prevStaffName != tipInfo.StaffMember)
                        {
                            // Example: the header is in row 1, and two tips for one staff member
                            // fill rows 2–3. A third tip for someone else puts the first subtotal
                            // in row 4 and groups rows 2–3. Row 5 stays blank and the new detail
                            // starts in row 6.
                            if (!firstTime)
                            {
                                mRow++;
                                mExcelView.setRowFontBold(mRow);
                                mExcelView.setCellValue(mRow, 1, prevStaffName);
                                mExcelView.setCellValue(mRow, 6, staffTotalTips);
                                mExcelView.group(startRow, mRow - 1);
                                staffTotalTips = 0;
                                mRow++;
                            }
                            else
                            {
                                firstTime = false;
                            }
                            // Plus one, because this tip's detail row is written only after mRow
                            // is advanced below.
                            startRow = mRow + 1;
                            prevStaffName = tipInfo.StaffMember;
                        }
                        totalAmount += tipInfo.Amount;
                        staffTotalTips += tipInfo.Amount;
                        mRow++;

                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, tipInfo.StaffMember);
                        // The Folio column shows the reservation ID, or "n/a" when it is not
                        // positive.
                        mExcelView.setCellValue(mRow, mCol++, (tipInfo.ReservationID > 0) ? tipInfo.ReservationID.ToString() : "n/a");
                        mExcelView.setCellValue(mRow, mCol++, tipInfo.TransactionID);
                        // Reset on each detail row, so the column ends with a date-only format
                        // instead of the header's date-and-time format.
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mRow, mCol++, tipInfo.DateEffective);
                        mExcelView.setCellValue(mRow, mCol++, tipInfo.POSTerminal);
                        mExcelView.setCellValue(mRow, mCol++, tipInfo.Amount);
                    }
                }

                // Closes the last group the same way the loop closes each earlier one.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, prevStaffName);
                mExcelView.setCellValue(mRow, 6, staffTotalTips);
                mExcelView.group(startRow, mRow - 1);
                // Two steps leave a blank row between the last subtotal and the grand total.
                mRow++;
                mRow++;

                mExcelView.setRowFontBold(mRow);
                // Grand total label in column 5, amount in column 6, and column 6 gets the
                // currency format.
                mExcelView.setCellValue(mRow, 5, (pPaidGratuities==true)? "Total Paid" : "Total Outstanding");
                mExcelView.setCellValue(mRow, 6, totalAmount);
                mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            }
            else
            {
                // Widens the first column so the no-data message fits.
                mExcelView.setColWidth(mCol, 50);
                mExcelView.setCellValue(1, 1, "There are no " + ((pPaidGratuities == true)? "gratuities paid for selected period." : "outstanding gratuities to be paid."));
            }

            // The same date range is passed in both modes, though only the paid title mentions it.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, reportdescription, pStartDate, pEndDate); 
        }
    }
}
