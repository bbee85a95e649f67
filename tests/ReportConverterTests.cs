/*
 * Checks the conversions between Report and files. A sample report with two sections, sub-rows, a
 * coloured row and an extra page is written to Excel and to PDF and read back, GL code mappings
 * are exported to a sheet, and ClosedXML workbooks are turned back into reports. mBuilder supplies
 * the sections, columns, rows and cells, and the constructor sets the venue name and currency that
 * head every output. PdfText pulls out PDF text by running pdftotext, so that test needs the tool
 * on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using GarletorUtils;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using TorteBex;
using TorteBex.ReportConverter;
using Xunit;

namespace TorteBex.Tests
{
    public class ReportConverterTests
    {
        private readonly ReportBuilder mBuilder = new ReportBuilder();

        public ReportConverterTests()
        {
            GarletorCache.ActiveVenue = new GarletorVenue { Name = "Hotel Test", CurrencySymbol = "R" };
        }

        /// <summary>
        /// A 32-character header, two sections (a row with sub-rows, a bold green row, a "+" text),
        /// and one page.
        /// </summary>
        private Report sampleReport()
        {
            // The header, one subheading, one description and a two-day range feed the title block
            // written above the first section.
            Report report = new Report("Birthdays & Anniversaries Report", new List<string> { "Sub A" }, new List<string> { "Desc 1" }, new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), false);

            Report.Section first = mBuilder.NewSection();
            // The 135 given to Amount comes out as a column width of 15 in the sheet.
            first.Columns.Add(mBuilder.NewColumn("Name", true, false, "", "", 0, 0, 180, 0, ReportBuilder.HorizontalAlignment.left));
            first.Columns.Add(mBuilder.NewColumn("Amount", true, false, "", "", 0, 0, 135, 0, ReportBuilder.HorizontalAlignment.right));
            Report.Row room = row(false, "Room", "100.00");
            room.SubRows.Add(row(false, "Detail a", "60.00"));
            room.SubRows.Add(row(false, "Detail b", "40.00"));
            first.Rows.Add(room);
            Report.Row total = row(true, "Total", "100.00");
            total.Style.FontColor = "green";
            first.Rows.Add(total);
            report.AddSection(first);

            Report.Section second = mBuilder.NewSection();
            second.Columns.Add(mBuilder.NewColumn("Note", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
            // The leading + makes this text look numeric; the Excel test checks that it is kept
            // under the text format @.
            second.Rows.Add(row(false, "+27 82 555"));
            report.AddSection(second);

            Report.Section paged = mBuilder.NewSection();
            paged.Columns.Add(mBuilder.NewColumn("X", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
            paged.Rows.Add(row(false, "y"));
            // AddPage puts this section on a page of its own, which becomes a second worksheet and
            // also shows in the PDF text.
            report.AddPage("Second", paged);
            return report;
        }

        private Report.Row row(bool pBold, params string[] pTexts)
        {
            // Rows and cells carry entity id -1 with EntityTypeEnum.None, so across the sample
            // only the bold flag and the texts vary.
            Report.Row row = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, pBold, false, "", "", 0, 30);
            foreach (string text in pTexts)
            {
                row.Cells.Add(mBuilder.NewCell(text, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
            }
            return row;
        }

        private static XLWorkbook open(byte[] pBytes)
        {
            return new XLWorkbook(new MemoryStream(pBytes));
        }

        [Fact]
        public void ConvertToExcel_PrintsHeaderSectionsSubRowsAndPages()
        {
            using (XLWorkbook book = open(Converter.ConvertToExcel(sampleReport())))
            {
                // Excel caps sheet names at 31 characters, so the 32-character header loses its
                // last letter, while the page keeps its own name.
                Assert.Equal(new[] { "Birthdays & Anniversaries Repor", "Second" }, book.Worksheets.Select(w => w.Name));
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("Hotel Test", sheet.Cell("A1").GetString());
                // The title block puts the venue name in bold at A1, the header at A3, the
                // subheading at A4, the generated line with its date range at A5 and the
                // description at A7.
                Assert.True(sheet.Cell("A1").Style.Font.Bold);
                Assert.Equal("Birthdays & Anniversaries Report", sheet.Cell("A3").GetString());
                Assert.Equal("Sub A", sheet.Cell("A4").GetString());
                Assert.StartsWith("Generated on ", sheet.Cell("A5").GetString());
                Assert.EndsWith(" for 01/12/2026 to 02/12/2026", sheet.Cell("A5").GetString());
                Assert.Equal("Desc 1", sheet.Cell("A7").GetString());

                // The first section's column headings land on row 10, and its rows start on row
                // 11.
                Assert.Equal(new[] { "Name", "Amount" }, new[] { sheet.Cell("A10").GetString(), sheet.Cell("B10").GetString() });
                Assert.Equal(15, sheet.Column(2).Width);
                Assert.Equal(XLAlignmentHorizontalValues.Right, sheet.Column(2).Style.Alignment.Horizontal);
                Assert.Equal("Room", sheet.Cell("A11").GetString());
                Assert.Equal("100.00", sheet.Cell("B11").GetString());

                // Sub-rows are grouped under their row and collapsed.
                Assert.Equal(new[] { "Detail a", "Detail b" }, new[] { sheet.Cell("A12").GetString(), sheet.Cell("A13").GetString() });
                Assert.Equal(1, sheet.Row(12).OutlineLevel);
                Assert.True(sheet.Row(12).IsHidden);
                Assert.Equal(0, sheet.Row(11).OutlineLevel);

                // After the two sub-rows at 12 and 13, the Total row sits at 15.
                Assert.Equal("Total", sheet.Cell("A15").GetString());
                Assert.True(sheet.Cell("A15").Style.Font.Bold);
                // The font colour name green maps to the System.Drawing Green value.
                Assert.Equal(Color.Green.ToArgb(), sheet.Cell("A15").Style.Font.FontColor.Color.ToArgb());

                // The second section starts at row 18, with its heading directly above its single
                // row.
                Assert.Equal("Note", sheet.Cell("A18").GetString());
                Assert.Equal("+27 82 555", sheet.Cell("A19").GetString());
                Assert.Equal("@", sheet.Cell("A19").Style.NumberFormat.Format);

                IXLWorksheet page = book.Worksheet(2);
                // Page sheets start at A1 with the column heading and have no title block.
                Assert.Equal("X", page.Cell("A1").GetString());
                Assert.Equal("y", page.Cell("A2").GetString());
            }
        }

        [Fact]
        public void ExportGLCodesToExcel_KeepsAllDigitCodesAsText()
        {
            // The first account has leading zeros, and the second has no account at all.
            GarletorGLCodesWeb data = new GarletorGLCodesWeb
            {
                TableData = new List<GarletorGLCodeRow>
                {
                    new GarletorGLCodeRow { Name = "Rooms", GLAccount = "00123", GLAccountDescription = "Room revenue", GLType = "I" },
                    new GarletorGLCodeRow { Name = "Bar", GLAccount = null, GLAccountDescription = "Bar sales", GLType = "I" }
                }
            };

            using (XLWorkbook book = open(Converter.ExportGLCodesToExcel(data)))
            {
                IXLWorksheet sheet = book.Worksheet("GlCodes");
                Assert.Equal("GL Account Code", sheet.Cell("B1").GetString());
                Assert.Equal("Rooms", sheet.Cell("A2").GetString());
                Assert.Equal(XLDataType.Text, sheet.Cell("B2").DataType);
                Assert.Equal("00123", sheet.Cell("B2").GetString());
                // The quote prefix and the text type are what keep 00123 from becoming the number
                // 123.
                Assert.True(sheet.Cell("B2").Style.IncludeQuotePrefix);
                Assert.Equal("Room revenue", sheet.Cell("C2").GetString());
                Assert.Equal("I", sheet.Cell("D2").GetString());
                // A mapping without an account leaves its cell empty and the row goes on.
                Assert.Equal(new[] { "Bar", "", "Bar sales", "I" }, sheet.Row(3).Cells(1, 4).Select(c => c.GetString()));
            }
        }

        [Fact]
        public void ConvertToPDF_WritesTheReportText()
        {
            byte[] pdf = Converter.ConvertToPDF(sampleReport());

            // Each check only looks for its string somewhere in the extracted text, whatever the
            // layout around it.
            string text = PdfText.Of(pdf);
            foreach (string expected in new[] { "Hotel Test", "Birthdays & Anniversaries Report", "Sub A", "Generated on", "Desc 1", "Amount", "Detail b", "Total", "+27 82 555", "Second" })
            {
                Assert.Contains(expected, text);
            }
            // The Total row is drawn in its font colour, green.
            PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import);
            // In the first page's first content stream, rg sets the RGB fill colour; green is
            // 0,128,0, and 128 / 255 gives the 0.502 written there.
            Assert.Contains("0 0.502 0 rg", Encoding.ASCII.GetString(document.Pages[0].Contents.Elements.GetDictionary(0).Stream.UnfilteredValue));
        }

        [Fact]
        public void ConvertFromExcel_OneSheetIsTheDefaultPageWithMergedCells()
        {
            // The ClosedXML type used here is built with the first sheet's name, and setCellValue
            // and setRowFontBold act on its current sheet.
            ClosedXML excel = new ClosedXML("Sheet A");
            excel.setCellValue(1, 1, "Name");
            excel.setCellValue(1, 2, "Qty");
            excel.setCellValue(1, 3, "Note");
            excel.setRowFontBold(1);
            excel.setCellValue(2, 1, "a");
            excel.setCellValue(2, 2, 5);
            excel.setCellValue(2, 3, "n");
            excel.setCellValue(3, 1, "merged");
            excel.setCellValue(3, 3, "c");
            // Merging A3:B3 leaves the value in A3 only, and the converted row keeps two cells,
            // merged and c, rather than three.
            excel.WorkBook.Worksheet(1).Range("A3:B3").Merge();

            // The bold first row becomes the column headings and the other rows become report
            // rows; a range spanning several days is appended to the generated line.
            Report report = Converter.ConvertFromExcel(excel, "Head", new List<string> { "d" }, new DateTime(2026, 1, 1), new DateTime(2026, 1, 31));

            Assert.Equal("Head", report.Header);
            Assert.False(report.HideDefaultPage);
            Assert.Empty(report.Pages);
            Report.Section section = Assert.Single(report.Sections);
            Assert.Equal(new[] { "Name", "Qty", "Note" }, section.Columns.Select(c => c.Text));
            Assert.Equal(new[] { "a", "5", "n" }, section.Rows[0].Cells.Select(c => c.Text));
            Assert.Equal(new[] { "merged", "c" }, section.Rows[1].Cells.Select(c => c.Text));
            Assert.EndsWith(" for 01/01/2026 to 31/01/2026", report.DateGenerated);
        }

        [Fact]
        public void ConvertFromExcel_SeveralSheetsBecomeNamedPages()
        {
            ClosedXML excel = new ClosedXML("Sheet A");
            excel.setCellValue(1, 1, "Name");
            excel.setCellValue(2, 1, "a");
            // addSheet makes the new sheet the current one, so the next writes go to Second.
            excel.addSheet("Second");
            excel.setCellValue(1, 1, "Other");
            excel.setCellValue(2, 1, "b");

            // This overload takes subheadings and descriptions as separate lists plus a final
            // flag; equal start and end dates leave the date range off the generated line.
            Report report = Converter.ConvertFromExcel(excel, "", new List<string> { "sub" }, new List<string>(), DateTime.Today, DateTime.Today, true);

            // A blank header takes the name of the sheet that was active.
            Assert.Equal("Second", report.Header);
            Assert.DoesNotContain(" for ", report.DateGenerated);
            Assert.True(report.HideDefaultPage);
            Assert.Empty(report.Sections);
            // Each sheet becomes a named page with its own section, and the default page gets no
            // sections.
            Assert.Equal(new[] { "Sheet A", "Second" }, report.Pages.Select(p => p.Name));
            Assert.Equal("b", report.Pages[1].Sections[0].Rows[0].Cells[0].Text);
        }
    }

    /// <summary>
    /// The text of a PDF, as poppler's pdftotext reads it.
    /// </summary>
    internal static class PdfText
    {
        public static string Of(byte[] pPdf)
        {
            // pdftotext reads from a file, so the bytes go to a temporary file that is deleted
            // once the text has been read.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pPdf);
            // -layout keeps the page layout and - sends the text to standard output, which is
            // redirected and so needs UseShellExecute off.
            ProcessStartInfo start = new ProcessStartInfo("pdftotext", "-layout \"" + path + "\" -") { RedirectStandardOutput = true, UseShellExecute = false };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child process cannot block
                // on a full pipe while the test waits for it to exit.
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.Delete(path);
                return text;
            }
        }
    }
}
