using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarletorUtils;
using GarletorUtils.Structs;
using SqlServerStandIn;
using TorteBex.Companies;
using TorteBex.Contact_And_Accounts;
using Xunit;
using static TorteBex.Tests.DatabaseReportTests;
using static TorteBex.Tests.FrontDeskTests;

namespace TorteBex.Tests
{
    public class ContactsAndCompaniesTests
    {
        public ContactsAndCompaniesTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, Name = "Hotel Test", CurrencySymbol = "R" };
        }

        [Fact]
        public void CRMReport_MergesStaysByEmailWhateverItsCase()
        {
            string[] columns = { "Firstname", "Lastname", "Email", "BookedBy", "NoOfReservations", "TotalSpent", "DateArrival", "DateDepart", "ContactID" };
            // The NoOfReservations values, 11 to 14, are not what the report shows; the expected
            // stay counts of 1, 2 and 2 match the number of rows per address.
            StandInServer.Answer("ORDER BY Email, TotalSpent", Table(columns,
                new object[] { "No", "Mail", DBNull.Value, DBNull.Value, 11, 100m, new DateTime(2026, 12, 1), new DateTime(2026, 12, 3), 1 },
                new object[] { "Ann", "Able", "ann@example.com", "Acme", 12, 200m, new DateTime(2026, 12, 2, 14, 0, 0), new DateTime(2026, 12, 5, 10, 0, 0), 2 },
                new object[] { "Annie", "Able", "ANN@example.com", DBNull.Value, 13, 50.5m, new DateTime(2026, 12, 8), new DateTime(2026, 12, 9), 2 },
                new object[] { "Bo", "Bell", "bo@example.com", DBNull.Value, 14, 75m, new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), 3 },
                new object[] { "Bo", "Bell", "bo@example.com", DBNull.Value, 14, 75m, new DateTime(2026, 12, 10), new DateTime(2026, 12, 12), 3 }));

            Report report = new CRM().CRMReport(new DateTime(2026, 12, 1, 9, 0, 0), new DateTime(2026, 12, 14));

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Guest First Name", "Guest Last name", "Email", "Booked By", "Room Nights", "No of Reservations", "Total Spent" }, section.Columns.Select(c => c.Text));
            // The stay without an email comes first, then one row per address with the first
            // stay's names and the nights, stays and spend added up, twin stays included.
            Assert.Equal(new[] { "No|Mail|||2|1|R 100.00", "Ann|Able|ann@example.com|Acme|4|2|R 250.50", "Bo|Bell|bo@example.com||4|2|R 150.00" }, Lines(section));
            StandInCommand sent = Assert.Single(StandInServer.Commands);
            // The 09:00 start time is dropped and the end date is carried to its last second, so
            // whole days are covered.
            Assert.Equal(new DateTime(2026, 12, 1), sent.Parameters["@StartDate"].Value);
            Assert.Equal(new DateTime(2026, 12, 14, 23, 59, 59), sent.Parameters["@EndDate"].Value);
        }

        [Fact]
        public void BirthdayAnniversary_WritesBothBlocks()
        {
            StandInServer.Answer("Birthdate IS NOT NULL", Table(new[] { "Firstname", "Lastname", "Birthdate", "EmailAddress" },
                new object[] { "Ann", "Able", new DateTime(1980, 12, 30), "ann@example.com" }));
            StandInServer.Answer("AnniversaryDate IS NOT NULL", Table(new[] { "Firstname", "Lastname", "AnniversaryDate", "EmailAddress" },
                new object[] { "Bo", "Bell", new DateTime(2001, 12, 10), DBNull.Value }));

            Report report = new BirthdayAnniversary().BirthdayAnniversaryReport(new DateTime(2026, 12, 20), new DateTime(2027, 1, 5), true, true, 1);

            Assert.Equal("Birthdays & Anniversaries", report.Header);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "First Name", "Birth date", "Age", "Email Address" }, section.Columns.Select(c => c.Text));
            // Ages and years are counted against the current year, not the report period. Two
            // empty rows and a repeated header row separate the birthdays from the anniversaries,
            // and Bo's null email shows as empty.
            Assert.Equal(new[]
            {
                "Ann Able|30/12/1980|" + (DateTime.Now.Year - 1980) + "|ann@example.com", "|||", "|||",
                "First Name|Anniversary Date|Years|Email Address", "Bo Bell|10/12/2001|" + (DateTime.Now.Year - 2001) + "|"
            }, Lines(section));
            // A period over the year end matches by month and day from the start on, or up to the
            // end.
            foreach (StandInCommand sent in StandInServer.Commands)
            {
                AssertParses(sent.CommandText);
                Assert.Contains(">= @Start OR ", sent.CommandText);
                // Each date is sent as month times 100 plus day: 20 December gives 1220 and 5
                // January gives 105.
                Assert.Equal(new object[] { 1220, 105 }, new[] { sent.Parameters["@Start"].Value, sent.Parameters["@End"].Value });
            }
        }

        [Fact]
        public void TopTourOperators_RanksOnThreeSheets()
        {
            string[] columns = { "Name", "Agent", "Pax", "Revenue", "Beds" };
            // Acme's two rows become one company with 3 pax, 8 beds and 1,200 revenue; its 2 rooms
            // sold match its two rows.
            StandInServer.Answer("ORDER BY A.Name,Agent", Table(columns,
                new object[] { "Acme Tours", "Ann Able", 2, 1000m, 6 },
                new object[] { "Acme Tours", "Ann Able", 1, 200m, 2 },
                new object[] { "Best Travel", "Bo Bell", 4, 900m, 4 },
                new object[] { "Cape Trips", "Cy Cole", 2, 3000m, 20 },
                new object[] { "Dune Lodge", "Di Dee", 1, 0m, 2 }));

            Report report = new TopTourOperators().GetTopTourOperatorReport(false, new DateTime(2026, 12, 1), new DateTime(2026, 12, 14), new List<TypeStruct> { new TypeStruct { TypeID = 4 }, new TypeStruct { TypeID = 6 } });

            Assert.Equal(new[] { "TOP BEDNIGHT PERFORMING", "TOP REVENUE PERFORMING", "TOP YIELD PERFORMING" }, report.Pages.Select(p => p.Name));
            Report.Section beds = report.Pages[0].Sections.Single();
            Assert.Equal(new[] { "BOOKING COMPANY", "PAX", "BEDS SOLD", "ROOMS SOLD", "TOTAL REVENUE", "YIELD / ACHIEVED RATE PER PERSON" }, beds.Columns.Select(c => c.Text));
            // Totals of pax, beds, rooms and revenue; the average rate is the total revenue over
            // the pax total. The last company is listed though it earned nothing.
            string[] totals = { "|10|34|5|R 5,100.00|", "|||||", "||||Average Rate p/p|R 510.00" };
            // Yield is revenue over beds sold: Cape 3,000 / 20 = 150, Acme 1,200 / 8 = 150 and
            // Best 900 / 4 = 225. Dune's zero revenue gives 0 without failing. This page is
            // ordered by beds: 20, 8, 4, 2.
            Assert.Equal(new[] { "Cape Trips|2|20|1|R 3,000.00|R 150.00", "Acme Tours|3|8|2|R 1,200.00|R 150.00", "Best Travel|4|4|1|R 900.00|R 225.00", "Dune Lodge|1|2|1|R 0.00|R 0.00" }.Concat(totals), Lines(beds));
            Assert.Equal(new[] { "Cape Trips", "Acme Tours", "Best Travel" }, report.Pages[1].Sections.Single().Rows.Take(3).Select(r => r.Cells[0].Text));
            // Best leads on yield with 225; Cape and Acme tie at 150, and Cape stays ahead.
            Assert.Equal(new[] { "Best Travel", "Cape Trips", "Acme Tours" }, report.Pages[2].Sections.Single().Rows.Take(3).Select(r => r.Cells[0].Text));
            // The yield page ends with the same totals, after its four company rows.
            Assert.Equal(totals, Lines(report.Pages[2].Sections.Single()).Skip(4));
            string sql = Assert.Single(StandInServer.Commands).CommandText;
            // The SQL leaves out comp reservations and keeps only the product type ids given, 4
            // and 6.
            Assert.Contains("R.ReservationTypeID <>" + (int)GarletorReservationTypes.ReservationTypes.Comp, sql);
            Assert.Contains("P.ProductTypeID IN (4 , 6 ))", sql);
        }

        [Fact]
        public void PaymentsReceivedFromCompanies_OneBlockPerPaymentType()
        {
            // The report makes one query per cached payment type, so Card is queried too, although
            // no answer is registered for it.
            GarletorCache.PaymentTypes = new List<GarletorPaymentType> { new GarletorPaymentType { PaymentTypeID = 1, Name = "Cash" }, new GarletorPaymentType { PaymentTypeID = 2, Name = "EFT" }, new GarletorPaymentType { PaymentTypeID = 3, Name = "Card" } };
            string[] columns = { "ReservationID", "DateEffective", "DateCreated", "BankDate", "AccountName", "Comments", "Amount", "UserName" };
            DateTime d = new DateTime(2026, 12, 3, 10, 30, 0);
            // The padding in "Acme Tours " and " Deposit" is trimmed in the output. The row with
            // no reservation and an empty account name shows an empty folio and the name Guest.
            StandInServer.Answer("PaymentTypeID = 1 ", Table(columns, new object[] { 1201, d, d, d, "Acme Tours ", " Deposit", 500m, "Clerk A" }, new object[] { DBNull.Value, d, d, d, "", "", 250m, "Clerk B" }));
            StandInServer.Answer("PaymentTypeID = 2 ", Table(columns, new object[] { 1202, d, d, d, "Best Travel", "", 125.5m, "Clerk A" }));

            Report report = new PaymentsReceivedFromCompanies().GetCompaniesPaymentsReceivedReport(false, new DateTime(2026, 12, 1), new DateTime(2026, 12, 14), new List<TypeStruct>());

            Report.Section section = Assert.Single(report.Sections);
            // The first type's name is the section's first column title; later types open their
            // block with a row holding the name.
            Assert.Equal("Cash", section.Columns[0].Text);
            string header = "Folio|Effective|Captured|Bank Date|Company|Comment|Amount|User";
            // Card has no payments, so it has no block.
            Assert.Equal(new[]
            {
                header, "1201|" + d + "|03/12/2026  10:30:00|" + d + "|Acme Tours|Deposit|R 500.00|Clerk A", "|" + d + "|03/12/2026  10:30:00|" + d + "|Guest||R 250.00|Clerk B",
                "Total||||||R 750.00|", "|||||||", "EFT|||||||", header, "1202|" + d + "|03/12/2026  10:30:00|" + d + "|Best Travel||R 125.50|Clerk A",
                "Total||||||R 125.50|", "|||||||", "Grand Total||||||R 875.50|"
            }, Lines(section));
            Assert.Equal(3, StandInServer.Commands.Count);
            // The first query leaves out agent accounts.
            Assert.Contains("AccountTypeID <> " + (int)SdAccounts.AccountTypes.Agent, StandInServer.Commands[0].CommandText);
            // The third command is the Card query; even with no rows, its end date is carried to
            // the last second of the day.
            Assert.Equal(new DateTime(2026, 12, 14, 23, 59, 59), StandInServer.Commands[2].Parameters["@EndDate"].Value);
        }
    }
}
