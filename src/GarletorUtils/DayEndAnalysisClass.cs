/*
 * Plain data classes with settable properties and no logic. A PrintingData holds one item block of
 * labels and rows plus lists of sub-item rows, and is typed by each report's row class. The three
 * ledger row classes share LedgerRow's amounts, dates, bold flag and matching fields and add only
 * their own header and date or folio columns. The accounting export row stands alone with its tax
 * columns.
 */
using System.Collections.Generic;

namespace GarletorUtils.DayEndAnalysisClass
{
    /// <summary>
    /// The printing data that the day-end and accounting close-off screens build and hand to the
    /// ledger and export reports: the main rows with their labels, and the detail rows, which are
    /// matched to a main row by SubRowDropDownName = Tag.Description.
    /// </summary>
    public enum tranType { Charge, Payment, InterestCharged, AllowanceOrWriteOff }

    public class LedgerLabels
    {
        public string GuestLabel { get; set; }
        public string DpLabel { get; set; }
        public string Date { get; set; }
    }

    public class RowTag
    {
        public string Description { get; set; }
    }

    public class PrintingItemData<TRow>
    {
        /// <summary>
        /// Both are created with the object, so builders can set labels and add rows without null
        /// checks.
        /// </summary>
        public LedgerLabels Labels { get; set; } = new LedgerLabels();
        public List<TRow> Rows { get; set; } = new List<TRow>();
    }

    /// <summary>
    /// Abstract: only the debtor, deposit and guest ledger rows are created.
    /// </summary>
    public abstract class LedgerRow
    {
        public bool FontBold { get; set; }
        public string Description { get; set; }
        public string EffectiveDate { get; set; }
        public string DR { get; set; }
        public string CR { get; set; }
        public string SubRowDropDownName { get; set; }
        /// <summary>
        /// Created with the row, so reading Tag.Description is safe from null unless Tag is
        /// replaced by null.
        /// </summary>
        public RowTag Tag { get; set; } = new RowTag();
        /// <summary>
        /// Defaults to Charge, the first tranType value, when not set.
        /// </summary>
        public tranType TransTypeID { get; set; }
    }

    public class DebtorLedgerRow : LedgerRow
    {
        public string Header { get; set; }
        public string Folio { get; set; }
    }

    public class DepositLedgerRow : LedgerRow
    {
        public string OBHeader { get; set; }
        public string CaptureDate { get; set; }
    }

    public class GuestLedgerRow : LedgerRow
    {
        public string Header { get; set; }
        public string CaptureDate { get; set; }
    }

    public class AccountingSummaryExportRow
    {
        public bool FontBold { get; set; }
        public string Debtor { get; set; }
        public string GLCode { get; set; }
        public string GLDescription { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        public string ExclTax { get; set; }
        public string Tax { get; set; }
        public string InclTax { get; set; }
        public string TaxPercentage { get; set; }
        public string TotalCredit { get; set; }
        public string SubRowDropDownName { get; set; }
        public RowTag Tag { get; set; } = new RowTag();
    }

    public class PrintingData<TRow>
    {
        public PrintingItemData<TRow> itemData { get; set; } = new PrintingItemData<TRow>();
        /// <summary>
        /// Each inner list is one group of detail rows; the outer list starts empty.
        /// </summary>
        public List<List<TRow>> SubItemData { get; set; } = new List<List<TRow>>();
    }

    /// <summary>
    /// These subclasses add nothing; they only give each report's PrintingData a name of its own.
    /// </summary>
    public class DebtorLedgerPrintingData : PrintingData<DebtorLedgerRow> { }
    public class DepositLedgerPrintingData : PrintingData<DepositLedgerRow> { }
    public class GuestLedgerPrintingData : PrintingData<GuestLedgerRow> { }
    public class AccountingSummaryExportPrintingData : PrintingData<AccountingSummaryExportRow> { }
}
