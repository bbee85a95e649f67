/*
 * Checks that the guest online comments report turns queued rows into report cells and sends one
 * parameterised command. It also checks that the Utils SQL value readers map null and DBNull to
 * fixed defaults. Every test starts from the state the constructor sets and queues result tables
 * in StandInServer under a fragment of the expected command text. It then runs the report and
 * inspects both the Report sections and the commands recorded in StandInServer.Commands. The Table
 * helper is shared with the other test classes through using static.
 */
using System;
using System.Data;
using System.Linq;
using GarletorUtils;
using SBase;
using SqlServerStandIn;
using TorteBex.FrontDesk;
using Xunit;

// The reports read shared static state (the venue cache and the stand-in server).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteBex.Tests
{
    public class DatabaseReportTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test and
        /// drops the previous test's queued answers and recorded commands. The venue is set because
        /// the reports read it from the static cache.
        /// </summary>
        public DatabaseReportTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { Name = "Hotel Test", CurrencySymbol = "R" };
        }

        /// <summary>
        /// Every column is typed object, so one table can hold dates, numbers, strings and DBNull
        /// side by side. Each row array is added by position, so its values must follow pColumns in
        /// order.
        /// </summary>
        internal static DataTable Table(string[] pColumns, params object[][] pRows)
        {
            DataTable table = new DataTable();
            foreach (string column in pColumns)
            {
                table.Columns.Add(column, typeof(object));
            }
            foreach (object[] row in pRows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        [Fact]
        public void GuestOnlineComments_ListsTheCommentsOfThePeriod()
        {
            DateTime start = new DateTime(2026, 12, 1), end = new DateTime(2026, 12, 14, 23, 59, 59);
            DateTime late = new DateTime(2026, 12, 12, 9, 15, 0), early = new DateTime(2026, 12, 3, 18, 0, 0);
            StandInServer.Answer("FROM GuestOnlineComments", Table(new[] { "DateCreated", "GuestName", "ReservationID", "Room", "Comments" },
                new object[] { late, "Ann Smith", 1204, "101 - Sea view", "Please bring extra towels." },
                new object[] { early, DBNull.Value, 1187, "7 - Garden", "Late checkout, please." }));

            Report report = new GuestOnlineComments().GuestOnlineCommentsReport(start, end);

            Assert.Equal("GOS - Service Requests", report.Header);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Created Date", "Guest Name", "Folio #", "Room", "Comments" }, section.Columns.Select(c => c.Text));
            Assert.Equal(new[] { late.ToString(), "Ann Smith", "1204", "101 - Sea view", "Please bring extra towels." }, section.Rows[0].Cells.Select(c => c.Text));
            // A DBNull guest name prints as an empty cell and the id 1187 as its plain text; rows
            // keep the order in which they were queued.
            Assert.Equal(new[] { early.ToString(), "", "1187", "7 - Garden", "Late checkout, please." }, section.Rows[1].Cells.Select(c => c.Text));

            // The answer was queued under FROM GuestOnlineComments, but the same single command
            // also reads SdContacts. Both period bounds go as parameters, the start typed
            // DbType.DateTime.
            StandInCommand sent = Assert.Single(StandInServer.Commands);
            Assert.Contains("FROM SdContacts AS C", sent.CommandText);
            Assert.Equal(start, sent.Parameters["@StartDate"].Value);
            Assert.Equal(DbType.DateTime, sent.Parameters["@StartDate"].DbType);
            Assert.Equal(end, sent.Parameters["@EndDate"].Value);
        }

        [Fact]
        public void GuestOnlineComments_NoCommentsLeavesTheHeadingsOnly()
        {
            GarletorCache.SharedDatabaseName = "Shared";
            try
            {
                // Nothing is queued, so the command returns no rows, yet the section and its five
                // column headings are still built.
                Report report = new GuestOnlineComments().GuestOnlineCommentsReport(DateTime.Today, DateTime.Today);

                Report.Section section = Assert.Single(report.Sections);
                Assert.Equal(5, section.Columns.Count);
                Assert.Empty(section.Rows);
                // Shared tables are named in the shared database.
                Assert.Contains("FROM Shared.dbo.SdContacts AS C", StandInServer.Commands.Single().CommandText);
            }
            finally
            {
                // The shared name is static, and clearing it stops the prefix leaking into later
                // tests.
                GarletorCache.SharedDatabaseName = null;
            }
        }

        [Fact]
        public void SqlValues_NullsBecomeTheReportsDefaults()
        {
            // null and DBNull.Value must give the same defaults: empty text, id -1,
            // DateTime.MinValue, and zero or false.
            foreach (object nothing in new object[] { null, DBNull.Value })
            {
                Assert.Equal("", Utils.SQLObjectGetString(nothing));
                Assert.Equal(-1, Utils.SQLObjectGetId(nothing));
                Assert.Equal(DateTime.MinValue, Utils.SQLObjectGetDateTime(nothing));
                Assert.Equal(0m, Utils.SQLObjectGetDecimal(nothing));
                Assert.False(Utils.SQLGetObjectBoolean(nothing));
                Assert.Equal(0d, Utils.SQLGetDouble(nothing));
            }

            // Strings are not trimmed and a decimal keeps its two-place scale in text. A long id
            // narrows to int, and a double 12.5 converts to decimal 12.5.
            Assert.Equal(" Ann ", Utils.SQLObjectGetString(" Ann "));
            Assert.Equal("12.50", Utils.SQLObjectGetString(12.50m));
            Assert.Equal(42, Utils.SQLObjectGetId(42L));
            Assert.Equal(12.5m, Utils.SQLObjectGetDecimal(12.5d));
            Assert.True(Utils.SQLGetObjectBoolean(true));
            Assert.Equal(0.15d, Utils.SQLGetDouble(0.15m));
        }
    }
}
