/*
 * Checks how the day-end ledger printers and the accounting export reports turn LedgerPrintingData
 * into a one-section Report. Main rows come from itemData.Rows. After each one the printer pulls
 * in, from every list in SubItemData in turn, the detail rows whose SubRowDropDownName equals that
 * main row's Tag.Description, and colours them by transaction type. The export reports also read
 * closing dates from GarletorAccountingExports, so those tests queue ClosedDate answers and check
 * the @ExportID sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarletorUtils;
using GarletorUtils.DayEndAnalysisClass;
using SqlServerStandIn;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Day_End;
using Xunit;

namespace TorteBex.Tests
{
    public class DayEndLedgerTests
    {
        /// <summary>
        /// Runs before each test: it clears StandInServer and sets the venue whose currency symbol
        /// R the export summary prints.
        /// </summary>
        public DayEndLedgerTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { Name = "Hotel Test", CurrencySymbol = "R" };
        }

        /// <summary>
        /// TData must derive from LedgerPrintingData&lt;TRow&gt; and have a parameterless
        /// constructor. The labels and main rows fill itemData, and each extra list becomes one
        /// SubItemData entry, so passing two lists gives the printer two detail groups to search.
        /// </summary>
        private static TData Data<TData, TRow>(LedgerLabels pLabels, List<TRow> pRows, params List<TRow>[] pSubRows) where TData : LedgerPrintingData<TRow>, new()
        {
            return new TData { itemData = new LedgerItemData<TRow> { Labels = pLabels, Rows = pRows }, SubItemData = pSubRows.ToList() };
        }

        private static string[] Texts(Report.Row pRow)
        {
            return pRow.Cells.Select(c => c.Text).ToArray();
        }

        [Fact]
        public void DebtorsLedger_PrintsEachEntryWithItsColouredDetailRows()
        {
            // The opening balance tag has no description and the invoice tag is INV. The first
            // detail list holds a matching Internal row and an ungrouped Cash row; the second
            // holds a Void row, a Cash row and one grouped under lowercase inv.
            var data = Data<DebtorLedgerPrintingData, DebtorLedgerRow>(new LedgerLabels { GuestLabel = "Acme Tours", Date = "13/12/2026" },
                new List<DebtorLedgerRow>
                {
                    new DebtorLedgerRow { FontBold = true, Header = "Opening balance", Folio = "", EffectiveDate = "", DR = "100.00", CR = "", Tag = new LedgerRowTag() },
                    new DebtorLedgerRow { Header = "Invoices", Folio = "F12", EffectiveDate = "13/12/2026", DR = "250.00", CR = "", Tag = new LedgerRowTag { Description = "INV" } }
                },
                new List<DebtorLedgerRow>
                {
                    new DebtorLedgerRow { Description = "Room 101", Folio = "F12", EffectiveDate = "13/12/2026", DR = "200.00", CR = "", SubRowDropDownName = "INV", TransTypeID = tranType.Internal },
                    new DebtorLedgerRow { Description = "Without a group", SubRowDropDownName = null, TransTypeID = tranType.Cash }
                },
                new List<DebtorLedgerRow>
                {
                    new DebtorLedgerRow { Description = "Voided bar bill", Folio = "F12", EffectiveDate = "13/12/2026", DR = "50.00", CR = "", SubRowDropDownName = "INV", TransTypeID = tranType.Void },
                    new DebtorLedgerRow { Description = "Cash", Folio = "F12", EffectiveDate = "13/12/2026", DR = "", CR = "250.00", SubRowDropDownName = "INV", TransTypeID = tranType.Cash },
                    new DebtorLedgerRow { Description = "Other debtor", SubRowDropDownName = "inv", TransTypeID = tranType.Cash }
                });

            Report report = new DebtorsLedger().doDebtorLedgerPrint(data);

            Assert.Equal("Debtor Ledger Report", report.Header);
            // Each label follows its prefix with no space between.
            Assert.Equal(new[] { "Debtors (AR) Ledger for:Acme Tours", "Day-end Date:13/12/2026" }, report.Description);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Description", "Folio", "Effective Date", "Dr", "Cr" }, section.Columns.Select(c => c.Text));
            // The opening balance has no tag description, so even the detail row without a group
            // stays off; the case-different "inv" row matches nothing.
            Assert.Equal(5, section.Rows.Count);
            Assert.Equal(new[] { "Opening balance", "", "", "100.00", "" }, Texts(section.Rows[0]));
            // FontBold on a main row becomes a bold row style.
            Assert.True(section.Rows[0].Style.Bold);
            Assert.Equal(new[] { "Invoices", "F12", "13/12/2026", "250.00", "" }, Texts(section.Rows[1]));
            // The matching rows from both detail lists follow the invoice row in list order:
            // Internal prints blue, Void orange and Cash green.
            Assert.Equal(new[] { "Room 101", "Voided bar bill", "Cash" }, section.Rows.Skip(2).Select(r => r.Cells[0].Text));
            Assert.Equal(new[] { "blue", "orange", "green" }, section.Rows.Skip(2).Select(r => r.Style.FontColor));
            // A credit stays in the Cr column and leaves Dr empty.
            Assert.Equal(new[] { "Cash", "F12", "13/12/2026", "", "250.00" }, Texts(section.Rows[4]));
        }

        [Fact]
        public void DepositLedger_PrintsTheOpeningHeaderAndBlankFolios()
        {
            // Deposit main rows print OBHeader as their description. The first is tagged DEP and
            // the closing balance has an empty tag. The detail rows are one matching DEP row, one
            // under OTHER and one with no name.
            var data = Data<DepositLedgerPrintingData, DepositLedgerRow>(new LedgerLabels { DpLabel = "All deposits", Date = "13/12/2026" },
                new List<DepositLedgerRow>
                {
                    new DepositLedgerRow { FontBold = true, OBHeader = "Deposits held", CaptureDate = "12/12/2026", EffectiveDate = "13/12/2026", DR = "", CR = "500.00", Tag = new LedgerRowTag { Description = "DEP" } },
                    new DepositLedgerRow { OBHeader = "Closing balance", CR = "500.00", Tag = new LedgerRowTag() }
                },
                new List<DepositLedgerRow>
                {
                    new DepositLedgerRow { Description = "Deposit Smith", CaptureDate = "12/12/2026", EffectiveDate = "13/12/2026", DR = "", CR = "500.00", SubRowDropDownName = "DEP", TransTypeID = tranType.Cash },
                    new DepositLedgerRow { Description = "Deposit Jones", SubRowDropDownName = "OTHER", TransTypeID = tranType.Cash },
                    new DepositLedgerRow { Description = "Unfiled", TransTypeID = tranType.Cash }
                });

            Report report = new DepositLedger().doDepositLedgerPrint(data);

            Assert.Equal("Deposit Ledger Report", report.Header);
            Assert.Equal(new[] { "Deposit Ledger for:All deposits", "Day-end Date:13/12/2026" }, report.Description);
            Report.Section section = Assert.Single(report.Sections);
            // Deposit and guest ledgers add a Capture Date column, giving six columns against the
            // debtor ledger's five.
            Assert.Equal(new[] { "Description", "Folio", "Capture Date", "Effective Date", "Dr", "Cr" }, section.Columns.Select(c => c.Text));
            // A main row without a description takes no detail row without a name.
            Assert.Equal(new[] { "Deposits held", "Deposit Smith", "Closing balance" }, section.Rows.Select(r => r.Cells[0].Text));
            // No Folio was set on these rows, and the cell prints empty rather than failing on
            // null.
            Assert.Equal(new[] { "Deposits held", "", "12/12/2026", "13/12/2026", "", "500.00" }, Texts(section.Rows[0]));
            Assert.Equal(new[] { "Deposit Smith", "", "12/12/2026", "13/12/2026", "", "500.00" }, Texts(section.Rows[1]));
            // The matched Cash detail row is green and its Cr amount is right aligned.
            Assert.Equal("green", section.Rows[1].Style.FontColor);
            Assert.Equal("right", section.Rows[1].Cells[5].Style.Alignment);
        }

        [Fact]
        public void GuestLedger_PrintsSixColumnsWithTheCaptureDate()
        {
            // A single guest main row tagged CHG, with one Internal detail row grouped under CHG.
            var data = Data<GuestLedgerPrintingData, GuestLedgerRow>(new LedgerLabels { GuestLabel = "In-house guests", Date = "13/12/2026" },
                new List<GuestLedgerRow>
                {
                    new GuestLedgerRow { Header = "Charges", CaptureDate = "13/12/2026", EffectiveDate = "13/12/2026", DR = "80.00", CR = "", Tag = new LedgerRowTag { Description = "CHG" } }
                },
                new List<GuestLedgerRow>
                {
                    new GuestLedgerRow { Description = "Dinner", CaptureDate = "13/12/2026", EffectiveDate = "13/12/2026", DR = "80.00", CR = "", SubRowDropDownName = "CHG", TransTypeID = tranType.Internal }
                });

            Report report = new GuestLedger().doGuestLedgerPrint(data);

            Assert.Equal("Guest Ledger Report", report.Header);
            Assert.Equal("Guest Ledger for:In-house guests", report.Description[0]);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Description", "Folio", "Capture Date", "Effective Date", "Dr", "Cr" }, section.Columns.Select(c => c.Text));
            // The Header becomes the description and the unset Folio prints empty, as in the
            // deposit ledger.
            Assert.Equal(new[] { "Charges", "", "13/12/2026", "13/12/2026", "80.00", "" }, Texts(section.Rows[0]));
            Assert.Equal(new[] { "Dinner", "", "13/12/2026", "13/12/2026", "80.00", "" }, Texts(section.Rows[1]));
            Assert.Equal("blue", section.Rows[1].Style.FontColor);
        }

        /// <summary>
        /// Shared by both export tests. It holds a bold main row tagged Acme with all twelve export
        /// fields, a second main row with a null Debtor and a null Tag, and one detail row grouped
        /// under Acme.
        /// </summary>
        private static AccountingSummaryExportPrintingData ExportData()
        {
            return Data<AccountingSummaryExportPrintingData, AccountingSummaryExportRow>(new LedgerLabels(),
                new List<AccountingSummaryExportRow>
                {
                    new AccountingSummaryExportRow { FontBold = true, Debtor = "Acme Tours", GLCode = "4000", GLDescription = "Rooms", Folio = "F12", EffectiveDate = "13/12/2026", BankDate = "13/12/2026", CaptureDate = "12/12/2026", ExclTax = "200.00", Tax = "30.00", InclTax = "230.00", TaxPercentage = "15", TotalCredit = "230.00", Tag = new LedgerRowTag { Description = "Acme" } },
                    new AccountingSummaryExportRow { Debtor = null, GLCode = "9999", Tag = null }
                },
                new List<AccountingSummaryExportRow>
                {
                    new AccountingSummaryExportRow { Debtor = "Room 101", GLCode = "4000", ExclTax = "200.00", Tax = "30.00", InclTax = "230.00", TaxPercentage = "15", TotalCredit = "230.00", SubRowDropDownName = "Acme" }
                });
        }

        [Fact]
        public void ExportDetail_FirstExportIsUpUntilItsClose()
        {
            DateTime closed = new DateTime(2026, 11, 30, 23, 59, 59);
            StandInServer.Answer("FROM GarletorAccountingExports", DatabaseReportTests.Table(new[] { "ClosedDate" }, new object[] { closed }));

            // Export ID 1 has no earlier export, so only its own close is read and the sub header
            // says Up until that close.
            Report report = new ExportDetail().doExportDetailPrint(1, ExportData());

            Assert.Equal("Sales", report.Header);
            Assert.Equal(new[] { "Period Closed Off : Up until " + closed }, report.SubHeaders);
            Report.Section section = Assert.Single(report.Sections);
            // Twelve columns, Debtor through TotalCredit, in the order the fields are printed
            // below.
            Assert.Equal(12, section.Columns.Count);
            Assert.Equal(new[] { "Acme Tours", "4000", "Rooms", "F12", "13/12/2026", "13/12/2026", "12/12/2026", "200.00", "30.00", "230.00", "15", "230.00" }, Texts(section.Rows[0]));
            Assert.Equal(new[] { "Room 101", "230.00" }, new[] { section.Rows[1].Cells[0].Text, section.Rows[1].Cells[11].Text });
            // The detail row under Acme shows its own debtor and total credit and takes no bold
            // from its main row.
            Assert.False(section.Rows[1].Style.Bold);
            // The row without a debtor follows alone.
            Assert.Equal(3, section.Rows.Count);
            // A single lookup is sent, with the export ID passed as a parameter.
            Assert.Equal(1, Assert.Single(StandInServer.Commands).Parameters["@ExportID"].Value);
        }

        [Fact]
        public void ExportSummary_LaterExportStartsOneSecondAfterThePreviousClose()
        {
            DateTime closed = new DateTime(2026, 12, 13, 17, 0, 0), previous = new DateTime(2026, 11, 30, 23, 59, 59);
            StandInServer.Answer("FROM GarletorAccountingExports", DatabaseReportTests.Table(new[] { "ClosedDate" }, new object[] { closed }));
            // Both answers sit under the same fragment and are handed out in the order the
            // commands run: export 3's own close first, then the close of the export before it.
            StandInServer.Answer("FROM GarletorAccountingExports", DatabaseReportTests.Table(new[] { "ClosedDate" }, new object[] { previous }));

            // For export 3 the period starts one second after export 2 closed: 23:59:59 plus one
            // second is midnight of the next day, which is the start shown in the sub header.
            Report report = new ExportSummary().doExportSummaryPrint(3, ExportData());

            Assert.Equal(new[] { "Period Closed Off : " + new DateTime(2026, 12, 1) + " to " + closed }, report.SubHeaders);
            // The previous export is looked up as the ID minus one, so 3 is followed by 2.
            Assert.Equal(new object[] { 3, 2 }, StandInServer.Commands.Select(c => c.Parameters["@ExportID"].Value));
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal("right", section.Rows[0].Cells[7].Style.Alignment);
            Assert.Equal("200.00", section.Rows[0].Cells[7].Text);
            // The main row's amounts are right aligned but left as given. The detail row's money
            // cells take the venue symbol with no space, as in R200.00, while the tax percentage
            // 15 stays bare.
            Assert.Equal(new[] { "R200.00", "R30.00", "R230.00", "15", "R230.00" }, Texts(section.Rows[1]).Skip(7));
        }
    }
}
