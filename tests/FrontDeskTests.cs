/*
 * Checks four front-desk reports: bookings with cancellations, the group pax list, the summarised
 * housekeeping sheet and the facilities options list. Each test queues result tables in
 * StandInServer under a fragment of the command text the report should send, then runs the report.
 * It compares rows flattened by Texts and Lines and checks the recorded command parameters and
 * SQL. AssertParses runs SQL text through the ScriptDom T-SQL parser, and these helpers are reused
 * by ManagementByDepartmentTests through using static.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GarletorUtils;
using GarletorUtils.Enums;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SqlServerStandIn;
using TorteBex.FrontDesk;
using Xunit;
using static TorteBex.Tests.DatabaseReportTests;

namespace TorteBex.Tests
{
    public class FrontDeskTests
    {
        /// <summary>
        /// VenueID 3 matters here because the group pax query writes it into the SQL text.
        /// </summary>
        public FrontDeskTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, Name = "Hotel Test", CurrencySymbol = "R" };
        }

        internal static string[] Texts(Report.Row pRow)
        {
            return pRow.Cells.Select(c => c.Text).ToArray();
        }

        /// <summary>
        /// Joins each row's cell texts with |, so an empty cell shows as two adjacent bars and a
        /// whole row compares as one string; a row of four empty cells reads |||.
        /// </summary>
        internal static string[] Lines(Report.Section pSection)
        {
            return pSection.Rows.Select(r => string.Join("|", Texts(r))).ToArray();
        }

        /// <summary>
        /// Parses with the TSql160 grammar and quoted identifiers off, discarding the tree. Only
        /// the error list is checked, so this proves syntax, not that the tables or columns exist.
        /// </summary>
        internal static void AssertParses(string pSql)
        {
            new TSql160Parser(false).Parse(new StringReader(pSql), out IList<ParseError> errors);
            Assert.Empty(errors);
        }

        [Fact]
        public void BookingsAndCancellations_ListsBothBlocksWithTheirTotals()
        {
            DateTime arrive = new DateTime(2026, 12, 20, 14, 0, 0), depart = new DateTime(2026, 12, 23, 10, 0, 0), created = new DateTime(2026, 12, 2, 9, 30, 0);
            // The report reads the booking columns by position, so they are named c0 to c22 and
            // only their order counts. The only boolean, at index 18, differs between the two
            // bookings.
            string[] bookingColumns = Enumerable.Range(0, 23).Select(i => "c" + i).ToArray();
            StandInServer.Answer("SdReservations.DateCreated>=@StartDate", Table(bookingColumns,
                new object[] { 1201, "Sea view", arrive, depart, "Smith", 2, 1, DBNull.Value, 300m, DBNull.Value, "Clerk A", "Walk-in", created, DBNull.Value, "", 350m, 9, 0m, true, 40m, 0m, 120m, 0m },
                new object[] { 1202, "Garden", arrive, depart, "Jones", 1, 0, "Acme Tours", 0m, 450m, "Clerk B", "Agent", created, created, "Moved", 0m, 3, 200m, false, 0m, 0m, 0m, 60m }));
            string[] cancelColumns = Enumerable.Range(0, 21).Select(i => "c" + i).ToArray();
            StandInServer.Answer("SdReservations.CancelDate>=@Start", Table(cancelColumns,
                new object[] { 1190, "Suite", arrive, depart, "Brown", 2, 0, DBNull.Value, 0m, 0m, "Clerk A", "Phone", created, new DateTime(2026, 12, 5), "Changed plans", 500m, 6, 25m, 0m, 70m, 0m },
                new object[] { 1191, "Suite", arrive, depart, "Green", 2, 0, DBNull.Value, 99m, 0m, "Clerk A", "Phone", created, DBNull.Value, "", 800m, 6, 0m, 0m, 0m, 0m }));

            BookingsAndCancellations bookings = new BookingsAndCancellations();
            // The start at 08:00 goes as midnight of its day and the end as 23:59:59 of its day,
            // as the parameter checks below show.
            Report report = bookings.BookingsAndCancellationsReport(new DateTime(2026, 12, 1, 8, 0, 0), new DateTime(2026, 12, 14), false);

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal("Bookings", section.Columns[0].Text);
            Assert.Equal(new[] { "Folio", "Room Description", "Arrival", "Departure", "Guest", "Adults", "Children", "Booked By", "Guest Balance", "Company Balance", "Username", "Business Source", "Date Created", "Accommodation Value", "BN", "Conference Value", "Extras Value" }, Texts(section.Rows[0]).Take(17));
            // An active booking shows its accommodation and extras; an inactive one what was
            // cancelled with its reason.
            Assert.Equal(new[] { "1201", "Sea view", arrive.ToString(), depart.ToString(), "Smith", "2", "1", "Guest", "R 300.00", "R 0.00", "Clerk A", "Walk-in", created.ToString(), "R 350.00", "9", "R 40.00", "R 120.00" }, Texts(section.Rows[1]).Take(17));
            // Booking 1201's DBNull booker prints as Guest and its DBNull company balance as R
            // 0.00, while 1202 shows its company and 450.
            Assert.Equal(new[] { "Acme Tours", "R 0.00", "R 450.00" }, Texts(section.Rows[2]).Skip(7).Take(3));
            // For the inactive 1202 the accommodation cell shows 200, although its own
            // accommodation column holds 0.
            Assert.Equal(new[] { "R 200.00", "3", "R 0.00", "R 60.00" }, Texts(section.Rows[2]).Skip(13).Take(4));
            // Totals add both bookings: guest balances 300 + 0, company balances 0 + 450,
            // accommodation 350 + 200 = 550, conference 40 + 0, and extras 120 + 60 = 180.
            Assert.Equal(new[] { "Totals", "R 300.00", "R 450.00", "R 550.00", "R 40.00", "R 180.00" }, Texts(section.Rows[3]).Where(t => t != ""));
            Assert.Equal("Cancellations", section.Rows[4].Cells[0].Text);
            Assert.Equal(new[] { "Date Cancelled", "Reason", "Business Source", "Date Created", "Accommodation Value", "Conference Value", "BN", "Extras Value" }, Texts(section.Rows[5]).Skip(11));
            // The cancellation without a reason is left out of the list and the totals.
            Assert.Equal(new[] { "1190", "Suite", arrive.ToString(), depart.ToString(), "Brown", "2", "0", "Guest", "R 0.00", "R 0.00", "Clerk A", new DateTime(2026, 12, 5).ToString(), "Changed plans", "Phone", created.ToString(), "R 500.00", "R 25.00", "6", "R 70.00" }, Texts(section.Rows[6]));
            // Only 1190 counts here, giving accommodation 500, conference 25 and extras 70; 1191's
            // 800 is left out.
            Assert.Equal(new[] { "Totals", "R 0.00", "R 0.00", "R 500.00", "R 25.00", "R 70.00" }, Texts(section.Rows[7]).Where(t => t != ""));
            // The eight rows are: heading row, two bookings, totals, the Cancellations title, its
            // heading row, one cancellation and totals.
            Assert.Equal(8, section.Rows.Count);

            Assert.Equal(2, StandInServer.Commands.Count);
            Assert.Equal(new DateTime(2026, 12, 1), StandInServer.Commands[0].Parameters["@StartDate"].Value);
            Assert.Equal(new DateTime(2026, 12, 14, 23, 59, 59), StandInServer.Commands[1].Parameters["@End"].Value);
            // The same instance run again starts at the top with fresh totals.
            Assert.Equal(Lines(section), Lines(bookings.BookingsAndCancellationsReport(new DateTime(2026, 12, 1, 8, 0, 0), new DateTime(2026, 12, 14), false).Sections.Single()));
        }

        [Fact]
        public void GroupPaxList_SubtotalsEachDayAndTotalsAll()
        {
            DateTime day1 = new DateTime(2026, 12, 1), day2 = new DateTime(2026, 12, 2);
            string[] columns = { "Date", "GroupName", "GroupPax", "GroupRN" };
            // One result set a day; the third day has no groups.
            StandInServer.Answer("WHILE (@Date <= @EndDate)",
                Table(columns, new object[] { day1, "Choir", 20, 10 }, new object[] { day1, "Rugby", 30, 15 }),
                Table(columns, new object[] { day2, "Choir", 18, 9 }),
                Table(columns));

            // The start at 15:00 and the end at 09:00 are both cut to midnight of their days, and
            // each day of the loop takes the next of the three queued tables.
            Report report = new GroupPaxList().GroupPaxListReport(day1.AddHours(15), new DateTime(2026, 12, 3, 9, 0, 0));

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Date", "Group Name", "Pax", "RN" }, section.Columns.Select(c => c.Text));
            // Each day with groups lists them, then a subtotal with no group name, then an empty
            // separator; the day without groups adds neither. The totals are 20 + 30 + 18 = 68 pax
            // and 10 + 15 + 9 = 34 RN.
            Assert.Equal(new[]
            {
                "01/12/2026|Choir|20|10", "01/12/2026|Rugby|30|15", "01/12/2026||50|25", "|||",
                "02/12/2026|Choir|18|9", "02/12/2026||18|9", "|||", "|Totals :|68|34"
            }, Lines(section));
            // Only the subtotal rows and the final total row are bold.
            Assert.Equal(new[] { false, false, true }, section.Rows.Take(3).Select(r => r.Style.Bold));
            Assert.True(section.Rows.Last().Style.Bold);
            StandInCommand sent = StandInServer.Commands.First();
            Assert.Equal(day1, sent.Parameters["@StartDate"].Value);
            Assert.Equal(new DateTime(2026, 12, 3), sent.Parameters["@EndDate"].Value);
            // The active VenueID is written into the command as a literal, not passed as a
            // parameter.
            Assert.Contains("VenueID=3 GROUP BY", sent.CommandText);
        }

        [Fact]
        public void HouseKeepingSummarised_PutsEachUsersRoomsUnderTheirName()
        {
            DateTime day = new DateTime(2026, 12, 14);
            // The users, product types and products come from the static cache, and the names in
            // the sheet are built from these lists.
            GarletorCache.Users = new List<GarletorUser>
            {
                new GarletorUser { UserID = 7, FirstName = "Ann", LastName = "Able" },
                new GarletorUser { UserID = 9, FirstName = "Bo", LastName = "Bell" }
            };
            GarletorCache.ProductTypes = new List<SdhProductType>
            {
                new SdhProductType { ProductTypeID = 1, ProductTypeType = ProductTypeTypes.Accommodation, IsActive = true },
                new SdhProductType { ProductTypeID = 2, ProductTypeType = ProductTypeTypes.Conference, IsActive = true }
            };
            GarletorCache.Products = new List<SdhProduct>
            {
                new SdhProduct { ProductID = 101, ProductTypeID = 1, Name = "101", Description = "Sea view", IsActive = true },
                new SdhProduct { ProductID = 102, ProductTypeID = 1, Name = "102", Description = "Garden", IsActive = true },
                new SdhProduct { ProductID = 103, ProductTypeID = 1, Name = "103", Description = "Pool", IsActive = true },
                new SdhProduct { ProductID = 201, ProductTypeID = 2, Name = "Hall", Description = "Main hall", IsActive = true }
            };
            string[] productColumns = { "Name", "Description", "Responsible_UserID" };
            // The responsible users become the columns after Stay Overs, in the order returned,
            // named by the cached first and last name rather than by UserName.
            StandInServer.Answer("SELECT DISTINCT GarletorProducts.Responsible_UserID", Table(new[] { "Responsible_UserID", "UserName" },
                new object[] { 7, "AbleAnn" }, new object[] { 9, "BellBo" }));
            // Two reservations share room 102 and the hall has one too: more rows than the three
            // rooms counted.
            StandInServer.Answer("DateDepart>@Date1", Table(productColumns,
                new object[] { "101 ", "Sea view", 7 }, new object[] { "102", "Garden", 9 }, new object[] { "102", "Garden", 9 }, new object[] { "Hall", "Main hall", 7 }));
            // Arrivals give Bo room 103, while 104 has a DBNull user and lands in a fourth column
            // after the named users.
            StandInServer.Answer("DateArrival=@Date1", Table(productColumns,
                new object[] { "103", "Pool", 9 }, new object[] { "104", "Loft", DBNull.Value }));
            // Reservation counts per product: 101 and 102 are counted, the hall has 0, and 103 has
            // no row.
            StandInServer.Answer("COUNT(ReservationID)", Table(new[] { "ProductID", "Count" },
                new object[] { 101, 1 }, new object[] { 102, 1 }, new object[] { 201, 0 }));

            Report report = new HouseKeepingSummarised().HouseKeepingSummarisedReport(day, true, true, false, true, true);

            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Stay Overs", "Ann Able", "Bo Bell" }, section.Columns.Take(3).Select(c => c.Text));
            // Stay overs are placed by Responsible_UserID and fill row by row: Ann gets 101 then
            // the hall, and Bo gets 102 twice. The printed 101 carries no trailing space, and a
            // blank row closes the block. Available Products lists only 103; the hall, a
            // conference product, is not listed even though its count is 0.
            Assert.Equal(new[]
            {
                "|101 - Sea view|102 - Garden|", "|Hall - Main hall|102 - Garden|", "|||", "Arrivals|||", "||103 - Pool|104 - Loft",
                "Available Products|||", "103|Pool||"
            }, Lines(section));
            string arrivals = StandInServer.Commands.Single(c => c.CommandText.Contains("DateArrival=@Date1")).CommandText;
            // The arrivals query keeps statuses below RoomOccupied, with the enum's value written
            // into the SQL.
            Assert.Contains("ReservationStatusID<" + (int)ReservationStatusTypes.RoomOccupied, arrivals);
            // The last command ends at midnight after the report day.
            Assert.Equal(day.AddDays(1), StandInServer.Commands.Last().Parameters["@End"].Value);
        }

        [Fact]
        public void FacilitiesServicesOptionsNotChanged_ListsTheOptionsOfTheDay()
        {
            DateTime day = new DateTime(2026, 12, 14);
            StandInServer.Answer("NOT IN (SELECT DISTINCT GarletorFacilities.FacilityID", Table(new[] { "Room", "RoomDescription", "Option" },
                new object[] { "101", "Sea view", "Breakfast" }, new object[] { "102", "Garden", "Parking" }));

            // Runs with an empty first argument, and the single queued table is printed row for
            // row.
            Report report = new FacilitiesServicesOptionsNotChanged().FacilitiesServicesOptionsNotChangedReport("", day, true);

            Assert.Equal("Facilities Services Options Not Changed", report.Header);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Room", "Room Description", "Option Description" }, section.Columns.Select(c => c.Text));
            Assert.Equal(new[] { "101|Sea view|Breakfast", "102|Garden|Parking" }, Lines(section));
            StandInCommand sent = Assert.Single(StandInServer.Commands);
            Assert.Contains("@EndDate AND IsChargeable = 1", sent.CommandText);
            // The end bound is the last second of the report day: midnight of the next day minus
            // one second.
            Assert.Equal(day.AddDays(1).AddSeconds(-1), sent.Parameters["@EndDate"].Value);
            // The command is T-SQL, and the room-type subquery filters the table it joins.
            AssertParses(sent.CommandText);
            Assert.Contains("WHERE GarletorProductTypes.ProductTypeType = 0)", sent.CommandText);
        }
    }
}
