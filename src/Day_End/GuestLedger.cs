/*
 * Turns a day-end guest ledger snapshot into a one-section printable Report, laid out with
 * Description, Folio, Capture Date, Effective Date, Dr and Cr columns. doGuestLedgerPrint builds
 * the subtitle from the GuestLabel and Date labels, adds the columns and takes its rows from
 * LoadData. Each main row is followed by those detail rows, from any list in SubItemData, whose
 * SubRowDropDownName equals the main row's Tag.Description. Detail rows are coloured by
 * transaction type. The Folio cells are always written empty.
 */
using System;
using System.Collections.Generic;
using GarletorUtils.DayEndAnalysisClass;

namespace TorteBex.Day_End
{
    public class GuestLedger
    {
        /// <summary>
        /// Created once per GuestLedger and shared by both methods to make every report element.
        /// </summary>
        ReportBuilder mBuilder;
        public GuestLedger()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// itemData, its Labels and Rows, and SubItemData must all be non-null, since each is
        /// dereferenced without a check.
        /// </summary>
        public Report doGuestLedgerPrint(GuestLedgerPrintingData pGuestLedgerPrintingData)
        {
            List<String> subTitle = new List<string>();
            try
            {
                // prepare Subtitle
                subTitle.Add("Guest Ledger for:" + pGuestLedgerPrintingData.itemData.Labels.GuestLabel);
                subTitle.Add("Day-end Date:" + pGuestLedgerPrintingData.itemData.Labels.Date);

                Report mReport = new Report("Guest Ledger Report", new List<string>(), subTitle, DateTime.Now, DateTime.Now, false);
                Report.Section mSection = mBuilder.NewSection();

                // These six columns line up one-to-one, in order, with the six cells LoadData adds
                // to each row.
                mSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                mSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));

                mSection.Rows.AddRange(LoadData(pGuestLedgerPrintingData,false ));
                mReport.AddSection(mSection);

                return mReport;
            }
            catch (Exception mex)
            {
                throw mex;
            }
        }


        /// <summary>
        /// Output order is: main row, its matching detail rows in SubItemData order, then the next
        /// main row. Matching is by description alone, so two main rows both tagged "Bar" are each
        /// followed by every "Bar" sub-row.
        /// </summary>
        List<Report.Row> LoadData(GuestLedgerPrintingData pGuestLedgerPrintingData, bool subrow = false  )
        {
            List<Report.Row> retnlist = new List<Report.Row>();
            List<GuestLedgerRow> mGuestLedgerRows = pGuestLedgerPrintingData.itemData.Rows;
            Report.Row mRow;
            List<List<GuestLedgerRow>> mGuestSubRows = pGuestLedgerPrintingData.SubItemData;
            foreach (GuestLedgerRow mGuestLedgerRow in mGuestLedgerRows)
            {
                // Boldness follows the source row's FontBold flag, and main rows get no font
                // colour.
                mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mGuestLedgerRow.FontBold, false, "", "", 0, 30);
                mRow.Cells.Add(mBuilder.NewCell(mGuestLedgerRow.Header, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                // Placeholder for the Folio column, which keeps the later values under their own
                // headers.
                mRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mGuestLedgerRow.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mGuestLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mGuestLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mGuestLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                retnlist.Add(mRow);
                // Tag must be non-null on every main row. A null Description skips the scan, so
                // null never matches a null SubRowDropDownName.
                if (mGuestLedgerRow.Tag.Description != null)
                {
                    foreach (List<GuestLedgerRow> mGuestSubRow in mGuestSubRows)
                    {
                        foreach (GuestLedgerRow mSubGuestLedgerRow in mGuestSubRow)
                        {
                            // String == is ordinal and case-sensitive, so "Bar" does not match
                            // "bar".
                            if (mGuestLedgerRow.Tag.Description == mSubGuestLedgerRow.SubRowDropDownName)
                            {
                                mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mSubGuestLedgerRow.FontBold, false, "", "", 0, 30);
                                // Detail rows show Description in the first column, where main
                                // rows show Header.
                                mRow.Cells.Add(mBuilder.NewCell(mSubGuestLedgerRow.Description, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubGuestLedgerRow.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubGuestLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubGuestLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubGuestLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                // Cash rows print green, Internal rows blue and Void rows orange.
                                // Any other type keeps the default colour.
                                if (mSubGuestLedgerRow.TransTypeID == tranType.Cash) { mRow.Style.FontColor = "green"; }
                                else if (mSubGuestLedgerRow.TransTypeID == tranType.Internal) { mRow.Style.FontColor = "blue"; }
                                else if (mSubGuestLedgerRow.TransTypeID == tranType.Void) { mRow.Style.FontColor = "orange"; }
                                retnlist.Add(mRow);
                            }
                        }
                    }
                }
            }
            // An empty Rows list returns an empty list, leaving a section with headers only.
            return retnlist;
        }
    }
}
