using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GarletorUtils;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace TorteBex.ReportConverter
{
    /// <summary>
    /// Lays a report out on landscape A4 pages as ToExcelReport lays it out on a sheet: the venue
    /// name, header, sub-headers, generated line and descriptions, then each section's column
    /// headings and rows, and each named page on a new page. Cell text wraps inside its column.
    /// </summary>
    public partial class PdfReport
    {
        #region Private Variables
        private const string FONT_FOLDER = "/usr/share/fonts/truetype/dejavu";
        private const string FONT_FAMILY = "DejaVu Sans";
        private const double MARGIN = 36;
        private const double CELL_PADDING = 2;

        private PdfDocument mDocument;
        private XGraphics mGraphics;
        private double mY;
        private XFont mFont;
        private XFont mBoldFont;
        #endregion

        public PdfReport(Report pReport)
        {
            mReport = pReport;
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new FolderFontResolver();
            }
            mFont = new XFont(FONT_FAMILY, 8, XFontStyleEx.Regular);
            mBoldFont = new XFont(FONT_FAMILY, 8, XFontStyleEx.Bold);
            mDocument = new PdfDocument();
            mDocument.Info.Title = mReport.Header;

            convertToPdf();
            mGraphics.Dispose();
        }

        private void convertToPdf()
        {
            newPage();
            printHeader();

            // As on the sheet, a hidden default page leaves only the named pages.
            if (mReport.Pages == null || mReport.Pages.Count == 0 || !mReport.HideDefaultPage)
            {
                printSections(mReport.Sections);
            }
            if (mReport.Pages != null)
            {
                foreach (Report.Page nextPage in mReport.Pages)
                {
                    newPage();
                    printLine(nextPage.Name, new XFont(FONT_FAMILY, 12, XFontStyleEx.Bold));
                    mY += mFont.GetHeight();
                    printSections(nextPage.Sections);
                }
            }
        }

        private void printHeader()
        {
            printLine(GarletorCache.ActiveVenue.Name, new XFont(FONT_FAMILY, 10, XFontStyleEx.Bold));
            mY += mFont.GetHeight();
            printLine(mReport.Header, new XFont(FONT_FAMILY, 14, XFontStyleEx.Bold));
            foreach (string subHeader in mReport.SubHeaders)
            {
                printLine(subHeader, mBoldFont);
            }
            printLine("Generated on " + mReport.DateGenerated, mBoldFont);
            mY += mFont.GetHeight();
            foreach (string description in mReport.Description)
            {
                printLine(description, mFont);
            }
            mY += 2 * mFont.GetHeight();
        }

        private void printSections(List<Report.Section> pSections)
        {
            foreach (Report.Section nextSection in pSections)
            {
                double[] widths = getColumnWidths(nextSection.Columns);
                List<string> headings = nextSection.Columns.Select(c => c.Text).ToList();
                List<string> alignments = nextSection.Columns.Select(c => c.Style.Alignment).ToList();

                printTableRow(headings, alignments, widths, true, nextSection.Columns.Select(c => getBrush(c.Style.FontColor)).ToList());
                printRows(nextSection.Rows, widths);
                mY += 2 * mFont.GetHeight();
            }
        }

        private void printRows(List<Report.Row> pRows, double[] pWidths)
        {
            foreach (Report.Row nextRow in pRows)
            {
                List<XBrush> brushes = nextRow.Cells.Select(c => getBrush(string.IsNullOrEmpty(c.Style.FontColor) ? nextRow.Style.FontColor : c.Style.FontColor)).ToList();
                printTableRow(nextRow.Cells.Select(c => c.Text).ToList(), nextRow.Cells.Select(c => c.Style.Alignment).ToList(), pWidths, nextRow.Style.Bold, brushes);
                if (nextRow.SubRows != null)
                {
                    printRows(nextRow.SubRows, pWidths);
                }
            }
        }

        /// <summary>
        /// The font colour of a heading, or of a cell or else its row, read as ToExcelReport reads
        /// it; none, or one that does not read, draws black.
        /// </summary>
        private static XBrush getBrush(string pColor)
        {
            if (string.IsNullOrEmpty(pColor))
                return XBrushes.Black;
            try
            {
                Color color = ToExcelReport.getColorFromViewer(pColor);
                return new XSolidBrush(XColor.FromArgb(color.R, color.G, color.B));
            }
            catch
            {
                return XBrushes.Black;
            }
        }

        /// <summary>
        /// Column widths in points, from the columns' pixel widths, scaled to the page width.
        /// </summary>
        private double[] getColumnWidths(List<Report.Column> pColumns)
        {
            double[] widths = pColumns.Select(c => (double)(c.Style.Width > 0 ? c.Style.Width : 90)).ToArray();
            double scale = (mGraphics.PageSize.Width - 2 * MARGIN) / widths.Sum();
            return widths.Select(w => w * scale).ToArray();
        }

        /// <summary>
        /// One line of cells. Each cell wraps in its column, and the row is as high as its
        /// tallest cell; cells past the last column are not printed.
        /// </summary>
        private void printTableRow(List<string> pTexts, List<string> pAlignments, double[] pWidths, bool pBold, List<XBrush> pBrushes)
        {
            XFont font = pBold ? mBoldFont : mFont;
            int count = System.Math.Min(pTexts.Count, pWidths.Length);
            List<List<string>> cellLines = new List<List<string>>();
            for (int i = 0; i < count; i++)
            {
                cellLines.Add(wrap(pTexts[i] ?? "", font, pWidths[i] - 2 * CELL_PADDING));
            }
            double lineHeight = font.GetHeight();
            double rowHeight = cellLines.Select(l => l.Count).DefaultIfEmpty(1).Max() * lineHeight + CELL_PADDING;
            if (mY + rowHeight > mGraphics.PageSize.Height - MARGIN)
            {
                newPage();
            }

            double x = MARGIN;
            for (int i = 0; i < count; i++)
            {
                XStringFormat format = XStringFormats.TopLeft;
                if (pAlignments[i] == "right") { format = XStringFormats.TopRight; }
                else if (pAlignments[i] == "center") { format = XStringFormats.TopCenter; }

                for (int line = 0; line < cellLines[i].Count; line++)
                {
                    XRect rect = new XRect(x + CELL_PADDING, mY + line * lineHeight, pWidths[i] - 2 * CELL_PADDING, lineHeight);
                    mGraphics.DrawString(cellLines[i][line], font, pBrushes[i], rect, format);
                }
                x += pWidths[i];
            }
            mY += rowHeight;
        }

        /// <summary>
        /// A text line across the page, wrapped to the page width.
        /// </summary>
        private void printLine(string pText, XFont pFont)
        {
            foreach (string line in wrap(pText ?? "", pFont, mGraphics.PageSize.Width - 2 * MARGIN))
            {
                if (mY + pFont.GetHeight() > mGraphics.PageSize.Height - MARGIN)
                {
                    newPage();
                }
                mGraphics.DrawString(line, pFont, XBrushes.Black, new XRect(MARGIN, mY, mGraphics.PageSize.Width - 2 * MARGIN, pFont.GetHeight()), XStringFormats.TopLeft);
                mY += pFont.GetHeight();
            }
        }

        /// <summary>
        /// Splits the text into lines that fit the width, at spaces where it can and inside a
        /// word that is wider than the width.
        /// </summary>
        private List<string> wrap(string pText, XFont pFont, double pWidth)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in pText.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (mGraphics.MeasureString(candidate, pFont).Width <= pWidth)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }
                    line = word;
                    while (line.Length > 1 && mGraphics.MeasureString(line, pFont).Width > pWidth)
                    {
                        int fit = line.Length - 1;
                        while (fit > 1 && mGraphics.MeasureString(line.Substring(0, fit), pFont).Width > pWidth)
                        {
                            fit--;
                        }
                        lines.Add(line.Substring(0, fit));
                        line = line.Substring(fit);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private void newPage()
        {
            if (mGraphics != null)
            {
                mGraphics.Dispose();
            }
            PdfPage page = mDocument.AddPage();
            page.Size = PageSize.A4;
            page.Orientation = PageOrientation.Landscape;
            mGraphics = XGraphics.FromPdfPage(page);
            mY = MARGIN;
        }

        /// <summary>
        /// Hands PDFsharp the DejaVu Sans faces from the system's font folder, since it finds no
        /// system fonts of its own here.
        /// </summary>
        private class FolderFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string pFamilyName, bool pBold, bool pItalic)
            {
                return new FontResolverInfo(pBold ? "DejaVuSans-Bold" : "DejaVuSans");
            }

            public byte[] GetFont(string pFaceName)
            {
                return File.ReadAllBytes(Path.Combine(FONT_FOLDER, pFaceName + ".ttf"));
            }
        }
    }
}
