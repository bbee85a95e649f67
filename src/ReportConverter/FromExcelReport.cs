/*
 * Reads a workbook held by a ClosedXML view and builds a Report from it, all inside the
 * constructor, so GetReportViewer only hands back the finished result. parseExcelToViewer chooses
 * between one section on the default page and one page per worksheet. getWorksheetAsSection
 * fetches a sheet by its 1-based position. convertSheetToSection turns the used range into header
 * columns from its first row and data rows from the rest, copying each cell's text, bold,
 * underline, alignment and colors. Merged cells collapse into one column or cell that carries the
 * merged width as its span.
 */
using ClosedXML.Excel;
using GarletorUtils;
using SBase;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TorteBex.ReportConverter
{
    class FromExcelReport
    {
        private ClosedXML mExcelView;
        private Report mReportViewer;
        private ReportBuilder mBuilder;

        /// <summary>
        /// The header falls back to the name of the sheet that is active when the view is passed
        /// in, because it is read before setActiveSheet(1) switches sheets. The whole parse runs
        /// here, so a merged-cell error that is logged and rethrown comes out of this constructor.
        /// </summary>
        public FromExcelReport(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            if (string.IsNullOrEmpty(pHeader))
            {
                pHeader = pExcelView.getActiveSheetName();
            }

            mExcelView = pExcelView;
            // The report and the builder must exist before parsing, because parseExcelToViewer
            // writes into the one and draws sections, columns, rows and cells from the other.
            mReportViewer = new Report(pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            mBuilder = new ReportBuilder();
            mExcelView.setActiveSheet(1);
            parseExcelToViewer();
        }

        private void parseExcelToViewer()
        {
            IXLWorksheets excelSheets = mExcelView.WorkBook.Worksheets;

            // With a single sheet, the section goes on the default page, which stays visible. With
            // several sheets, the default page is hidden and sheets 1 to Count each become a page
            // named after the sheet. ToExcelReport reads HideDefaultPage to decide whether to
            // print the default sections.
            if (excelSheets.Count == 1)
            {
                mReportViewer.HideDefaultPage = false;
                IXLWorksheet tempWorksheet;
                Report.Section writeSection = getWorksheetAsSection(1, out tempWorksheet);

                // Sections whose Rows or Columns are null are left out of the report.
                if (writeSection.Rows != null && writeSection.Columns != null)
                {
                    mReportViewer.AddSection(writeSection);
                }
            }
            else
            {
                mReportViewer.HideDefaultPage = true;

                for (int i = 1; i <= excelSheets.Count; i++)
                {
                    IXLWorksheet tempWorksheet;
                    Report.Section writeSection = getWorksheetAsSection(i, out tempWorksheet);

                    if (writeSection.Rows != null && writeSection.Columns != null)
                    {
                        mReportViewer.AddPage(tempWorksheet.Name, writeSection);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a freshly constructed section when the sheet is missing or has no name, and a
        /// builder-made one otherwise. The sheet itself goes back through the out parameter so the
        /// caller can name the page after it.
        /// </summary>
        private Report.Section getWorksheetAsSection(int pWorksheetIndex, out IXLWorksheet worksheet)
        {
            Report.Section writeSection = new Report.Section();
            IXLWorksheets excelSheets = mExcelView.WorkBook.Worksheets;
            worksheet = excelSheets.Worksheet(pWorksheetIndex);

            if (worksheet != null && !string.IsNullOrEmpty(worksheet.Name))
            {
                writeSection = convertSheetToSection(worksheet);
            }

            return writeSection;
        }

        /// <summary>
        /// Only the rectangle from the first to the last used row and column is read, so blank rows
        /// and columns around the data are dropped. The first row of that rectangle supplies the
        /// columns, and each later row becomes one report row.
        /// </summary>
        private Report.Section convertSheetToSection(IXLWorksheet pWorksheet)
        {
            Report.Section writeSection = mBuilder.NewSection();
            int mergeSpan = 0;
            bool isFirstRow = true;
            IXLRange dataRange;

            // Any exception while locating the used range, as on a sheet with no used cells,
            // returns the builder's section with nothing added.
            try
            {
                int startRow = pWorksheet.FirstRowUsed().RowNumber();
                int startCol = pWorksheet.FirstColumnUsed().ColumnNumber();
                int endRow = pWorksheet.LastRowUsed().RowNumber();
                int endCol = pWorksheet.LastColumnUsed().ColumnNumber();

                dataRange = pWorksheet.Range(startRow, startCol, endRow, endCol);
            }
            catch (Exception)
            {
                // worksheet is empty
                return writeSection;
            }

            foreach (var row in dataRange.Rows().ToList())
            {
                // The span counter restarts at 1 on each row, so a merge never carries over from
                // the row above.
                mergeSpan = 1;

                if (isFirstRow)
                {
                    //the first row has the header data
                    isFirstRow = false;
                    foreach (IXLCell cell in row.Cells().ToList())
                    {
                        //determine header values from excel
                        //write the new header column instances
                        var text = cell.GetFormattedString();
                        var isBold = cell.Style.Font.Bold;
                        var isUnderline = !cell.Style.Font.Underline.Equals(XLFontUnderlineValues.None);
                        int headerLevel = 0;
                        // The pixel width comes from the whole worksheet column, and only header
                        // columns record a width.
                        int pixelWidth = getCellWidthAsPixels(cell);
                        ReportBuilder.HorizontalAlignment alignment = getCellAlignment(cell);
                        string outFontColor, outBackColor;
                        getCellColor(cell.Style.Font, cell.Style.Fill, out outFontColor, out outBackColor);

                        // mergeSpan is 1 when no merge is being skipped. Take a header where A1:C1
                        // is merged and D1 is not. A1 sets mergeSpan to 3 and becomes one column
                        // spanning 3. B1 and C1 count it down to 2 and then 1 and are skipped. D1
                        // becomes a column with span 1.
                        try
                        {
                            //this can throw an exception if things are "merged" when they are not
                            if (mergeSpan == 1 && cell.IsMerged())
                            {
                                mergeSpan = cell.MergedRange().RangeAddress.ColumnSpan;
                            }
                            else if (!(mergeSpan == 1) && cell.IsMerged())
                            {
                                // The later cells of a merged range add nothing. Each skipped cell
                                // lowers the counter, so once it is back at 1 the next merged
                                // range starts fresh.
                                --mergeSpan;
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            //if something blows up, we gotta die
                            Utils.WriteLog(ex);
                            throw ex;
                        }


                        // The span recorded here is the full width of the merge for its first
                        // cell, and 1 for a plain cell.
                        Report.Column curCol = mBuilder.NewColumn(text, isBold, isUnderline, outFontColor, outBackColor, headerLevel, 0, pixelWidth, mergeSpan > 0 ? mergeSpan : 0, alignment);
                        writeSection.Columns.Add(curCol);
                    }
                }
                else
                {
                    //the rest of the rows should be data under the header columns mapped above

                    var curReportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                    // Each data row starts from the builder's defaults and gets one cell per
                    // visited worksheet cell, with merges collapsed the same way as in the header
                    // row.
                    foreach (IXLCell cell in row.Cells().ToList())
                    {
                        //determine header values from excel
                        //write the new section instances
                        var text = cell.GetFormattedString();
                        var isBold = cell.Style.Font.Bold;
                        var isUnderline = !cell.Style.Font.Underline.Equals(XLFontUnderlineValues.None);
                        int level = 0;
                        ReportBuilder.HorizontalAlignment alignment = getCellAlignment(cell);
                        string outFontColor, outBackColor;
                        getCellColor(cell.Style.Font, cell.Style.Fill, out outFontColor, out outBackColor);

                        try
                        {
                            //this can throw an exception if things are "merged" when they are not
                            if (mergeSpan == 1 && cell.IsMerged())
                            {
                                mergeSpan = cell.MergedRange().RangeAddress.ColumnSpan;
                            }
                            else if (!(mergeSpan == 1) && cell.IsMerged())
                            {
                                --mergeSpan;
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            //if something blows up, we gotta die
                            Utils.WriteLog(ex);
                            throw ex;
                        }

                        // Cells are appended in worksheet order, so after a merge the Nth report
                        // cell no longer matches the Nth worksheet column.
                        Report.Cell curCol = mBuilder.NewCell(text, -1, Report.EntityTypeEnum.None, isBold, isUnderline, outFontColor, outBackColor, level, mergeSpan > 0 ? mergeSpan : 0, alignment);
                        curReportRow.Cells.Add(curCol);
                    }

                    // The row is added even when every one of its cells was skipped or blank.
                    writeSection.Rows.Add(curReportRow);
                }
            }

            return writeSection;
        }

        private int startOnFirstDataRow(IXLWorksheet pWorksheet)
        {
            //The presumption is there are no gaps in the data.
            //so if no data in first cell, the whole row is empty 
            int firstRow = pWorksheet.FirstRowUsed().RowNumber();
            if (firstRow != 1)
            {
                while (pWorksheet.Row(1).IsEmpty())
                {
                    pWorksheet.Row(1).Delete();
                }

                firstRow = pWorksheet.FirstRowUsed().RowNumber();
            }
            return firstRow;
        }

        /// <summary>
        /// Multiplies the column width in Excel character units by 9, then rounds with
        /// Convert.ToInt32, which rounds halves to even. For example, a width of 10.71 gives 96.39
        /// and so 96 pixels. ToExcelReport.getColWidthAsExcelUnits divides by the same 9.
        /// </summary>
        private int getCellWidthAsPixels(IXLCell cell)
        {
            //User a 9 px per each character width. This is a guess based off testing.
            double guessMaxDigitWidth = 9;

            return Convert.ToInt32(cell.WorksheetColumn().Width * guessMaxDigitWidth);
        }

        /// <summary>
        /// Only Center and Right carry over; every other horizontal value, including General,
        /// Justify and Fill, maps to left.
        /// </summary>
        private ReportBuilder.HorizontalAlignment getCellAlignment(IXLCell cell)
        {
            if (cell.Style.Alignment.Horizontal == XLAlignmentHorizontalValues.Center)
            {
                return ReportBuilder.HorizontalAlignment.center;
            }
            else if (cell.Style.Alignment.Horizontal == XLAlignmentHorizontalValues.Right)
            {
                return ReportBuilder.HorizontalAlignment.right;
            }
            else
            {
                return ReportBuilder.HorizontalAlignment.left;
            }
        }

        /// <summary>
        /// The font color falls back to black and the fill to transparent when Excel gives no
        /// usable color.
        /// </summary>
        private void getCellColor(IXLFont pFont, IXLFill pFill, out string outFontColor, out string outBackColor)
        {
            outFontColor = getColorFromExcel(pFont.FontColor, true);
            outBackColor = getColorFromExcel(pFill.BackgroundColor, false);
        }

        /// <summary>
        /// Starts from the fallback for the kind of color asked for, then overwrites it. Direct and
        /// indexed colors use their color value, and theme colors are looked up in the workbook's
        /// theme. A theme color missing from the switch, or any other color type, keeps the
        /// fallback.
        /// </summary>
        private string getColorFromExcel(XLColor pExcelColor, bool pIsForeColor)
        {
            string writeColor = "";

            if (pIsForeColor)
            {
                writeColor = Color.Black.ToHtmlColor();
            }
            else
            {
                writeColor = Color.Transparent.ToHtmlColor();
            }

            if (pExcelColor.ColorType == XLColorType.Color)
            {
                writeColor = pExcelColor.Color.ToHtmlColor();
            }
            else if (pExcelColor.ColorType == XLColorType.Indexed)
            {
                writeColor = pExcelColor.Color.ToHtmlColor();
            }
            else if (pExcelColor.ColorType == XLColorType.Theme)
            {
                switch (pExcelColor.ThemeColor)
                {
                    case XLThemeColor.Background1:
                        writeColor = mExcelView.WorkBook.Theme.Background1.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Text1:
                        writeColor = mExcelView.WorkBook.Theme.Text1.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Background2:
                        writeColor = mExcelView.WorkBook.Theme.Background2.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Text2:
                        writeColor = mExcelView.WorkBook.Theme.Text2.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent1:
                        writeColor = mExcelView.WorkBook.Theme.Accent1.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent2:
                        writeColor = mExcelView.WorkBook.Theme.Accent2.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent3:
                        writeColor = mExcelView.WorkBook.Theme.Accent3.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent4:
                        writeColor = mExcelView.WorkBook.Theme.Accent4.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent5:
                        writeColor = mExcelView.WorkBook.Theme.Accent5.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Accent6:
                        writeColor = mExcelView.WorkBook.Theme.Accent6.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.Hyperlink:
                        writeColor = mExcelView.WorkBook.Theme.Hyperlink.Color.ToHtmlColor();
                        break;
                    case XLThemeColor.FollowedHyperlink:
                        writeColor = mExcelView.WorkBook.Theme.FollowedHyperlink.Color.ToHtmlColor();
                        break;

                    default:
                        break;
                }
            }

            return writeColor;
        }

        /// <summary>
        /// Returns the report built during construction; nothing is parsed here.
        /// </summary>
        internal Report GetReportViewer()
        {
            return mReportViewer;
        }
    }
}
