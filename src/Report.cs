using System;
using System.Collections.Generic;

namespace TorteBex
{
    /// <summary>
    /// The printable model every report returns: a header, sub-headers, descriptions, the sections
    /// of the default page, and optional named pages.
    /// </summary>
    public class Report
    {
        #region Nested types
        public enum EntityTypeEnum
        {
            None
        }

        /// <summary>
        /// A plain Section has no Columns or Rows; ReportBuilder.NewSection gives empty lists.
        /// </summary>
        public class Section
        {
            public List<Column> Columns { get; internal set; }
            public List<Row> Rows { get; internal set; }
        }

        public class Page
        {
            public string Name { get; internal set; }
            public List<Section> Sections { get; internal set; }
        }

        public class Row
        {
            public List<Cell> Cells { get; internal set; }
            public List<Row> SubRows { get; internal set; }
            public RowStyle Style { get; internal set; }
        }

        public class Column
        {
            public string Text { get; internal set; }
            public ColStyle Style { get; internal set; }
        }

        public class Cell
        {
            public string Text { get; internal set; }
            public CellStyle Style { get; internal set; }
        }

        /// <summary>
        /// Colours are colour names or "#rrggbb"; an empty colour keeps the default.
        /// </summary>
        public class RowStyle
        {
            public string FontColor { get; set; }
            public string BackColor { get; internal set; }
            public bool Bold { get; internal set; }
            public bool Underline { get; internal set; }
            public int FontSize { get; internal set; }
            public int Height { get; internal set; }
        }

        /// <summary>
        /// Alignment is "left", "center" or "right".
        /// </summary>
        public class CellStyle
        {
            public bool Bold { get; internal set; }
            public string Alignment { get; internal set; }
            public int FontSize { get; internal set; }
            public string FontColor { get; internal set; }
            public string BackColor { get; internal set; }
        }

        /// <summary>
        /// Alignment as in CellStyle; Width in pixels.
        /// </summary>
        public class ColStyle
        {
            public string Alignment { get; internal set; }
            public int FontSize { get; internal set; }
            public bool Underline { get; internal set; }
            public string FontColor { get; internal set; }
            public string BackColor { get; internal set; }
            public int Width { get; internal set; }
        }
        #endregion

        #region Properties
        public string Header { get; private set; }
        public List<string> SubHeaders { get; private set; }
        public List<string> Description { get; private set; }

        /// <summary>
        /// When the report was made, followed by the period it covers unless the report was told
        /// to exclude that text.
        /// </summary>
        public string DateGenerated { get; private set; }

        /// <summary>
        /// True when the sections of the default page are not shown and only the pages are.
        /// </summary>
        public bool HideDefaultPage { get; set; }
        public List<Section> Sections { get; private set; }
        public List<Page> Pages { get; private set; }
        #endregion

        public Report(string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText)
        {
            Header = pHeader;
            SubHeaders = pSubHeaders ?? new List<string>();
            Description = pDescriptions ?? new List<string>();
            DateGenerated = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            if (!pExcludeGeneratedForText)
            {
                DateGenerated += " for " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy");
            }
            Sections = new List<Section>();
            Pages = new List<Page>();
        }

        /// <summary>
        /// Adds a section to the default page.
        /// </summary>
        public void AddSection(Section pSection)
        {
            Sections.Add(pSection);
        }

        /// <summary>
        /// Adds a page of that name holding the section.
        /// </summary>
        public void AddPage(string pName, Section pSection)
        {
            Pages.Add(new Page { Name = pName, Sections = new List<Section> { pSection } });
        }
    }
}
