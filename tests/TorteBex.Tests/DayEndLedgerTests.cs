/*
 * Checks that the debtor, deposit and guest day-end ledgers flatten their printing data the same
 * way. Build fills each kind of printing data with the same two summary rows and three details.
 * AssertLedger then checks the shared layout: the header, label and date lines in the description,
 * one section, and each summary row followed by its details in order. Each test adds the cell that
 * only its ledger carries.
 */
using System.Collections.Generic;
using System.Linq;
using GarletorUtils.DayEndAnalysisClass;
using TorteBex;
using TorteBex.Day_End;
using Xunit;

namespace TorteBex.Tests
{
    public class DayEndLedgerTests
    {
        // Two summary rows, "Smith" and "Jones"; Smith has a payment and a plain charge, Jones an
        // interest charge. The details stand in two lists, Jones's before Smith's second one.
        private static TData Build<TData, TRow>(System.Func<string, TRow> pSummary)
            where TData : PrintingData<TRow>, new() where TRow : LedgerRow, new()
        {
            // Summary rows are bold with a DR of 100.00. Their tag description is the name that
            // detail rows refer to.
            TData lData = new TData();
            lData.itemData.Labels = new LedgerLabels { GuestLabel = "All guests", DpLabel = "All deposits", Date = "01/03/2024" };
            foreach (string lName in new[] { "Smith", "Jones" })
            {
                TRow lRow = pSummary(lName);
                lRow.FontBold = true;
                lRow.DR = "100.00";
                lRow.Tag = new RowTag { Description = lName };
                lData.itemData.Rows.Add(lRow);
            }
            // A detail belongs to a summary row through SubRowDropDownName, not through the list
            // it sits in, and carries a CR of 10.00.
            TRow Detail(string pOwner, string pText, tranType pType) =>
                new TRow { SubRowDropDownName = pOwner, Description = pText, CR = "10.00", TransTypeID = pType };
            lData.SubItemData.Add(new List<TRow> { Detail("Smith", "Cash payment", tranType.Payment), Detail("Jones", "Interest", tranType.InterestCharged) });
            lData.SubItemData.Add(new List<TRow> { Detail("Smith", "Room charge", tranType.Charge) });
            return lData;
        }

        private static void AssertLedger(Report pReport, string pHeader, string pLabelLine, int pColumns)
        {
            Assert.Equal(pHeader, pReport.Header);
            Assert.Contains(pLabelLine, pReport.Description);
            Assert.Contains("Day-end Date:01/03/2024", pReport.Description);
            Report.Section lSection = Assert.Single(pReport.Sections);
            Assert.Equal(pColumns, lSection.Columns.Count);
            // Smith's details come from both lists before Jones's row, so details must be gathered
            // by owner across every SubItemData list.
            Assert.Equal(new[] { "Smith", "Cash payment", "Room charge", "Jones", "Interest" },
                         lSection.Rows.Select(r => r.Cells[0].Text));
            // The expected colours differ by type: payments are green, interest charges blue,
            // plain charges have none. Only summary rows are bold.
            Assert.Equal(new[] { "", "green", "", "", "blue" }, lSection.Rows.Select(r => r.Style.FontColor));
            Assert.Equal(new[] { true, false, false, true, false }, lSection.Rows.Select(r => r.Style.Bold));
            Assert.All(lSection.Rows, r => Assert.Equal(pColumns, r.Cells.Count));
            // The CR amount goes in the last column, so its index depends on the ledger's column
            // count.
            Assert.Equal("10.00", lSection.Rows[1].Cells[pColumns - 1].Text);
        }

        [Fact]
        public void DebtorsLedger_PutsEachSummaryRowBeforeItsColouredDetails()
        {
            // The debtor ledger has five columns, with the folio in the second cell of a summary
            // row.
            var lData = Build<DebtorLedgerPrintingData, DebtorLedgerRow>(n => new DebtorLedgerRow { Header = n, Folio = "F1" });
            Report lReport = new DebtorsLedger().doDebtorLedgerPrint(lData);
            AssertLedger(lReport, "Debtor Ledger Report", "Debtors (AR) Ledger for:All guests", 5);
            Assert.Equal("F1", lReport.Sections[0].Rows[0].Cells[1].Text);
        }

        [Fact]
        public void DepositLedger_PutsEachSummaryRowBeforeItsColouredDetails()
        {
            // The deposit ledger takes its name from OBHeader and has six columns, with the
            // capture date in the third cell.
            var lData = Build<DepositLedgerPrintingData, DepositLedgerRow>(n => new DepositLedgerRow { OBHeader = n, CaptureDate = "29/02/2024" });
            Report lReport = new DepositLedger().doDepositLedgerPrint(lData);
            AssertLedger(lReport, "Deposit Ledger Report", "Deposit Ledger for:All deposits", 6);
            Assert.Equal("29/02/2024", lReport.Sections[0].Rows[0].Cells[2].Text);
        }

        [Fact]
        public void GuestLedger_PutsEachSummaryRowBeforeItsColouredDetails()
        {
            // The guest ledger also has six columns, with the capture date in the third cell.
            var lData = Build<GuestLedgerPrintingData, GuestLedgerRow>(n => new GuestLedgerRow { Header = n, CaptureDate = "29/02/2024" });
            Report lReport = new GuestLedger().doGuestLedgerPrint(lData);
            AssertLedger(lReport, "Guest Ledger Report", "Guest Ledger for:All guests", 6);
            Assert.Equal("29/02/2024", lReport.Sections[0].Rows[0].Cells[2].Text);
        }
    }
}
