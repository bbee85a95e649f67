/*
 * Exercises the occupancy graph workbook, its capacity arithmetic and the rate occupancy report
 * against StandInServer, whose queued answers feed each query in turn. The constructor resets the
 * server and fills GarletorCache with a venue, two product types of 2 and 4 pax, and four
 * products, one of them hidden; every test reads that cache. Filter builds the OccGraphStruct the
 * report code takes. Each test checks both the produced output and the commands that reached the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using GarletorUtils;
using GarletorUtils.Structs;
using SqlServerStandIn;
using TorteBex.Key_Statistics;
using TorteBex.Marketing;
using Xunit;
using static TorteBex.Tests.DatabaseReportTests;
using static TorteBex.Tests.FrontDeskTests;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace TorteBex.Tests
{
    public class OccupancyTests
    {
        /// <summary>
        /// These are the columns of the per-day count rows answered for the occupancy query: rooms,
        /// adults, the three child bands, then complimentary rooms and beds.
        /// </summary>
        private static readonly string[] OccupancyColumns = { "Rooms", "Adults", "Child1", "Child2", "Child3", "CompRooms", "CompBeds" };

        public OccupancyTests()
        {
            StandInServer.Reset();
            GarletorCache.ActiveVenue = new GarletorVenue { VenueID = 3, Name = "Hotel Test", CurrencySymbol = "R", Child1Text = "Infants", Child2Text = "Kids", Child3Text = "Teens" };
            GarletorCache.ProductTypes = new List<SdhProductType>
            {
                new SdhProductType { ProductTypeID = 1, IsActive = true, MaxPax = 2 },
                new SdhProductType { ProductTypeID = 2, IsActive = true, MaxPax = 4 }
            };
            GarletorCache.Products = new List<SdhProduct>
            {
                new SdhProduct { ProductID = 101, ProductTypeID = 1, IsActive = true },
                new SdhProduct { ProductID = 102, ProductTypeID = 1, IsActive = true },
                new SdhProduct { ProductID = 201, ProductTypeID = 2, IsActive = true },
                new SdhProduct { ProductID = 202, ProductTypeID = 2, IsActive = true, IsHidden = true }
            };
        }

        /// <summary>
        /// Sets every id filter to -1 and varies only the complimentary flag and the product type
        /// list.
        /// </summary>
        private static OccupancyGraph.OccGraphStruct Filter(bool pComplimentary, params int[] pProductTypes)
        {
            return new OccupancyGraph.OccGraphStruct
            {
                Type = -1, BusSource = -1, Nationality = -1, ReservationStatus = -1, BookedBy = -1, PayResp = -1, ResText1 = -1, Room = -1,
                Complimentary = pComplimentary, ProductTypes = pProductTypes.Select(t => new TypeStruct { TypeID = t }).ToList()
            };
        }

        [Fact]
        public void OccupancyGraph_WritesTheDayTableTotalsAndTwoCharts()
        {
            // Two days: one room with two adults, then two rooms with three adults and a child.
            StandInServer.Answer("SELECT COUNT(*),SUM(SdReservations.Adults)", Table(OccupancyColumns, new object[] { 1, 2, 0, 0, 0, 0, 0 }));
            // The second answer for the same query text becomes the second day's counts, as the
            // day rows below show.
            StandInServer.Answer("SELECT COUNT(*),SUM(SdReservations.Adults)", Table(OccupancyColumns, new object[] { 2, 3, 1, 0, 0, 0, 0 }));
            // Only one amount is queued, and both days show R 500.00 against it, which gives the R
            // 1,000.00 total.
            StandInServer.Answer("SELECT SUM(Amount) FROM SdTransactions", Table(new[] { "Amount" }, new object[] { 500m }));

            byte[] bytes = new OccupancyGraph(new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), Filter(true, 1, 2)).GetBytes();

            using (XLWorkbook book = new XLWorkbook(new MemoryStream(bytes)))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Func<int, string> line = r => string.Join("|", Enumerable.Range(1, 12).Select(c => sheet.Cell(r, c).GetFormattedString()));
                Assert.Equal("Hotel Test", sheet.Cell(1, 1).GetString());
                // Row 47 is the table header; the blank headings belong to the hidden
                // available-rooms and available-beds columns.
                Assert.Equal("Date|Room Nights||Bed Nights||Adults Per Night|Infants|Kids|Teens|Room Nights %|Bed Nights %|Acc Value", line(47));
                // Three rooms (the hidden product is left out) sleeping eight.
                Assert.Equal("01/12/2026|1|2|2|6|2|0|0|0|33.33|25.00|R 500.00", line(48));
                // On day two, 2 of 3 rooms gives 66.67 with 1 left, and three adults plus one
                // child fill 4 of 8 beds, which is 50.00 with 4 left.
                Assert.Equal("02/12/2026|2|1|4|4|3|1|0|0|66.67|50.00|R 500.00", line(49));
                // The totals derive the rates again from the sums: 3 of 6 room nights is 50.00,
                // and 6 of 16 bed nights is 37.50.
                Assert.Equal("Grand Totals|3||6||5|1|0|0|50.00|37.50|R 1,000.00", line(50));
                Assert.True(sheet.Column(3).IsHidden);
                Assert.True(sheet.Column(5).IsHidden);
            }
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(new MemoryStream(bytes), false))
            {
                DrawingsPart drawings = document.WorkbookPart.WorksheetParts.Single().DrawingsPart;
                List<Xdr.AbsoluteAnchor> anchors = drawings.WorksheetDrawing.Elements<Xdr.AbsoluteAnchor>().ToList();
                // Anchor positions and sizes are in EMU, 12700 per point, so the two charts sit
                // side by side at 5 and 650 points, each 650 points wide.
                Assert.Equal(new long[] { 5 * 12700, 650 * 12700 }, anchors.Select(a => a.Position.X.Value));
                Assert.All(anchors, a => Assert.Equal(650L * 12700, a.Extent.Cx.Value));
                List<C.ChartSpace> charts = drawings.ChartParts.Select(p => p.ChartSpace).ToList();
                Assert.Equal(new[] { "Room Occupancy for 01 December 2026 - 02 December 2026", "Bed Occupancy for 01 December 2026 - 02 December 2026" },
                    charts.Select(c => c.Descendants<C.Title>().Single().InnerText));
                // Percent-stacked lines show occupied against available as shares of each day's
                // capacity.
                Assert.All(charts, c => Assert.Equal(C.GroupingValues.PercentStacked, c.Descendants<C.Grouping>().Single().Val.Value));
                // The available rooms and beds sit in hidden columns and must still be plotted.
                Assert.All(charts, c => Assert.False(c.Descendants<C.PlotVisibleOnly>().Single().Val.Value));
                // The room chart plots column B (room nights) and column C (rooms left) over the
                // dates in A48:A49, and the bed chart uses columns D and E.
                Assert.Equal(new[] { "'OccupancyGraph'!$A$48:$A$49", "'OccupancyGraph'!$B$48:$B$49", "'OccupancyGraph'!$A$48:$A$49", "'OccupancyGraph'!$C$48:$C$49" },
                    charts[0].Descendants<C.LineChartSeries>().SelectMany(s => new[] { s.GetFirstChild<C.CategoryAxisData>().InnerText, s.GetFirstChild<C.Values>().InnerText }));
                Assert.Equal(new[] { "'OccupancyGraph'!$D$48:$D$49", "'OccupancyGraph'!$E$48:$E$49" }, charts[1].Descendants<C.Values>().Select(v => v.InnerText));
            }
            // The last query is parameterised with the final day of the range.
            Assert.Equal(new DateTime(2026, 12, 2), StandInServer.Commands.Last().Parameters["@Date"].Value);
        }

        [Fact]
        public void CalcOccupancyGraph_TakesComplimentaryStaysOffTheCapacity()
        {
            // Reset comes after construction so that the queued answers and recorded commands
            // below belong to CalcOccupancyGraph alone.
            OccupancyGraph graph = new OccupancyGraph(new DateTime(2026, 12, 1), new DateTime(2026, 12, 1), Filter(true, 1));
            StandInServer.Reset();
            // Day one has a null infant count, which counts as none, and takes 1 complimentary
            // room and 2 complimentary beds; day two returns no row.
            StandInServer.Answer("SELECT COUNT(*),SUM(SdReservations.Adults)", Table(OccupancyColumns, new object[] { 1, 2, DBNull.Value, 1, 0, 1, 2 }));
            StandInServer.Answer("SELECT COUNT(*),SUM(SdReservations.Adults)", Table(OccupancyColumns));
            StandInServer.Answer("SELECT SUM(Amount) FROM SdTransactions", Table(new[] { "Amount" }, new object[] { 750m }));
            // The null amount for day two adds nothing, so AccValue stays at 750.
            StandInServer.Answer("SELECT SUM(Amount) FROM SdTransactions", Table(new[] { "Amount" }, new object[] { DBNull.Value }));

            OccupancyGraph.OccGraphStruct result = graph.CalcOccupancyGraph(new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), Filter(false, 1));

            // Type 1 has two rooms sleeping four; the first day loses one complimentary room.
            Assert.Equal(2, result.TotalRooms);
            Assert.Equal(4, result.TotalBeds);
            Assert.Equal(1, result.RoomNights);
            Assert.Equal(3, result.BedNights);
            Assert.Equal(2, result.AdultNight);
            Assert.Equal(1, result.ChildrenNight);
            Assert.Equal(750m, result.AccValue);
            // Over two days capacity is 4 rooms less the 1 complimentary room, so 1 room night
            // gives 100/3 percent; beds are 8 less 2, so 3 bed nights give 50.
            Assert.Equal(100m / 3, result.RoomOcc);
            Assert.Equal(50m, result.BedOcc);
            string sql = StandInServer.Commands.Last(c => c.CommandText.Contains("COUNT(*)")).CommandText;
            // With the complimentary flag off, the query leaves complimentary stays out, and it
            // also excludes cancelled reservations.
            Assert.Contains("IsComplimentary=0", sql);
            Assert.Contains("ReservationStatusID<>" + (int)ReservationStatus.Cancelled, sql);
        }

        [Fact]
        public void OccupancyRate_SharesEachRateOfEveryMonth()
        {
            GarletorCache.RateNames = new List<SdhRateName>
            {
                new SdhRateName { RateNameID = 1, Name = "Rack", IsActive = true },
                new SdhRateName { RateNameID = 2, Name = "Winter", IsActive = true },
                new SdhRateName { RateNameID = 3, Name = "Old", IsActive = false }
            };
            // Each row holds a rate id, a month offset from the start date and a total; rate 3 is
            // inactive, and rate 0 matches no rate name.
            StandInServer.Answer("RateOccupancy", Table(new[] { "RateNameID", "Month", "Total" },
                new object[] { 1, 0, 300 }, new object[] { 2, 0, 900 }, new object[] { 3, 1, 400 }, new object[] { 1, 1, 400 }, new object[] { 0, 2, 999 }));

            Report report = new OccupancyRate().OccupancyRateReport(new DateTime(2026, 12, 1), 44);

            Report.Section section = Assert.Single(report.Sections);
            // Column 0 holds the rate name, columns 1 to 12 are the months from the start date,
            // and column 13 is the total.
            Assert.Equal(new[] { "", "Dec 2026", "Jan 2027", "Feb 2027" }, section.Columns.Take(4).Select(c => c.Text));
            Assert.Equal("Total", section.Columns[13].Text);
            string[] zeros = Enumerable.Repeat("0.0%", 10).ToArray();
            // Inactive rates fall into "Inactive"; the month shares of each row are averaged over
            // the twelve months.
            Assert.Equal(new[] { "Rack", "25.0%", "50.0%" }.Concat(zeros).Concat(new[] { "6.3%" }), Texts(section.Rows[0]));
            // In the first month, 300 and 900 of 1200 give 25% and 75%; in the second, 400 each
            // for Rack and the inactive rate gives 50% apiece. Rack's total is (25 + 50) / 12 =
            // 6.25, shown as 6.3%.
            Assert.Equal(new[] { "Winter", "75.0%", "0.0%" }.Concat(zeros).Concat(new[] { "6.3%" }), Texts(section.Rows[1]));
            Assert.Equal(new[] { "Inactive", "0.0%", "50.0%" }, Texts(section.Rows[2]).Take(3));
            // Rate 0's 999 never gets a line of its own, which leaves three rows.
            Assert.Equal(3, section.Rows.Count);

            StandInCommand sent = Assert.Single(StandInServer.Commands);
            // One stored procedure call carries both the account id and the start date.
            Assert.Equal(CommandType.StoredProcedure, sent.CommandType);
            Assert.Equal(44, sent.Parameters["@AccID"].Value);
            Assert.Equal(new DateTime(2026, 12, 1), sent.Parameters["@Date"].Value);
        }
    }
}
