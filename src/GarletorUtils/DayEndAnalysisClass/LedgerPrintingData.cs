using System.Collections.Generic;

namespace GarletorUtils.DayEndAnalysisClass
{
    /// <summary>
    /// The kind of a ledger transaction; the ledgers colour Cash, Internal and Void detail rows.
    /// </summary>
    public enum tranType
    {
        Cash,
        Internal,
        Void
    }

    /// <summary>
    /// What the day end hands a ledger or export printout: the main rows with their labels, and
    /// the detail rows in groups. A detail row belongs to the main rows whose Tag.Description
    /// equals its SubRowDropDownName.
    /// </summary>
    public class LedgerPrintingData<TRow>
    {
        public LedgerItemData<TRow> itemData { get; set; }
        public List<List<TRow>> SubItemData { get; set; }
    }

    public class DebtorLedgerPrintingData : LedgerPrintingData<DebtorLedgerRow> { }

    public class DepositLedgerPrintingData : LedgerPrintingData<DepositLedgerRow> { }

    public class GuestLedgerPrintingData : LedgerPrintingData<GuestLedgerRow> { }

    public class AccountingSummaryExportPrintingData : LedgerPrintingData<AccountingSummaryExportRow> { }

    public class LedgerItemData<TRow>
    {
        public LedgerLabels Labels { get; set; }
        public List<TRow> Rows { get; set; }
    }

    /// <summary>
    /// The texts of a ledger's subtitle.
    /// </summary>
    public class LedgerLabels
    {
        public string GuestLabel { get; set; }
        public string DpLabel { get; set; }
        public string Date { get; set; }
    }

    public class LedgerRowTag
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// The members every ledger row has; the values are the printed texts.
    /// </summary>
    public class LedgerRow
    {
        public bool FontBold { get; set; }
        public string Description { get; set; }
        public string EffectiveDate { get; set; }
        public string DR { get; set; }
        public string CR { get; set; }
        public LedgerRowTag Tag { get; set; }
        public string SubRowDropDownName { get; set; }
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
        public LedgerRowTag Tag { get; set; }
        public string SubRowDropDownName { get; set; }
    }
}
