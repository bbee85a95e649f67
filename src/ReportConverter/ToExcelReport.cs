/*
 * Writes report data into a workbook through a ClosedXML view and hands back the file bytes. Each
 * constructor does all the writing, so GetBytes only serializes. For a Report, printHeader writes
 * a title block, then printSections, printColumns, printRows and printRowCells lay out each
 * section as a heading row followed by data rows. All of these share the mRow and mCol cursor,
 * which every step advances. Pages go on sheets of their own after the first, rows with sub-rows
 * become grouped, collapsed blocks, and the GL code constructor instead writes a fixed four-column
 * table.
 */
using System;
using GarletorUtils;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using SBase;

namespace TorteBex.ReportConverter
{
    public class ToExcelReport
    {
        public ClosedXML mExcelView;
        private Report mReport;

        /// <summary>
        /// This is the 1-based write cursor shared by all print methods. Each method starts at mCol
        /// 1 and moves mRow down past what it wrote, so the order of calls decides where content
        /// lands.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        public ToExcelReport(Report pReport)
        {
            mReport = pReport;
            mExcelView = new ClosedXML(mReport.Header);
            mCol = 1;
            mRow = 1;

            convertToExcel();
        }

        public ToExcelReport(GarletorGLCodesWeb pData)
        {
            mCol = 1;
            mRow = 1;

            ExportGLCodesToExcel(pData);
        }


        public void ExportGLCodesToExcel(GarletorGLCodesWeb pData)
        {
            // Any failure is logged and passed on to the caller, who gets no part-written workbook.
            try
            {
                // The sheet is named GlCodes. Row 1 holds the four headings, and data starts on
                // row 2.
                mExcelView = new ClosedXML("GlCodes");

                int xmlrow = 1;
                int xmlcol = 1;

                // The xmlcol++ in the alignment call moves to the next column only after the
                // heading, width and alignment are all applied to the current one.
                mExcelView.setCellValue(xmlrow, xmlcol, "Lordalia Product Code");
                mExcelView.setColWidth(xmlcol, 35);
                mExcelView.setColAlignment(xmlcol++, HorizontalAlignment.Left);

                mExcelView.setCellValue(xmlrow, xmlcol, "GL Account Code");
                mExcelView.setColWidth(xmlcol, 20);
                mExcelView.setColAlignment(xmlcol++, HorizontalAlignment.Left);

                mExcelView.setCellValue(xmlrow, xmlcol, "GL Account Description");
                mExcelView.setColWidth(xmlcol, 20);
                mExcelView.setColAlignment(xmlcol++, HorizontalAlignment.Left);

                mExcelView.setCellValue(xmlrow, xmlcol, "GL Account Type");
                mExcelView.setColWidth(xmlcol, 10);
                mExcelView.setColAlignment(xmlcol++, HorizontalAlignment.Center);

                // Each entry fills one row in the order name, GL account, description, type.
                for (int i = 0; i < pData.TableData.Count; i++)
                {
                    xmlcol = 1;
                    xmlrow = xmlrow + 1;

                    // Values that isAllNumbers accepts get a leading apostrophe, so 00123 is
                    // written as '00123 and 12 34 as '12 34. A null value is passed through
                    // unchanged.
                    if (isAllNumbers(pData.TableData[i].Name))
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, "'" + pData.TableData[i].Name);
                    }
                    else
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, pData.TableData[i].Name);
                    }

                    if (isAllNumbers(pData.TableData[i].GLAccount))
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, "'" + pData.TableData[i].GLAccount);
                    }
                    else
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, pData.TableData[i].GLAccount);
                    }

                    if (isAllNumbers(pData.TableData[i].GLAccountDescription))
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, "'" + pData.TableData[i].GLAccountDescription);
                    }
                    else
                    {
                        mExcelView.setCellValue(xmlrow, xmlcol++, pData.TableData[i].GLAccountDescription);
                    }

                    // GLType is written as is, with no apostrophe check.
                    mExcelView.setCellValue(xmlrow, xmlcol++, pData.TableData[i].GLType);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex);
                throw;
            }

        }

        /// <summary>
        /// Spaces are allowed. An empty string counts as all numbers, and so does a string made
        /// only of spaces. A null value does not, and leaves its cell empty.
        /// </summary>
        private bool isAllNumbers(string pValue)
        {
            // Char.IsNumber accepts any Unicode numeric character, so fractions such as ½ pass,
            // while a minus sign or decimal point fails the value: 12.5 and -3 both give false.
            char[] x = (pValue ?? "").ToCharArray();
            bool isAllNumbers = pValue != null;

            for (int l = 0; l < x.Length; l++)
            {
                if (x[l] != ' ' && !Char.IsNumber(x[l]))
                {
                    isAllNumbers = false;
                    break;
                }
            }

            return isAllNumbers;
        }

        /// <summary>
        /// The title block always goes on the first sheet. When the report has pages and
        /// HideDefaultPage is false, the default sections follow the title block and each page gets
        /// a new sheet starting at row 1. When it is true, the first page takes the first sheet
        /// under the title block. For example, visible default sections and two pages give three
        /// sheets, with sheetIndexer reaching 2 and then 3.
        /// </summary>
        private void convertToExcel()
        {
            // Prints out Report Header and Spacing
            printHeader();
            
            // If using pages, print each page
            if (mReport.Pages != null && mReport.Pages.Count > 0)
            {
                // sheetIndexer rises by one with each added sheet and is the index passed to
                // setActiveSheet after that page is printed.
                int sheetIndexer = 1;
                bool printedOnce = false;

                if (!mReport.HideDefaultPage)
                {
                    printSections(mReport.Sections);
                    adjustToContents();
                    printedOnce = true;
                }

                foreach (Report.Page nextPage in mReport.Pages)
                {
                    mCol = 1;
                    if (printedOnce)
                    {
                        mExcelView.addSheet(nextPage.Name);
                        mRow = 1;
                        sheetIndexer++;
                    }
                    else
                    {
                        // The first printed page renames the current sheet instead of adding one,
                        // and keeps mRow so it continues below the title block.
                        mExcelView.setActiveSheetName(nextPage.Name);
                        printedOnce = true;
                    }

                    printSections(nextPage.Sections);
                    // The page's sheet is made active before adjustToContents is called.
                    mExcelView.setActiveSheet(sheetIndexer);
                    adjustToContents();
                }

                mExcelView.setActiveSheet(1);
            }
            else
            {
                // Just print sections 
                printSections(mReport.Sections);
                adjustToContents();
            }
        }

        private void adjustToContents()
        {
             mExcelView.adjustRowsToContents();
        }

        /// <summary>
        /// Converts pixels to whole Excel character units by dividing by 9 and rounding halves to
        /// even. For example, 100 pixels gives 11.11 and so 11, and 130.5 gives 14.5 and so 14.
        /// This reverses FromExcelReport.getCellWidthAsPixels.
        /// </summary>
        private double getColWidthAsExcelUnits(double pWidth)
        {
            //Excel Column Width unit is the amount of characters that can be
            //displayed in a cell that is formatted with the standard font.

            //User a 9 px per each character width. This is a guess based off testing.
            double guessMaxDigitWidth = 9;

            return Convert.ToInt32(pWidth / guessMaxDigitWidth);
        }

        /// <summary>
        /// Starting at mRow 1, with one sub-header and one description: the venue name lands on row
        /// 1, the report header on row 3, the sub-header on row 4, the generated line on row 5, a
        /// blank on row 6 and the description on row 7. That leaves mRow at 10 for the first
        /// section.
        /// </summary>
        private void printHeader()
        {
            mCol = 1;

            //print HOTEL NAME
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);
            mRow++; mRow++;
            mCol = 1;


            // print Report Name
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, mReport.Header);
            mRow++;

            // report header(s)
            foreach (var item in mReport.SubHeaders)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, item);
                mRow++;
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Generated on " + mReport.DateGenerated);
            mRow++;

            // Blank space between header and description
            mExcelView.setCellValue(mRow, mCol, "");
            mRow++;

            // Report Description(s)
            foreach (string str in mReport.Description)
            {
                mExcelView.setCellValue(mRow, mCol, str);
                mRow++;
            }

            // Double Spaces
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Each section is a heading row, then its data rows, then two blank rows.
        /// </summary>
        private void printSections(List<Report.Section> pSections)
        {
            foreach (Report.Section nextSection in pSections)
            {
                printColumns(nextSection);
                printRows(nextSection.Rows);

                // Print Spaces between Sections
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// All headings of a section share one row. setColumnStyles must run before mCol moves on,
        /// because it styles the column at mCol.
        /// </summary>
        private void printColumns(Report.Section pSection)
        {
            mCol = 1;

            foreach (Report.Column nextColumn in pSection.Columns)
            {
                mExcelView.setCellValue(mRow, mCol, nextColumn.Text);
                setColumnStyles(nextColumn.Style);
                mCol++;
            }

            // Space between columns and rows
            mRow++;
        }

        /// <summary>
        /// Recursive: a row's sub-rows are printed right under it and then grouped. With a parent
        /// on row 10 and two childless sub-rows, these land on rows 11 and 12, the group covers
        /// rows 11 to 13, and the next row at this level starts on row 14.
        /// </summary>
        private void printRows(List<Report.Row> pRows)
        {
            foreach (Report.Row nextRow in pRows)
            {
                // Row-wide styles go on first; each cell's own style is applied after its value is
                // written.
                setRowStyles(nextRow.Style);

                printRowCells(nextRow.Cells);
                // groupStart is taken before mRow moves to the first sub-row, so it equals that
                // sub-row's row number.
                int groupStart = mRow + 1;

                if (nextRow.SubRows != null && nextRow.SubRows.Count > 0)
                {
                    mRow++;
                    printRows(nextRow.SubRows);
                    // The end row counts only the direct sub-rows, not rows printed by deeper
                    // recursion.
                    mExcelView.group(groupStart, groupStart + nextRow.SubRows.Count);
                    mExcelView.collapseRows();
                }
                
                mRow++;
            }
        }

        // Print each individual cell for the row
        private void printRowCells(List<Report.Cell> pRowCells)
        {
            // Every cell takes a column, even one with empty text, so column positions follow the
            // order of the Cells list.
            mCol = 1;

            foreach (Report.Cell nextRowCell in pRowCells)
            {
                // For text starting with +, the text format is set first, so it is already in
                // place when a value such as +5 is written.
                if(!string.IsNullOrEmpty(nextRowCell.Text) && nextRowCell.Text.StartsWith("+"))
                {
                    mExcelView.setCellFormatText(mRow, mCol);
                }

                mExcelView.setCellValue(mRow, mCol, nextRowCell.Text);
                mExcelView.setCellWrapText(mRow, mCol);

                setCellStyles(nextRowCell.Style);

                mCol++;
            }
        }

        // Get and Set Row Styles
        private void setRowStyles(Report.RowStyle pRowStyle)
        {
            // Bold, size and underline apply to the whole row at mRow. A font size or height of 0
            // or less leaves the default.
            if (pRowStyle.Bold) { mExcelView.setRowFontBold(mRow); }
            if (pRowStyle.FontSize > 0) { mExcelView.setRowFontSize(mRow, pRowStyle.FontSize); }
            if (pRowStyle.Underline) { mExcelView.setRowFontUnderline(mRow); }

            if (!string.IsNullOrEmpty(pRowStyle.FontColor))
            {
                // A color string that cannot be parsed is ignored, and the row keeps its existing
                // font color.
                try
                {
                    Color fontColor = getColorFromViewer(pRowStyle.FontColor);
                    mExcelView.setRowFontColor(mRow, fontColor);
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(pRowStyle.BackColor))
            {
                try
                {
                    Color backColor = getColorFromViewer(pRowStyle.BackColor);
                    // A background that resolves to Transparent sets no fill.
                    if (backColor.Name != "Transparent")
                    {
                        mExcelView.setRowColor(mRow, backColor);
                    }
                }
                catch { }
            }

            if (pRowStyle.Height > 0)
                mExcelView.setRowHeight(mRow, pRowStyle.Height);
        }

        // Get and Set Cell Styles
        private void setCellStyles(Report.CellStyle pCellStyle)
        {
            // Styles apply only to the cell at mRow and mCol. Alignment must be exactly left,
            // center or right in lower case; other strings are ignored.
            if (pCellStyle.Bold) { mExcelView.setCellFontBold(mRow, mCol); }
            if (!string.IsNullOrEmpty(pCellStyle.Alignment))
            {
                switch (pCellStyle.Alignment)
                {
                    case "left":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left); break;
                    case "center":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Center); break;
                    case "right":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right); break;
                }
            }

            if (pCellStyle.FontSize > 0) { mExcelView.setCellFontSize(mRow, mCol, pCellStyle.FontSize); }

            if (!string.IsNullOrEmpty(pCellStyle.FontColor))
            {
                try
                {
                    Color fontColor = getColorFromViewer(pCellStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, fontColor);
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(pCellStyle.BackColor))
            {
                try
                {
                    Color backColor = getColorFromViewer(pCellStyle.BackColor);
                    if (backColor.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, backColor);
                    }
                }
                catch { }
            }
        }

        // Get and Set Column Styles
        private void setColumnStyles(Report.ColStyle pColStyle)
        {
            // The heading row is made bold and the column is set to text format. Alignment, font
            // size and underline apply to the whole column, while font and background colors go on
            // the heading cell alone.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormatText(mCol);
            if (!string.IsNullOrEmpty(pColStyle.Alignment))
            {
                switch (pColStyle.Alignment)
                {
                    case "left":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); break;
                    case "center":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Center); break;
                    case "right":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Right); break;
                }
            }

            if (pColStyle.FontSize > 0) { mExcelView.setColFontSize(mCol, pColStyle.FontSize); }
            if (pColStyle.Underline) { mExcelView.setColFontUnderline(mCol); }

            if (!string.IsNullOrEmpty(pColStyle.FontColor))
            {
                try
                {
                    Color fontColor = getColorFromViewer(pColStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, fontColor);
                }
                catch { }
            }
            if (!string.IsNullOrEmpty(pColStyle.BackColor))
            {
                try
                {
                    Color backColor = getColorFromViewer(pColStyle.BackColor);
                    if (backColor.Name != "Transparent")
                    {
                        mExcelView.setCellColor(mRow, mCol, backColor);
                    }
                }
                catch { }
            }

            // A width of 0 or less leaves the column as it is; otherwise pixels are converted to
            // character units.
            if (pColStyle.Width > 0)
            {
                double colWidth = getColWidthAsExcelUnits(pColStyle.Width);
                mExcelView.setColWidth(mCol, colWidth);
            }
        }

        /// <summary>
        /// A string containing # is parsed by ColorConverter, which throws on a malformed value.
        /// Anything else goes to Color.FromName, which for an unknown name returns a color with
        /// that name and an ARGB value of 0 rather than throwing. Every caller here catches the
        /// exception and skips that color.
        /// </summary>
        internal static Color getColorFromViewer(string pStringColor)
        {
            Color fromViewer;

            if (pStringColor.Contains("#"))
            {
                // Html Color
                fromViewer = (Color)new ColorConverter().ConvertFromString(pStringColor);
            }
            else
            {
                // Named Color
                fromViewer = Color.FromName(pStringColor);
            }

            return fromViewer;
        }

        /// <summary>
        /// Serializes whatever the constructor wrote and writes nothing itself.
        /// </summary>
        internal byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

    }
}
