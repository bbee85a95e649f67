/*
 * Checks the two management-by-department reports. ManageByDept reads an opening balance and, for
 * one day end, an amount-plus-five-taxes total per department query. It lists income, expenses and
 * payments with totals excluding tax, tax and including tax, and adds the opening balance only in
 * the grand total. ManagementByDepartmentNew runs over a date range, one day end or a range of
 * month ends, and loads product and payment types by query. It lists each transaction under its
 * department and writes both a Report viewer and an Excel workbook, which is read back with
 * ClosedXML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using GarletorUtils;
using GarletorUtils.Enums;
using SqlServerStandIn;
using TorteBex.Day_End;
using Xunit;
using static TorteBex.Tests.DatabaseReportTests;
using static TorteBex.Tests.FrontDeskTests;

namespace TorteBex.Tests
{
    public class ManagementByDepartmentTests
    {
        /// <summary>
        /// The shape every ManageByDept total query returns: the amount including tax, then five
        /// tax amounts. The DBNull Tax3 below counts as zero.
        /// </summary>
        private static readonly string[] TaxColumns = { "Amount", "Tax1", "Tax2", "Tax3", "Tax4", "Tax5" };

        public ManagementByDepartmentTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, Name = "Hotel Test", CurrencySymbol = "R" };
        }

        [Fact]
        public void ManageByDept_SumsIncomeExpensesAndPaymentsOfADayEnd()
        {
            GarletorCache.ProductTypes = new List<SdhProductType>
            {
                new SdhProductType { ProductTypeID = 1, Name = "Rooms", ProductTypeType = ProductTypeTypes.Accommodation, IsActive = true },
                new SdhProductType { ProductTypeID = 2, Name = "Minibar", ProductTypeType = ProductTypeTypes.Extras, IsActive = true }
            };
            GarletorCache.ExpenseTypes = new List<GarletorExpenseType>
            {
                new GarletorExpenseType { ExpenseTypeID = 5, Name = "Laundry", IsActive = true },
                new GarletorExpenseType { ExpenseTypeID = 26, Name = "Tips", IsActive = true }
            };
            GarletorCache.PaymentTypes = new List<GarletorPaymentType> { new GarletorPaymentType { PaymentTypeID = 1, Name = "Cash", IsActive = true } };
            // Day end 5 opens at 1000. Each answer below is keyed by a fragment specific to one
            // department query.
            StandInServer.Answer("SELECT OpeningBalance FROM SdSalesRecon WHERE SalesReconID = 5", Table(new[] { "OpeningBalance" }, new object[] { 1000m }));
            // Rooms take 1150 including 150 tax, so 1000 excluding; the minibar takes 115
            // including 10 + 5 tax, so 100 excluding.
            StandInServer.Answer("= 5) AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = 1))", Table(TaxColumns, new object[] { 1150m, 150m, 0m, DBNull.Value, 0m, 0m }));
            StandInServer.Answer("AccountID is null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = 2))", Table(TaxColumns, new object[] { 115m, 10m, 5m, 0m, 0m, 0m }));
            // A laundry expense of -50 and a cash accommodation payment of -1150, both without
            // tax.
            StandInServer.Answer("= 5) AND SdTransactions.ExpenseTypeID=5", Table(TaxColumns, new object[] { -50m, 0m, 0m, 0m, 0m, 0m }));
            StandInServer.Answer("IsConference=0) AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate", Table(TaxColumns, new object[] { -1150m, 0m, 0m, 0m, 0m, 0m }));

            Report report = new ManagementByDepartment().ManageByDept(5, DateTime.Today, DateTime.Today, true);

            Report.Section section = Assert.Single(report.Sections);
            // The Income column heading carries total income including tax: 1150 + 115 = 1265.
            Assert.Equal(new[] { "Income", "R 1,265.00" }, section.Columns.Take(2).Select(c => c.Text));
            string[] lines = Lines(section);
            Assert.Equal("Opening Balance|R 1,000.00||||", lines[0]);
            Assert.Contains("Accommodation|Rooms||R 1,000.00||", lines);
            Assert.Contains("|Casual Sales|Minibar|R 100.00||", lines);
            // Income totals are 1000 + 100 = 1100 excluding tax, 150 + 15 = 165 tax, and 1265
            // including.
            Assert.Contains("Total Income|||R 1,100.00|R 165.00|R 1,265.00", lines);
            Assert.Contains("|Accommodation|Cash|R -1,150.00||", lines);
            Assert.Contains("Total Payments|||R -1,150.00||", lines);
            // The daily total excluding tax is 1100 - 50 - 1150 = -100 and tax stays 165.
            // Including tax it is 1265 - 50 - 1150 = 65; the grand total then adds 1000 to give
            // 900 and 1065.
            Assert.Equal("Daily Total|||R -100.00|R 165.00|R 65.00", lines[lines.Length - 3]);
            // The opening balance is added to the totals with and without tax.
            Assert.Equal("Grand Total|||R 900.00|R 165.00|R 1,065.00", lines.Last());
            // The Expenses heading row is bold, as every other heading is.
            Report.Row expenses = section.Rows.Single(r => r.Cells[0].Text == "Expenses");
            Assert.Equal(new[] { "Expenses", "", "Laundry", "R -50.00" }, Texts(expenses).Take(4));
            Assert.True(expenses.Cells[2].Style.Bold && expenses.Cells[3].Style.Bold);
            // A conference payment counts by the day of its effective date, as an accommodation one.
            Assert.Contains(StandInServer.Commands, c => c.CommandText.Contains("IsConference=1) AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate"));
        }

        /// <summary>
        /// The new report loads product and payment types by query, so each run needs these two
        /// answers queued: Rooms as accommodation, Bar as extras, and one Cash payment type.
        /// </summary>
        private static void queueLookups()
        {
            StandInServer.Answer("FROM GarletorProductTypes WITH (NOLOCK)", Table(new[] { "ProductTypeID", "Name", "Description", "ProductTypeType", "IsActive", "MaxPax" },
                new object[] { 1, "Rooms", "Rooms", (int)ProductTypeTypes.Accommodation, true, 2 },
                new object[] { 3, "Bar", "Bar", (int)ProductTypeTypes.Extras, true, 0 }));
            StandInServer.Answer("FROM GarletorPaymentTypes WITH (NOLOCK)", Table(new[] { "PaymentTypeID", "Name", "Description", "IsActive" }, new object[] { 1, "Cash", "Cash", true }));
        }

        /// <summary>
        /// The columns each transaction query returns. A DBNull Reversed_SalesReconID is an
        /// unreversed posting.
        /// </summary>
        private static readonly string[] TranColumns = { "Reversed_SalesReconID", "Name", "Comments", "ReservationID", "DateEffective", "BankDate", "DateCreated", "Amount", "Tax1", "Tax1Perc", "TransactionID" };

        [Fact]
        public void ManagementByDepartmentNew_DateRangeSheetHoldsTheAmountsAndBalancedFilters()
        {
            GarletorCache.Terminals = new List<SdhTerminal>();
            queueLookups();
            DateTime day = new DateTime(2026, 12, 13, 10, 0, 0);
            // The three transactions are a room sale of 1150 with 150 tax at 15 percent, a bar tab
            // sale of 46 with 6 tax and no bank date, and a card payment of -1196.
            StandInServer.Answer("AND (((T.CategoryID IS NULL) AND (P.ProductTypeID = 1))", Table(TranColumns,
                new object[] { DBNull.Value, "101", "Sea view", 1201, day, day, day, 1150m, 150m, 15.0, 900 }));
            StandInServer.Answer("R.IsConference=0) AND T.ReservationID IS NOT NULL AND T.PosTabID IS NOT NULL", Table(TranColumns,
                new object[] { DBNull.Value, "Beer", "Bar tab", 1201, day, DBNull.Value, day, 46m, 6m, 15.0, 901 }));
            StandInServer.Answer("R.IsConference=0)  AND T.PosTabID IS NULL AND T.PaymentTypeID = 1", Table(TranColumns,
                new object[] { DBNull.Value, DBNull.Value, "Card", 1201, day, day, day, -1196m, 0m, 0.0, 902 }));

            // The date-range constructor sends the end day as 23:59:59, as checked below.
            ManagementByDepartmentNew report = new ManagementByDepartmentNew(new DateTime(2026, 12, 13), new DateTime(2026, 12, 13), true);
            Report viewer = report.GetViewer();
            byte[] bytes = report.GetBytes();

            Assert.Equal(new[] { "Manage by Department Report for 13/12/2026 to 13/12/2026" }, viewer.SubHeaders);
            Report.Section section = viewer.Sections.Single();
            Assert.Equal(new[] { "", "Product", "Product Description", "Folio" }, section.Columns.Take(4).Select(c => c.Text));
            string[] lines = Lines(section);
            string when = "|13/12/2026 10:00:00|13/12/2026 10:00:00|13/12/2026 10:00:00|";
            // From the third row on come the department and Sales headings, then the Rooms header
            // with its sums, then the sale itself. The last column holds sales and the one before
            // it payments, so the sale puts 1150 in the last.
            Assert.Equal(new[]
            {
                "Accommodation||||||||||||", "Sales||||||||||||", "|Rooms||||||R 1,000.00|R 150.00|R 1,150.00||R 0.00|R 1,150.00",
                "|101|Sea view|1201" + when + "R 1,000.00|R 150.00|R 1,150.00|15.0 %||R 1,150.00"
            }, lines.Skip(2).Take(4));
            // A row without a bank date leaves that cell empty.
            Assert.Contains("|Beer|Bar tab|1201|13/12/2026 10:00:00||13/12/2026 10:00:00|R 40.00|R 6.00|R 46.00|15.0 %||R 46.00", lines);
            // The accommodation sales total is 1150 + 46 = 1196, with 0 in the payments column.
            Assert.Contains("Total Accommodation|||||||||||R 0.00|R 1,196.00", lines);
            // The payment row has no product name, carries its comment as the description, and
            // puts -1196 in the payments column.
            Assert.Contains("||Card|1201" + when + "R -1,196.00|R 0.00|R -1,196.00|0.0 %|R -1,196.00|", lines);
            // The balance of 1196 sales against -1196 payments leaves 0.
            Assert.Contains("Balance Accommodation|||||||||||R 0.00|", lines);
            // Grand totals: excluding tax 1000 + 40 - 1196 = -156, tax 150 + 6 + 0 = 156, and
            // including tax 1150 + 46 - 1196 = 0.
            Assert.Equal("Grand Total|||||||R -156.00|R 156.00|R 0.00|||", lines.Last());

            // The dates go as DateTime, so the end date keeps its last second.
            StandInCommand sent = StandInServer.Commands.First(c => c.CommandText.Contains("(P.ProductTypeID = 1)"));
            Assert.Equal(DbType.DateTime, sent.Parameters["@EndDate"].DbType);
            Assert.Equal(new DateTime(2026, 12, 13, 23, 59, 59), sent.Parameters["@EndDate"].Value);

            // The POS sales posted to reservations and accounts close every parenthesis.
            List<string> postedTo = StandInServer.Commands.Select(c => c.CommandText).Where(t => t.Contains("T.PosTabID IS NOT NULL AND T.ProductID<>3")).ToList();
            // Three commands contain this POS filter, and each must have as many opening as
            // closing parentheses.
            Assert.Equal(3, postedTo.Count);
            Assert.All(postedTo, t => Assert.Equal(t.Count(c => c == '('), t.Count(c => c == ')')));

            using (XLWorkbook book = new XLWorkbook(new MemoryStream(bytes)))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                // The Rooms header cell is found in column B, and the amount columns follow it to
                // the right.
                IXLCell rooms = sheet.Column(2).CellsUsed().First(c => c.GetString() == "Rooms");
                // The header sums its detail rows, which are grouped and collapsed under it.
                Assert.Equal("SUM(H" + (rooms.Address.RowNumber + 1) + ":H" + (rooms.Address.RowNumber + 2) + ")", rooms.CellRight(6).FormulaA1);
                // ClosedXML evaluates the formula to the rooms amount excluding tax, 1000.
                Assert.Equal(1000m, rooms.CellRight(6).GetValue<decimal>());
                // Column 13 of the first detail row, the sales column, holds its 1150.
                Assert.Equal(1150m, sheet.Cell(rooms.Address.RowNumber + 1, 13).GetValue<decimal>());
                Assert.True(sheet.Row(rooms.Address.RowNumber + 1).IsHidden);
            }
        }

        [Fact]
        public void ManagementByDepartmentNew_DayEndAndMonthEndRangesReadTheirIDs()
        {
            GarletorCache.Terminals = new List<SdhTerminal>();
            queueLookups();
            // Day end 5 opens at 250.
            StandInServer.Answer("FROM SdSalesRecon", Table(new[] { "OpeningBalance" }, new object[] { 250m }));
            StandInServer.Answer("FROM GarletorMonthEnds", Table(new[] { "OpenBalance" }, new object[] { 400m }));

            // A single ID selects one day end, and its command texts are copied before Reset
            // clears them.
            Report dayEnd = new ManagementByDepartmentNew(5).GetViewer();
            List<string> dayEndSql = StandInServer.Commands.Select(c => c.CommandText).ToList();
            StandInServer.Reset();
            // Reset also dropped the queued lookups and month-end balance, so they are queued
            // again.
            queueLookups();
            StandInServer.Answer("FROM GarletorMonthEnds", Table(new[] { "OpenBalance" }, new object[] { 400m }));
            // Month ends 7 back to 4: the sub header reads 4 - 7, @FromID is 4, and the IDs are
            // written into the SQL as 4,5,6,7.
            Report monthEnds = new ManagementByDepartmentNew(7, 4, false).GetViewer();

            Assert.Equal(new[] { "Manage by Department Report for Day End no: 5" }, dayEnd.SubHeaders);
            Assert.Equal("Opening Balance: 250.00", dayEnd.Sections.Single().Rows[1].Cells[0].Text);
            // With no transactions queued, the grand total is the opening balance alone: 250 with
            // no tax.
            Assert.Equal("Grand Total|||||||R 250.00|R 0.00|R 250.00|||", Lines(dayEnd.Sections.Single()).Last());
            // A day end selects postings made in it or reversed in it.
            Assert.Contains(dayEndSql, t => t.Contains("WHERE  (T.SalesReconID IN (5) OR T.Reversed_SalesReconID IN (5))"));

            Assert.Equal(new[] { "Manage by Department Report for Day End no: 4 - 7" }, monthEnds.SubHeaders);
            Assert.Equal("Opening Balance: 400.00", monthEnds.Sections.Single().Rows[1].Cells[0].Text);
            StandInCommand opening = StandInServer.Commands.Single(c => c.CommandText.Contains("GarletorMonthEnds"));
            Assert.Equal(4, opening.Parameters["@FromID"].Value);
            Assert.Contains(StandInServer.Commands, c => c.CommandText.Contains("(T.MonthEndID IN (4,5,6,7) OR T.Reversed_MonthEndID IN (4,5,6,7))"));
        }

        [Fact]
        public void ManagementByDepartmentNew_AReversalOfAnEarlierDayEndShowsNegativeOnce()
        {
            GarletorCache.Terminals = new List<SdhTerminal>();
            queueLookups();
            DateTime day = new DateTime(2026, 12, 9, 10, 0, 0);
            // The query's CASE has negated the posting of day end 9 that day end 12 reversed.
            StandInServer.Answer("AND (((T.CategoryID IS NULL) AND (P.ProductTypeID = 1))", Table(TranColumns,
                new object[] { 12, "101", "Sea view", 1201, day, day, day, -2300m, -300m, -15.0, 900 }));

            // Runs with 12 and 11, and the reversed posting arrives once, already negative.
            Report viewer = new ManagementByDepartmentNew(12, 11, true).GetViewer();

            string[] lines = Lines(viewer.Sections.Single());
            // Excluding tax is -2300 - (-300) = -2000. The -2300 lands in the second-last column
            // and the last stays empty.
            Assert.Contains(lines, l => l.StartsWith("|101|Sea view|1201|") && l.EndsWith("|R -2,000.00|R -300.00|R -2,300.00|-15.0 %|R -2,300.00|"));
            // The grand total equals that single row, so the reversal is counted only once.
            Assert.Equal("Grand Total|||||||R -2,000.00|R -300.00|R -2,300.00|||", lines.Last());
        }
    }
}
