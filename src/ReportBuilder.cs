using System.Collections.Generic;

namespace TorteBex
{
    /// <summary>
    /// Makes the sections, columns, rows and cells of a Report, with their styles.
    /// Colours are colour names or "#rrggbb", and "" keeps the default.
    /// </summary>
    public class ReportBuilder
    {
        public enum HorizontalAlignment
        {
            left,
            center,
            right
        }

        /// <summary>
        /// A section with empty Columns and Rows lists.
        /// </summary>
        public Report.Section NewSection()
        {
            return new Report.Section { Columns = new List<Report.Column>(), Rows = new List<Report.Row>() };
        }

        /// <summary>
        /// A column heading; the width is in pixels.
        /// </summary>
        public Report.Column NewColumn(string pText, bool pBold, bool pUnderline, string pFontColor, string pBackColor, int pHeaderLevel, int pFontSize, int pWidth, int pMergeSpan, HorizontalAlignment pAlignment)
        {
            Report.ColStyle style = new Report.ColStyle
            {
                Alignment = pAlignment.ToString(),
                FontSize = pFontSize,
                Underline = pUnderline,
                FontColor = pFontColor,
                BackColor = pBackColor,
                Width = pWidth
            };
            return new Report.Column { Text = pText, Style = style };
        }

        /// <summary>
        /// A row with no cells and no sub-rows yet.
        /// </summary>
        public Report.Row NewRow(int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pUnderline, string pFontColor, string pBackColor, int pFontSize, int pHeight)
        {
            Report.RowStyle style = new Report.RowStyle
            {
                Bold = pBold,
                Underline = pUnderline,
                FontColor = pFontColor,
                BackColor = pBackColor,
                FontSize = pFontSize,
                Height = pHeight
            };
            return new Report.Row { Cells = new List<Report.Cell>(), SubRows = new List<Report.Row>(), Style = style };
        }

        public Report.Cell NewCell(string pText, int pEntityID, Report.EntityTypeEnum pEntityType, bool pBold, bool pUnderline, string pFontColor, string pBackColor, int pLevel, int pMergeSpan, HorizontalAlignment pAlignment)
        {
            Report.CellStyle style = new Report.CellStyle
            {
                Bold = pBold,
                Alignment = pAlignment.ToString(),
                FontColor = pFontColor,
                BackColor = pBackColor
            };
            return new Report.Cell { Text = pText, Style = style };
        }

        /// <summary>
        /// A blank row of pColumnCount empty cells.
        /// </summary>
        public Report.Row NewEmptyRow(int pColumnCount)
        {
            Report.Row row = NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0);
            for (int i = 0; i < pColumnCount; i++)
            {
                row.Cells.Add(NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, HorizontalAlignment.left));
            }
            return row;
        }
    }
}
