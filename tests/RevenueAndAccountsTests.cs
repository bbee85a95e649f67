/*
 * Checks the cash-flow, uninvoiced, pay-percentage, contact, cancelled-invoice and payments
 * reports. Each test queues answer tables on StandInServer, keyed by a fragment of the query text,
 * runs the report and compares its sections row by row through Lines, whose rows come out as cell
 * texts joined by |. The constructor resets the server and sets a venue with the R currency sign,
 * so every amount reads as R and the command list starts empty. Most tests also check the query
 * text or parameters that reached the server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using GarletorUtils;
using SqlServerStandIn;
using TorteBex.Debtors;
using TorteBex.Patron_and_Employee_Accounts;
using TorteBex.Reservations;
using TorteBex.Revenue;
using Xunit;
using static TorteBex.Tests.DatabaseReportTests;
using static TorteBex.Tests.FrontDeskTests;

namespace TorteBex.Tests
{
    public class RevenueAndAccountsTests
    {
        public RevenueAndAccountsTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, Name = "Hotel Test", CurrencySymbol = "R" };
        }

        /// <summary>
        /// These arrival, departure and creation times are shared by the row tables; the cash-flow
        /// report drops the time of day and prints dates only.
        /// </summary>
        private static readonly DateTime Arrive = new DateTime(2026, 12, 20, 14, 0, 0), Depart = new DateTime(2026, 12, 23, 10, 0, 0), Created = new DateTime(2026, 12, 2, 9, 30, 0);

        /// <summary>
        /// The deposit rows give only the first thirteen columns; Payments is filled for the
        /// outstanding-bill and old-debt queries.
        /// </summary>
        private static readonly string[] CashFlowColumns = { "ReservationID", "InvoiceID", "DateCreated", "DateArrival", "DateDepart", "Company Name", "Guest", "Accommodation", "Balance", "Allocated", "DepositAmount", "DepositPercentage", "NoShow", "Payments" };

        [Fact]
        public void CashFlowForecast_TotalsEachSectionAndAll()
        {
            // Deposits: a fixed deposit, a percentage deposit, and a settled one that is skipped.
            StandInServer.Answer("ST.PaymentTypeID IS NULL", Table(CashFlowColumns,
                new object[] { 1201, DBNull.Value, Created, Arrive, Depart, DBNull.Value, "Ann Able", 1200m, 1200m, DBNull.Value, 300m, 0m, false },
                new object[] { 1202, 55, Created, Arrive, Depart, "Acme Tours", DBNull.Value, 1000m, 1000m, DBNull.Value, 0m, 25m, true },
                new object[] { 1203, 56, Created, Arrive, Depart, "Acme Tours", DBNull.Value, 800m, 800m, -800m, 0m, 25m, false }));
            StandInServer.Answer("ST.PaymentTypeID IS NOT NULL", Table(CashFlowColumns,
                new object[] { 1204, DBNull.Value, Created, Arrive, Depart, DBNull.Value, "Bo Bell", 900m, 500m, DBNull.Value, 0m, 0m, false, -400m }));
            StandInServer.Answer("R.DateDepart <= GETDATE()", Table(CashFlowColumns,
                new object[] { 1100, 40, Created, Arrive, Depart, DBNull.Value, "Cy Cole", 700m, 150m, DBNull.Value, 0m, 0m, false, -550m }));
            StandInServer.Answer("For XML PATH", Table(new[] { "Company Name", "InvoiceID", "Balance" },
                new object[] { "Best Travel", "41 , 42", 2000m }));

            Report report = new CashFlowForecast().CashFlowForecastReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal("01 - 31 Dec 2026", section.Columns[0].Text);
            string[] lines = Lines(section);
            string dates = "|02.12.2026|20.12.2026|23.12.2026|";
            Assert.Equal(new[] { "Monies receivable from confirmation deposits", "Monies receivable from settling of outstanding bill", "Monies receivable from old outstanding debt", "Company Debtors Balance" },
                lines.Where(l => l.StartsWith("Monies") || l.StartsWith("Company")).Select(l => l.TrimEnd('|')));
            // The fixed deposit, then 25% of the accommodation; the settled reservation is left out.
            Assert.Equal("1201|" + dates + "|Ann Able|No|R 1,200.00|R 0.00|R 300.00", lines[4]);
            // A percentage deposit is 25% of the 1,000 accommodation, which is 250, and the
            // no-show flag prints Yes; the section total is 300 + 250 = 550.
            Assert.Equal("1202|55" + dates + "Acme Tours||Yes|R 1,000.00|R 0.00|R 250.00", lines[5]);
            Assert.Equal("||||||||||R 550.00", lines[7]);
            // The balance after deposit adds the sales and the (negative) payments.
            Assert.Equal("1204|" + dates + "|Bo Bell|No|R 900.00|R -400.00|R 500.00", lines[12]);
            Assert.Equal("||||||||||R 500.00", lines[14]);
            // Old debt works the same way: 700 less 550 paid leaves 150.
            Assert.Equal("1100|40" + dates + "|Cy Cole|No|R 700.00|R -550.00|R 150.00", lines[19]);
            // A company balance row shows the grouped invoice numbers and the company name, with
            // no folio or dates.
            Assert.Equal("|41 , 42||||Best Travel|||||R 2,000.00", lines[26]);
            Assert.Equal("||||||||||R 2,000.00", lines[28]);
            // The grand total adds the section totals: 550 + 500 + 150 + 2,000 = 3,200.
            Assert.Equal("||||||||||R 3,200.00", lines.Last());
            // Each section sends one query, and the first query carries the end of the period as
            // @EndDate.
            Assert.Equal(4, StandInServer.Commands.Count);
            Assert.Equal(new DateTime(2026, 12, 31), StandInServer.Commands[0].Parameters["@EndDate"].Value);
        }

        [Fact]
        public void CashFlowForecast_ReadsAmountsInTheHostCulture()
        {
            StandInServer.Answer("ST.PaymentTypeID IS NULL", Table(CashFlowColumns,
                new object[] { 1201, DBNull.Value, Created, Arrive, Depart, DBNull.Value, "Ann Able", 1200m, 1200m, DBNull.Value, 300.5m, 0m, false }));
            // The current culture is switched to en-ZA and restored in finally, so the tests that
            // follow run in the usual culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-ZA");
            try
            {
                Report report = new CashFlowForecast().CashFlowForecastReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));

                // The expected text is formatted in the same culture, so the check holds whatever
                // separators en-ZA uses and shows that the 300.5 deposit comes through whole.
                Assert.Equal("||||||||||R " + 300.5m.ToString("#,##0.00"), Lines(report.Sections.Single()).Last());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CashFlowForecast_ASectionWithoutRowsTotalsZero()
        {
            // Only the outstanding-bill query has rows, so the other sections must still come out
            // with a total of R 0.00.
            StandInServer.Answer("ST.PaymentTypeID IS NOT NULL", Table(CashFlowColumns,
                new object[] { 1204, DBNull.Value, Created, Arrive, Depart, DBNull.Value, "Bo Bell", 900m, 500m, DBNull.Value, 0m, 0m, false, -400m }));

            Report report = new CashFlowForecast().CashFlowForecastReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));

            string[] lines = Lines(report.Sections.Single());
            Assert.Equal("||||||||||R 0.00", lines[5]);
            // The grand total is just the 500 balance of the one bill.
            Assert.Equal("||||||||||R 500.00", lines.Last());
        }

        [Fact]
        public void UninvoicedTransaction_ListsOutReservationsWithTotals()
        {
            string[] columns = { "ReservationID", "ProductName", "ProductDesc", "DateArrival", "DateDepart", "Guest", "AccountName", "Charges", "Payments", "Expenses" };
            // Charges, payments and expenses are the uninvoiced sums, and the first room name
            // carries a trailing space.
            StandInServer.Answer("FROM SdReservations WITH (NOLOCK)  WHERE SdReservations.ReservationStatusID", Table(columns,
                new object[] { 1201, "101 ", "Sea view", Arrive, Depart, "Ann Able", DBNull.Value, 100m, 50m, 0m },
                new object[] { 1202, "102", "Garden", Arrive, Depart, DBNull.Value, "Acme Tours", 0m, 0m, 0m },
                new object[] { 1203, "103", "Pool", Arrive, Depart, "Bo Bell", "Best Travel", 0m, 0m, 25m }));

            Report report = new UninvoicedTransaction().UninvoicedTransactionReport();

            Report.Section section = Assert.Single(report.Sections);
            // A row with no account name shows Guest as its account, and the room name is printed
            // trimmed.
            Assert.Equal(new[] { "Folio", "Room", "Description", "Arrival", "Departure", "Contact", "Account", "Charges", "Payments", "Expenses" }, section.Columns.Select(c => c.Text));
            // The reservation with nothing uninvoiced is left out.
            Assert.Equal(new[]
            {
                "1201|101|Sea view|" + Arrive + "|" + Depart + "|Ann Able|Guest|R 100.00|R 50.00|R 0.00",
                "1203|103|Pool|" + Arrive + "|" + Depart + "|Bo Bell|Best Travel|R 0.00|R 0.00|R 25.00",
                "Totals|||||||R 100.00|R 50.00|R 25.00"
            }, Lines(section));
            // Only reservations with status Out are queried.
            Assert.Contains("ReservationStatusID =" + (int)DatabaseHandlers.Globals.eReservationStatus.Out + " AND", StandInServer.Commands.Single().CommandText);
        }

        [Fact]
        public void UninvoicedTransaction_SaysNoValuesFoundForNone()
        {
            Report report = new UninvoicedTransaction().UninvoicedTransactionReport();

            // With no answer queued the query returns no rows, and the section holds a single No
            // Values Found row across its ten columns.
            Assert.Equal(new[] { "No Values Found|||||||||" }, Lines(report.Sections.Single()));
        }

        [Fact]
        public void ReservationByPayPercentage_WithAndWithoutConference()
        {
            // The column names are just c0 to c15, so the report must take the values by position.
            string[] columns = Enumerable.Range(0, 16).Select(i => "c" + i).ToArray();
            // Columns 12 to 14 hold the accommodation charge, the conference charge and the
            // payment, with payments negative.
            StandInServer.Answer("ORDER BY SdReservations.ReservationID", Table(columns,
                new object[] { 1201, "101", "Sea view", "< Guest >", "< Guest >", "Ann Able", DBNull.Value, 1, Created, Arrive, Depart, 2, 1000m, 200m, -300m, "Late" },
                new object[] { 1202, "102", "Garden", "Acme", "Acme", "Bo Bell", "Choir", 3, Created, Arrive, Depart, 6, 1000m, 0m, 0m, DBNull.Value }));

            Report with = new ReservationByPayPercentage().ReservationByPayPercentageReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), true);
            Report without = new ReservationByPayPercentage().ReservationByPayPercentageReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), false);

            string stay = "|" + Created + "|" + Arrive + "|" + Depart + "|";
            // The paid share is minus the payment over accommodation plus conference: 300 / 1,200
            // = 25% for the first row, and 300 / 2,200 = 13.64% for the totals.
            Report.Section section = with.Sections.Single();
            Assert.Equal(new[] { "Accom Charge", "Conference Charge", "Payment", "Payment %", "Remarks" }, section.Columns.Skip(12).Select(c => c.Text));
            // Paid share of accommodation and conference; the totals row works it out again from
            // the totals.
            Assert.Equal(new[]
            {
                "1201|101|Sea view|< Guest >|< Guest >|Ann Able||1" + stay + "2|R 1,000.00|R 200.00|R -300.00|25.00%|Late",
                "1202|102|Garden|Acme|Acme|Bo Bell|Choir|3" + stay + "6|R 1,000.00|R 0.00|R 0.00|0.00%|",
                "|||||||||||Total|R 2,000.00|R 200.00|R -300.00|13.64%|"
            }, Lines(section));
            section = without.Sections.Single();
            Assert.Equal(new[] { "Accom Charge", "Payment", "Payment %", "Remarks" }, section.Columns.Skip(12).Select(c => c.Text));
            // Without conference the charge column is gone and the share is over accommodation
            // only: 300 / 1,000 = 30% and 300 / 2,000 = 15%.
            Assert.Equal(new[] { "R 1,000.00|R -300.00|30.00%|Late", "R 1,000.00|R 0.00|0.00%|", "R 2,000.00|R -300.00|15.00%|" }, Lines(section).Select(l => string.Join("|", l.Split('|').Skip(12))));
            Assert.DoesNotContain("IsConference = 0", StandInServer.Commands[0].CommandText);
            // The first call, with conference, has no IsConference filter, while the second leaves
            // conference reservations out.
            Assert.Contains("IsConference = 0", StandInServer.Commands[1].CommandText);
        }

        [Fact]
        public void ReservationContact_ListsGuestsWithTheVenueCaptions()
        {
            // The venue's contact and reservation captions become the column headings that follow
            // the fixed ones.
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, CurrencySymbol = "R", ContactText1 = "Diet", ContactText2 = "Language", ReservationText1 = "Market", ReservationText2 = "Source", ReservationText3 = "Purpose", ReservationText4 = "Notes" };
            string[] columns = Enumerable.Range(0, 14).Select(i => "c" + i).ToArray();
            StandInServer.Answer("ORDER BY R.ReservationID", Table(columns,
                new object[] { 1201, "Ann", "Able", "0825550101", "ann@example.com", "Durban", "Vegan", "Leisure", "Web", "Holiday", "Quiet room", Arrive, Depart, "English" }));
            Report report = new ReservationContact().ReservationContactReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 31));

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Folio", "Arrival Date", "Departure Date", "Guest Name", "Guest Surname", "Mobile Number", "Email Address", "City/Town", "Diet", "Language", "Market", "Source", "Purpose", "Notes" }, section.Columns.Select(c => c.Text));
            // The second contact text comes last in the query row but is printed next to the
            // first, and dates print in the short date format.
            Assert.Equal(new[] { "1201|" + Arrive.ToShortDateString() + "|" + Depart.ToShortDateString() + "|Ann|Able|0825550101|ann@example.com|Durban|Vegan|English|Leisure|Web|Holiday|Quiet room" }, Lines(section));
        }

        [Fact]
        public void DetailedCancelledInvoices_OneBlockPerInvoice()
        {
            string[] columns = { "InvoiceID", "Comments", "DateCreated", "UserName", "CancelDate", "CancelUser", "CancelReason", "Line", "Amount" };
            DateTime cancelled = new DateTime(2026, 12, 5);
            // Invoice 55 has two rows and invoice 56 has one; each row is one invoice line, with
            // the invoice's header data repeated.
            StandInServer.Answer("ORDER BY SdInvoices.InvoiceID", Table(columns,
                new object[] { 55, "Bar account ", Created, "Ann Able", cancelled, "Bo Bell", "Wrong account", "Beer", 40m },
                new object[] { 55, "Bar account ", Created, "Ann Able", cancelled, "Bo Bell", "Wrong account", "Wine", 60m },
                new object[] { 56, "Meals", Created, "Ann Able", cancelled, "Bo Bell", "Duplicate", "Lunch", 25.5m }));
            Report report = new DetailedCancelledInvoices().DetailedCancelledInvoicesReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 14), false, false, true);

            Report.Section section = Assert.Single(report.Sections);
            // The first invoice's title goes into the section's column heading, and each later
            // title gets a row of its own after a blank row.
            Assert.Equal("Invoice No. 55", section.Columns[0].Text);
            // Comments are trimmed, and the created date prints without its time.
            string made = " - Generated on : 02/12/2026 - By: Ann Able|";
            Assert.Equal(new[]
            {
                "Bar account" + made, "Cancelled on : 05/12/2026 - By: Bo Bell - Reason: Wrong account|", "Beer|R 40.00", "Wine|R 60.00", "Total|R 100.00", "|",
                "Invoice No. 56|", "Meals" + made, "Cancelled on : 05/12/2026 - By: Bo Bell - Reason: Duplicate|", "Lunch|R 25.50", "Total|R 25.50"
            }, Lines(section));
            // The third flag selects filtering on the cancel date, and the end date is stretched
            // to the last second of its day so that the whole day counts.
            StandInCommand sent = StandInServer.Commands.Single();
            Assert.Contains("SdInvoices.CancelDate >=@StartDate", sent.CommandText);
            Assert.Contains("AccountTypeID = " + (int)AccountType.Patron + " OR", sent.CommandText);
            Assert.Equal(new DateTime(2026, 12, 14, 23, 59, 59), sent.Parameters["@EndDate"].Value);
            // With no date kind chosen the query has no date condition, and still parses.
            new DetailedCancelledInvoices().DetailedCancelledInvoicesReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 14), false, false, false);
            // AssertParses checks that the SQL left without a date condition is still valid
            // syntax.
            AssertParses(StandInServer.Commands.Last().CommandText);
        }

        [Fact]
        public void PaymentsReceived_OneBlockPerPaymentType()
        {
            GarletorCache.PaymentTypes = new List<GarletorPaymentType> { new GarletorPaymentType { PaymentTypeID = 1, Name = "Cash" }, new GarletorPaymentType { PaymentTypeID = 2, Name = "EFT" } };
            string[] columns = { "ReservationID", "DateEffective", "DateCreated", "BankDate", "AccountName", "Comments", "Amount", "UserName" };
            DateTime d = new DateTime(2026, 12, 3, 10, 30, 0);
            // Only the EFT type has an answer; its folio is null and its comment starts with a
            // space.
            StandInServer.Answer("PaymentTypeID = 2 ", Table(columns, new object[] { DBNull.Value, d, d, d, "Staff: Bo Bell", " Salary deduction", 150m, "Able Ann" }));

            Report report = new PaymentsReceived().PaymentsReceivedReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 14));

            Report.Section section = Assert.Single(report.Sections);
            // Cash has no payments, so only the EFT block is written.
            Assert.Equal("EFT", section.Columns[0].Text);
            Assert.Equal(new[]
            {
                "Folio|Effective|Captured|Bank Date|Company|Comment|Amount|User", "|" + d + "|03/12/2026  10:30:00|" + d + "|Staff: Bo Bell|Salary deduction|R 150.00|Able Ann",
                "Total||||||R 150.00|", "|||||||", "Grand Total||||||R 150.00|"
            }, Lines(section));
            // One query runs per payment type, whether or not it returns rows, and the second
            // query carries an employee account-type condition.
            Assert.Equal(2, StandInServer.Commands.Count);
            Assert.Contains("AccountTypeID    = " + (int)AccountType.Employee + " ) ORDER BY", StandInServer.Commands[1].CommandText);
        }
    }
}
