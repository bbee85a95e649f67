/*
 * Builds a one-section report of accounting export rows for one closed export, with a header
 * naming the period that export covers. doExportDetailPrint reads the close time of the export
 * and, when the ID is above 1, the close time of the export before it. It then lays out twelve
 * columns and fills them from LoadData. LoadData walks the main rows in order; after each main row
 * that has a Debtor, it inserts every sub-row whose SubRowDropDownName equals that row's
 * Tag.Description. The single ReportBuilder in mBuilder makes every section, column, row and cell,
 * so the column order and the cell order must stay in step.
 */
using System;
using System.Collections.Generic;
using GarletorUtils;
using DatabaseHandlers;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportDetail
    {
        /// <summary>
        /// Created once per instance in the constructor and reused by every call to both methods.
        /// </summary>
        ReportBuilder mBuilder;

        public ExportDetail()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Returns the finished report: pExportID picks the close whose period the header shows,
        /// and pExportPrintingData supplies every row. Exceptions from the date lookups or from row
        /// building reach the caller.
        /// </summary>
        public Report doExportDetailPrint(int pExportID, GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportPrintingData pExportPrintingData)
        {            
            try
            {
                DateTime currentExportDate =GarletorUtils.GarletorAccountingExports.GetClosedAccountingDate(pExportID);
                // Starts equal to the current close, so it holds a value even when no earlier
                // export is looked up.
                DateTime previousDate = currentExportDate;

                // A predecessor is looked up only for IDs above 1; ID 1 and anything lower leave
                // previousDate equal to the current close.
                if (pExportID > 1)
                {
                    previousDate = GarletorUtils.GarletorAccountingExports.GetClosedAccountingDate(pExportID - 1);
                }

                List<string> headerList = new List<string>();

                // ID 1 prints "Up until" and its own close time. ID 5 prints the close of export 4
                // plus one second, then "to" and the close of 5, so neighbouring periods never
                // share their boundary second. An ID of 0 or below takes the range branch with
                // previousDate unchanged, so its start prints one second after its end. Both times
                // use DateTime.ToString in the current culture.
                headerList.Add("Period Closed Off : " + ((pExportID == 1) ? "Up until " + currentExportDate.ToString() : previousDate.AddSeconds(1).ToString() + " to " + currentExportDate.ToString()));

                // Only the header list carries content; the second list is empty, and both
                // timestamps are DateTime.Now at build time.
                Report reportBase = new Report("Sales", headerList, new List<string>(), DateTime.Now, DateTime.Now, false);
                Report.Section section;

                section = mBuilder.NewSection();
              
                // These twelve columns must match, in order, the twelve cells LoadData adds to
                // each row. Dates and amounts are right-aligned here at column level, while every
                // cell LoadData creates passes left alignment.
                section.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));

                // All columns are defined before rows go in, and the section is attached to the
                // report only once it is full.
                section.Rows.AddRange(LoadData(pExportPrintingData));
                reportBase.AddSection(section);
                return reportBase;
            }
            catch (Exception pEx)
            {
                
                throw pEx;
            }
        }

        /// <summary>
        /// Flattens the export data into report rows, one per main item, each followed directly by
        /// its matching sub-rows. An empty itemData.Rows gives an empty list, and the report then
        /// has a header and columns but no rows.
        /// </summary>
        List<Report.Row> LoadData(GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportPrintingData pExportPrintingData, bool subrow = false)
        {
            List<Report.Row> rows = new List<Report.Row>();
          
            
            // itemData and its Rows must be non-null, because they are read directly and iterated.
            List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow> items = pExportPrintingData.itemData.Rows;
          
            Report.Row r;
            // Every group in SubItemData is scanned again for each main row that has a Debtor, so
            // the whole sub-row set is searched once per such row.
            List<List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow>> subItems = pExportPrintingData.SubItemData;
            foreach (GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow element in items)
            {
                // Only main rows take their bold flag from the data; sub-rows below are always
                // built non-bold.
                r = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, element.FontBold, false, "", "", 0, 30);

                // Cell order mirrors the column order set in doExportDetailPrint. Adding, removing
                // or reordering a cell here without the matching column puts every later value
                // under the wrong heading.
                r.Cells.Add(mBuilder.NewCell(element.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));

                rows.Add(r);

                // A main row with a null Debtor is still printed but never gets sub-rows. For any
                // other main row, SubItemData must be non-null or the foreach throws.
                if (element.Debtor != null)
                {

                    foreach (List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow> sub in subItems)
                    {
                        foreach (GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow subelement in sub)
                        {
                            // Matching compares the main row's Tag.Description with the sub-row's
                            // SubRowDropDownName. A sub-row whose name matches two main rows
                            // prints under both, and one that matches none never prints. Example:
                            // main rows described A then B, with sub-rows named A, B, A, give the
                            // order A, sub A, sub A, B, sub B.
                            if (element.Tag.Description == subelement.SubRowDropDownName)
                            {

                                // Uses the same twelve-cell layout as the main row, in the same
                                // order.
                                r = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);

                                r.Cells.Add(mBuilder.NewCell(subelement.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));

                                rows.Add(r);
                            }
                        }

                    }
                }
            }
          
            // Rows come back in display order, and the caller adds them to the section unchanged.
            return rows;
        }

    }
}
