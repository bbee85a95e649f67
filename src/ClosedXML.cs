using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ClosedXML.Excel;
using GarletorUtils;

namespace TorteBex
{
    /// <summary>
    /// The reports' sheet wrapper over a ClosedXML workbook. Rows, columns and sheet indexes are
    /// 1-based, and every call acts on the active sheet.
    /// </summary>
    public partial class ClosedXML
    {
        #region Enums
        public enum BorderSide
        {
            All,
            Top,
            Bottom
        }
        #endregion

        #region Private Variables
        private const int MAX_SHEET_NAME_LENGTH = 31;
        private IXLWorksheet mSheet;
        #endregion

        /// <summary>
        /// A new workbook with one sheet of that name, cut to the 31 characters a sheet name may have.
        /// </summary>
        public ClosedXML(string pSheetName)
        {
            WorkBook = new XLWorkbook();
            mSheet = WorkBook.AddWorksheet(fitSheetName(pSheetName));
        }

        public XLWorkbook WorkBook { get; private set; }

        #region Sheets
        /// <summary>
        /// Appends a sheet, which becomes the active one.
        /// </summary>
        public void addSheet(string pName)
        {
            mSheet = WorkBook.AddWorksheet(fitSheetName(pName));
        }

        public void setActiveSheet(int pIndex)
        {
            mSheet = WorkBook.Worksheet(pIndex);
        }

        public void setActiveSheetName(string pName)
        {
            mSheet.Name = fitSheetName(pName);
        }

        public string getActiveSheetName()
        {
            return mSheet.Name;
        }

        public void setPageOrientation(bool pLandscape)
        {
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        /// <summary>
        /// The workbook as the bytes of an .xlsx file.
        /// </summary>
        public byte[] GetAsStreamBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                WorkBook.SaveAs(stream);
                writeCharts(stream);
                return stream.ToArray();
            }
        }

        private string fitSheetName(string pName)
        {
            return pName.Length > MAX_SHEET_NAME_LENGTH ? pName.Substring(0, MAX_SHEET_NAME_LENGTH) : pName;
        }
        #endregion

        #region Values and formulas
        /// <summary>
        /// Writes text as it is typed into a sheet: a number in the current culture, such as "12.50",
        /// becomes a number unless the cell is formatted as text, and a leading apostrophe marks
        /// the rest as text.
        /// </summary>
        public void setCellValue(int pRow, int pCol, string pValue)
        {
            IXLCell cell = mSheet.Cell(pRow, pCol);
            decimal number;
            if (pValue != null && pValue.StartsWith("'"))
            {
                cell.Value = pValue.Substring(1);
                cell.Style.IncludeQuotePrefix = true;
            }
            else if (decimal.TryParse(pValue, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out number))
            {
                setValue(pRow, pCol, number, pValue);
            }
            else
            {
                cell.Value = pValue;
            }
        }

        public void setCellValue(int pRow, int pCol, int pValue)
        {
            setValue(pRow, pCol, pValue, pValue.ToString());
        }

        public void setCellValue(int pRow, int pCol, decimal pValue)
        {
            setValue(pRow, pCol, pValue, pValue.ToString());
        }

        /// <summary>
        /// DateTime.MinValue, which the database layer gives for NULL, leaves the cell empty.
        /// </summary>
        public void setCellValue(int pRow, int pCol, DateTime pValue)
        {
            if (pValue == DateTime.MinValue)
                return;
            setValue(pRow, pCol, pValue, pValue.ToString());
        }

        /// <summary>
        /// A cell in text format takes the value's text, as it does when the value is typed in;
        /// any other cell takes the value itself.
        /// </summary>
        private void setValue(int pRow, int pCol, XLCellValue pValue, string pText)
        {
            IXLCell cell = mSheet.Cell(pRow, pCol);
            cell.Value = cell.Style.NumberFormat.Format == "@" ? pText : pValue;
        }

        /// <summary>
        /// The A1 address of the cell, for formula text.
        /// </summary>
        public string getCellName(int pRow, int pCol)
        {
            return mSheet.Cell(pRow, pCol).Address.ToString();
        }

        public void setCellFormula(int pRow, int pCol, string pFormula)
        {
            mSheet.Cell(pRow, pCol).FormulaA1 = pFormula;
        }

        /// <summary>
        /// Puts =SUM(from:to) into the cell, with the lower row and column first, as a sheet
        /// program orders a range.
        /// </summary>
        public void setCellSumFormula(int pRow, int pCol, int pFromRow, int pFromCol, int pToRow, int pToCol, int pArg7 = 0)
        {
            setCellFormula(pRow, pCol, "=SUM(" + getCellName(Math.Min(pFromRow, pToRow), Math.Min(pFromCol, pToCol)) + ":" + getCellName(Math.Max(pFromRow, pToRow), Math.Max(pFromCol, pToCol)) + ")");
        }
        #endregion

        #region Formats
        /// <summary>
        /// A number format with two decimals and the venue's currency symbol.
        /// </summary>
        public string getCurrencyFormat()
        {
            string symbol = "\"" + GarletorCache.ActiveVenue.CurrencySymbol + "\" ";
            return symbol + "#,##0.00;" + symbol + "-#,##0.00";
        }

        public void setColFormat(int pCol, string pFormat)
        {
            mSheet.Column(pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setRowFormat(int pRow, string pFormat)
        {
            mSheet.Row(pRow).Style.NumberFormat.Format = pFormat;
        }

        public void setCellFormat(int pRow, int pCol, string pFormat)
        {
            mSheet.Cell(pRow, pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setColFormatText(int pCol)
        {
            setColFormat(pCol, "@");
        }

        public void setCellFormatText(int pRow, int pCol)
        {
            setCellFormat(pRow, pCol, "@");
        }
        #endregion

        #region Sizes
        public void setColWidth(int pCol, double pWidth)
        {
            mSheet.Column(pCol).Width = pWidth;
        }

        public void setColWidthHidden(int pCol)
        {
            mSheet.Column(pCol).Hide();
        }

        public void setRowHeight(int pRow, double pHeight)
        {
            mSheet.Row(pRow).Height = pHeight;
        }

        /// <summary>
        /// Fits the column widths to their contents.
        /// </summary>
        public void adjustToContents()
        {
            mSheet.Columns().AdjustToContents();
        }

        public void adjustRowsToContents()
        {
            mSheet.Rows().AdjustToContents();
        }
        #endregion

        #region Alignment and wrapping
        public void setColAlignment(int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Column(pCol).Style.Alignment.Horizontal = toExcelAlignment(pAlignment);
        }

        public void setRowAlignment(int pRow, HorizontalAlignment pAlignment)
        {
            mSheet.Row(pRow).Style.Alignment.Horizontal = toExcelAlignment(pAlignment);
        }

        public void setCellAlignment(int pRow, int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.Horizontal = toExcelAlignment(pAlignment);
        }

        public void setCellWrapText(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.WrapText = true;
        }

        public void setRowWrapText(int pRow)
        {
            mSheet.Row(pRow).Style.Alignment.WrapText = true;
        }

        private XLAlignmentHorizontalValues toExcelAlignment(HorizontalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case HorizontalAlignment.Center:
                    return XLAlignmentHorizontalValues.Center;
                case HorizontalAlignment.Right:
                    return XLAlignmentHorizontalValues.Right;
                default:
                    return XLAlignmentHorizontalValues.Left;
            }
        }
        #endregion

        #region Fonts
        public void setRowFontBold(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = true;
        }

        public void setColFontBold(int pCol)
        {
            mSheet.Column(pCol).Style.Font.Bold = true;
        }

        public void setCellFontBold(int pRow, int pCol)
        {
            mSheet.Cell(pRow, pCol).Style.Font.Bold = true;
        }

        public void setRowFontSize(int pRow, int pSize)
        {
            mSheet.Row(pRow).Style.Font.FontSize = pSize;
        }

        public void setColFontSize(int pCol, int pSize)
        {
            mSheet.Column(pCol).Style.Font.FontSize = pSize;
        }

        public void setCellFontSize(int pRow, int pCol, int pSize)
        {
            mSheet.Cell(pRow, pCol).Style.Font.FontSize = pSize;
        }

        public void setRowFontUnderline(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Underline = XLFontUnderlineValues.Single;
        }

        public void setColFontUnderline(int pCol)
        {
            mSheet.Column(pCol).Style.Font.Underline = XLFontUnderlineValues.Single;
        }

        public void setRowFontColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Font.FontColor = XLColor.FromColor(pColor);
        }

        public void setCellFontColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Font.FontColor = XLColor.FromColor(pColor);
        }
        #endregion

        #region Fills
        public void setRowColor(int pRow, Color pColor)
        {
            mSheet.Row(pRow).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        public void setCellColor(int pRow, int pCol, Color pColor)
        {
            mSheet.Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        /// <summary>
        /// Fills the row from pFromCol to pToCol, both included.
        /// </summary>
        public void setRangeRowColor(int pRow, int pFromCol, int pToCol, Color pColor)
        {
            mSheet.Range(pRow, pFromCol, pRow, pToCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }

        /// <summary>
        /// Fills the column from pFromRow to pToRow, both included.
        /// </summary>
        public void setRangeColColor(int pCol, int pFromRow, int pToRow, Color pColor)
        {
            mSheet.Range(pFromRow, pCol, pToRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor);
        }
        #endregion

        #region Borders
        public void setCellBordersThin(int pRow, int pCol, Color pColor)
        {
            setBordersThin(pRow, pCol, pRow, pCol, pColor, BorderSide.All);
        }

        public void setBordersThin(int pFromRow, int pFromCol, int pToRow, int pToCol, Color pColor, BorderSide pSide)
        {
            setRangeBorders(pFromRow, pFromCol, pToRow, pToCol, pColor, pSide, XLBorderStyleValues.Thin);
        }

        /// <summary>
        /// Medium lines on the chosen side of the range.
        /// </summary>
        public void setBorders(int pFromRow, int pFromCol, int pToRow, int pToCol, Color pColor, BorderSide pSide)
        {
            setRangeBorders(pFromRow, pFromCol, pToRow, pToCol, pColor, pSide, XLBorderStyleValues.Medium);
        }

        /// <summary>
        /// A medium line around the range.
        /// </summary>
        public void setBorderOutside(int pFromRow, int pFromCol, int pToRow, int pToCol, Color pColor)
        {
            IXLBorder border = mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Style.Border;
            border.OutsideBorder = XLBorderStyleValues.Medium;
            border.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        private void setRangeBorders(int pFromRow, int pFromCol, int pToRow, int pToCol, Color pColor, BorderSide pSide, XLBorderStyleValues pStyle)
        {
            IXLBorder border = mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Style.Border;
            XLColor color = XLColor.FromColor(pColor);
            switch (pSide)
            {
                case BorderSide.Top:
                    border.TopBorder = pStyle;
                    border.TopBorderColor = color;
                    break;
                case BorderSide.Bottom:
                    border.BottomBorder = pStyle;
                    border.BottomBorderColor = color;
                    break;
                default:
                    border.OutsideBorder = pStyle;
                    border.OutsideBorderColor = color;
                    border.InsideBorder = pStyle;
                    border.InsideBorderColor = color;
                    break;
            }
        }
        #endregion

        #region Outline
        /// <summary>
        /// An outline group over the rows, both included.
        /// </summary>
        public void group(int pFromRow, int pToRow)
        {
            mSheet.Rows(pFromRow, pToRow).Group();
        }

        public void collapseRows()
        {
            mSheet.CollapseRows();
        }
        #endregion
    }
}
