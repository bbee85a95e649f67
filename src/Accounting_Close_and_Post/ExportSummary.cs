/*
 * Produces a one-section, twelve-column export report whose header period comes from the close
 * time of this export and, for IDs above 1, of the export before it. LoadData emits each main row
 * followed by the sub-rows whose SubRowDropDownName equals its Tag.Description, scanning every
 * sub-row group for each main row that has a Debtor. Main rows right-align their Excl. Tax through
 * Total Credit cells. Sub-rows keep every cell left-aligned and prefix their amounts with the
 * active venue's currency symbol, read from GarletorCache each time a cell is built.
 */
using System;
using System.Collections.Generic;
using GarletorUtils;
using DatabaseHandlers;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportSummary
    {
        /// <summary>
        /// One builder per instance, made in the constructor; every column, row and cell in both
        /// methods comes from it.
        /// </summary>
        ReportBuilder mBuilder;

        public ExportSummary()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// pExportID selects which close's period appears in the header, and every row comes from
        /// pExportPrintingData. Any exception from the close-date lookups or from LoadData reaches
        /// the caller.
        /// </summary>
        public Report doExportSummaryPrint(int pExportID, GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportPrintingData pExportPrintingData)
        {
            
            try
            {
                DateTime currentExportDate = GarletorUtils.GarletorAccountingExports.GetClosedAccountingDate(pExportID);
                DateTime previousDate = currentExportDate;

                // A predecessor is read only when the ID is greater than 1; otherwise previousDate
                // stays equal to the current close time.
                if (pExportID > 1)
                {
                    previousDate = GarletorUtils.GarletorAccountingExports.GetClosedAccountingDate(pExportID - 1);
                }

                List<string> headerList = new List<string>();
                // Starting one second after the previous close keeps adjacent periods from
                // overlapping: if export 3 closed at time T, export 4's range begins at T plus one
                // second. ID 1 prints only "Up until" and its close time. An ID of 0 or less takes
                // the range branch with both ends from the same close, so its start prints one
                // second after its end.
                headerList.Add("Period Closed Off : " + ((pExportID == 1) ? "Up until " + currentExportDate.ToString() : previousDate.AddSeconds(1).ToString() + " to " + currentExportDate.ToString()));

                // The title and the header list carry the content; the second list is empty, and
                // both timestamps are taken from DateTime.Now when the report is built.
                Report reportBase = new Report("Sales", headerList, new List<string>(), DateTime.Now, DateTime.Now, false);
                Report.Section section;

                section = mBuilder.NewSection();


                // Columns are defined in the same order as the cells LoadData adds. The two lists
                // must change together, or values land under the wrong headings.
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

                // The section receives all its rows before it is attached, and the report is
                // returned with this single section.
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
        /// Row order follows itemData.Rows, with each main row's matching sub-rows placed right
        /// after it. An empty Rows list yields no rows, and itemData and Rows must be non-null.
        /// </summary>
        List<Report.Row> LoadData(GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportPrintingData pExportPrintingData, bool subrow = false)
        {
            List<Report.Row> rows = new List<Report.Row>();
            List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow> items = pExportPrintingData.itemData.Rows;
         
          

            Report.Row r;
            // Read once and reused for every main row; it must be non-null whenever any main row
            // has a Debtor, or the inner foreach throws.
            List<List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow>> subItems = pExportPrintingData.SubItemData;
            foreach (GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow element in items)
            {
                // Boldness comes from the data only for main rows; sub-rows are created with bold
                // off.
                r = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, element.FontBold, false, "", "", 0, 30);

                r.Cells.Add(mBuilder.NewCell(element.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                r.Cells.Add(mBuilder.NewCell(element.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                // From Excl. Tax onward the main-row cells are right-aligned, matching their
                // columns. The first seven cells and all sub-row cells are left-aligned.
                r.Cells.Add(mBuilder.NewCell(element.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                r.Cells.Add(mBuilder.NewCell(element.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                r.Cells.Add(mBuilder.NewCell(element.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                r.Cells.Add(mBuilder.NewCell(element.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                r.Cells.Add(mBuilder.NewCell(element.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));

                rows.Add(r);

                // Main rows without a Debtor still print but are skipped for sub-row matching.
                if (element.Debtor!=null)
                {

                    foreach (List<GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow> sub in subItems)
                    {
                        foreach (GarletorUtils.DayEndAnalysisClass.AccountingSummaryExportRow subelement in sub)
                        {
                            // Each sub-row is compared against each eligible main row, so a
                            // sub-row prints once for every main row whose Tag.Description equals
                            // its SubRowDropDownName, and not at all if none does. Example: two
                            // main rows both described X and one sub-row named X print that
                            // sub-row twice, once under each.
                            if (element.Tag.Description == subelement.SubRowDropDownName)
                            {

                                r = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);

                                r.Cells.Add(mBuilder.NewCell(subelement.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                // In this summary version, the currency symbol of the active venue
                                // is prepended to every amount from Excl. Tax through Total Credit
                                // (not the Tax %) on sub-rows only. Main rows above show the raw
                                // values.
                                r.Cells.Add(mBuilder.NewCell( GarletorCache.ActiveVenue.CurrencySymbol + subelement.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                // The symbol is joined to the amount when the cell is built, so
                                // the cell holds the finished text: with symbol "$" and an amount
                                // that prints as 15.00, the cell shows "$15.00".
                                r.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol + subelement.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol + subelement.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell(subelement.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                r.Cells.Add(mBuilder.NewCell( GarletorCache.ActiveVenue.CurrencySymbol + subelement.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));

                                rows.Add(r);
                            }
                        }

                    }
                }
            }
          
            // doExportSummaryPrint appends the returned rows to its section in this order.
            return rows;
        }

    }
}
