/*
 * Lists every agent rate of each active account whose type ID is 2 or more, one spreadsheet row
 * per rate, showing account name, rate name and commission. Accounts and rate names come from
 * GarletorCache, and the rates are loaded per account through SdhAccountRates. The sheet is then
 * converted into the returned Report.
 */
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SBase;

namespace TorteBex.Companies
{
    public class AgentRates
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Replaced for each account in the loop, so it holds only the rates of the account being
        /// written.
        /// </summary>
        private SdhAccountRates mAccountRates;

        public Report GetAgentRatesReport()
        {
            int lRow = 1;
            
            mExcelView = new ClosedXML("Agent Rates");
            // Explanation lines passed to the converter; the second one includes the generation
            // time.
            List<string> lStringValues = new List<string> { "This report generates a list of all rates linked to the existing company/ travel agent / tour operator accounts, ", "as well as the commission basis associated with each rate per account that was set up until the: " + System.DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss") };
            mExcelView.setRowFontBold(lRow);
            mExcelView.setColFontSize(1, 8);
            mExcelView.setCellValue(lRow, 1, "Account");

            mExcelView.setColFontSize(2, 8);
            mExcelView.setCellValue(lRow, 2, "Ratename");

            mExcelView.setColAlignment(3, HorizontalAlignment.Right);
            mExcelView.setColFontSize(3, 8);
            mExcelView.setCellValue(lRow, 3, "Commission");

            mExcelView.setColWidth(1, 40);
            mExcelView.setColWidth(2, 20);
            mExcelView.setColWidth(3, 12);
            lRow++;

            if (GarletorUtils.GarletorCache.Accounts != null)
            {
                foreach (GarletorUtils.Structs.AccountsStruct lAccount in GarletorUtils.GarletorCache.Accounts)
                {
                    // Inactive accounts and accounts with type IDs below 2 are skipped.
                    if (lAccount.mIsActive && lAccount.mAccountTypeID >= 2)
                    {
                        mAccountRates = new SdhAccountRates(lAccount.mAccountID);
                        if (mAccountRates != null && mAccountRates.AgentRates != null)
                        {
                            foreach (GarletorUtils.Structs.AccountRatesInfo lRate in mAccountRates.AgentRates)
                            {
                                if (GarletorUtils.GarletorCache.RateNames != null)
                                {
                                    // Linear search of the cached rate names. The break stops at
                                    // the first match, so a rate gives at most one row, and a rate
                                    // whose name ID is not in the cache gives none.
                                    foreach (GarletorUtils.SdhRateName lRateName in GarletorUtils.GarletorCache.RateNames)
                                    {
                                        if (lRate.mRateNameID == lRateName.RateNameID)
                                        {
                                            mExcelView.setCellValue(lRow, 1, lAccount.mName);
                                            mExcelView.setCellValue(lRow, 2, lRateName.Name);
                                            mExcelView.setCellValue(lRow, 3, lRate.mCommission);
                                            lRow++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Start and end are both the current time, since this report covers no date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Agent Rates", lStringValues, System.DateTime.Now, System.DateTime.Now);
        }
    }
}
