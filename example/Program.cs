using System;
using System.Data;
using System.IO;
using GarletorUtils;
using SqlServerStandIn;
using TorteBex;
using TorteBex.FrontDesk;
using TorteBex.ReportConverter;

namespace Example
{
    /// <summary>
    /// Runs the guest comments report as the hotel program would, against the SQL Server stand-in
    /// (App.config), and writes it as .xlsx and .pdf into the folder given, or the current one.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // With no argument, the files go into the current directory.
            string folder = args.Length > 0 ? args[0] : ".";
            GarletorCache.ActiveVenue = new GarletorVenue { Name = "Seaside Hotel", CurrencySymbol = "R" };

            DataTable comments = new DataTable();
            comments.Columns.Add("DateCreated", typeof(DateTime));
            comments.Columns.Add("GuestName", typeof(string));
            comments.Columns.Add("ReservationID", typeof(int));
            comments.Columns.Add("Room", typeof(string));
            comments.Columns.Add("Comments", typeof(string));
            comments.Rows.Add(new DateTime(2026, 12, 12, 9, 15, 0), "Ann Smith", 1204, "101 - Sea view", "Please bring extra towels and two more pillows.");
            comments.Rows.Add(new DateTime(2026, 12, 3, 18, 0, 0), "Ben Dube", 1187, "7 - Garden", "Could we have a late checkout on Sunday?");
            // The answer is found by this text in the report's SQL, so the table is returned
            // whatever else the query holds.
            StandInServer.Answer("FROM GuestOnlineComments", comments);

            Report report = new GuestOnlineComments().GuestOnlineCommentsReport(new DateTime(2026, 12, 1), new DateTime(2026, 12, 14));

            string excelPath = Path.Combine(folder, "GuestOnlineComments.xlsx");
            string pdfPath = Path.Combine(folder, "GuestOnlineComments.pdf");
            File.WriteAllBytes(excelPath, Converter.ConvertToExcel(report));
            File.WriteAllBytes(pdfPath, Converter.ConvertToPDF(report));
            // Only the first section's rows are counted, and an empty Sections list would throw
            // here.
            Console.WriteLine("{0}: {1} rows", report.Header, report.Sections[0].Rows.Count);
            Console.WriteLine("Wrote " + Path.GetFullPath(excelPath));
            Console.WriteLine("Wrote " + Path.GetFullPath(pdfPath));
        }
    }
}
