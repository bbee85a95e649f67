/*
 * Turns a day-end deposit ledger snapshot into a one-section printable Report with six columns:
 * Description, Folio, Capture Date, Effective Date, Dr and Cr. doDepositLedgerPrint writes the
 * subtitle from the DpLabel and Date labels, sets up the columns and passes the data to LoadData.
 * LoadData emits each main row, followed by the detail rows from SubItemData whose
 * SubRowDropDownName matches the main row's Tag.Description. The Folio column stays in the layout,
 * but every row leaves its cell empty. Detail rows are coloured by transaction type.
 */
using System;
using System.Collections.Generic;
using GarletorUtils.DayEndAnalysisClass;

namespace TorteBex.Day_End
{
    public class DepositLedger
    {
        /// <summary>
        /// Created once per DepositLedger and used by both methods to make every section, column,
        /// row and cell.
        /// </summary>
        ReportBuilder mBuilder;
        public DepositLedger()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// itemData, its Labels and Rows, and SubItemData must all be non-null, because each is
        /// dereferenced without a check.
        /// </summary>
        public Report doDepositLedgerPrint(DepositLedgerPrintingData pDepositLedgerPrintingData)
        {
            List<String> subTitle = new List<string>();
            try
            {
                // prepare Subtitle
                subTitle.Add("Deposit Ledger for:" + pDepositLedgerPrintingData.itemData.Labels.DpLabel);
                subTitle.Add("Day-end Date:" + pDepositLedgerPrintingData.itemData.Labels.Date);

                Report mReport = new Report("Deposit Ledger Report", new List<string>(), subTitle, DateTime.Now, DateTime.Now, false);
                Report.Section mSection = mBuilder.NewSection();

                // Column order must match the order of the six cells LoadData adds to each row.
                // Otherwise values print under the wrong headers.
                mSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                mSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));

               
                mSection.Rows.AddRange(LoadData(pDepositLedgerPrintingData ));
                mReport.AddSection(mSection);

                return mReport;
            }
            catch (Exception mex)
            {
                throw mex;
            }
        }
        /// <summary>
        /// Output order is: main row, its matches in SubItemData order, then the next main row.
        /// With main rows A (Tag.Description "Fees") and B, and SubItemData [[x: "Fees"], [y:
        /// "Fees", z: "Other"]], A is followed by x then y, and z appears nowhere.
        /// </summary>
        List<Report.Row> LoadData(DepositLedgerPrintingData DepositLedgerPrintingData, bool subrow = false )
        {
            List<Report.Row> retnlist = new List<Report.Row>();
            List<DepositLedgerRow> mDepositLedgerRows = DepositLedgerPrintingData.itemData.Rows;
            Report.Row mRow;
            List<List<DepositLedgerRow>> mDepositSubRows = DepositLedgerPrintingData.SubItemData;
            foreach (DepositLedgerRow mDepositLedgerRow in mDepositLedgerRows)
            {
                mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mDepositLedgerRow.FontBold, false, "", "", 0, 30);
                // Main rows take their label from OBHeader, while detail rows take theirs from
                // Description.
                mRow.Cells.Add(mBuilder.NewCell(mDepositLedgerRow.OBHeader, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                // The empty string keeps the row at six cells, so the later values stay aligned
                // with Capture Date, Effective Date, Dr and Cr.
                mRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDepositLedgerRow.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDepositLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDepositLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDepositLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                retnlist.Add(mRow);

                // As in the debtor and guest ledgers, a main row with a null Tag.Description gets
                // no detail rows, not every detail row whose SubRowDropDownName is also null.
                foreach (List<DepositLedgerRow> mDepositSubRow in mDepositSubRows)
                {
                    foreach (DepositLedgerRow mSubDepositLedgerRow in mDepositSubRow)
                    {
                        // The null test sits inside both loops, so every sub-row is still visited
                        // for a main row with no description, even though none is added. Tag must
                        // be non-null on every main row.
                        if (mDepositLedgerRow.Tag.Description != null && mDepositLedgerRow.Tag.Description == mSubDepositLedgerRow.SubRowDropDownName)
                        {
                            mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mSubDepositLedgerRow.FontBold, false, "", "", 0, 30);
                            mRow.Cells.Add(mBuilder.NewCell(mSubDepositLedgerRow.Description, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            mRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            mRow.Cells.Add(mBuilder.NewCell(mSubDepositLedgerRow.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            mRow.Cells.Add(mBuilder.NewCell(mSubDepositLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            // Detail Dr and Cr cells are right-aligned like their column headers,
                            // whereas main-row amounts are created left-aligned.
                            mRow.Cells.Add(mBuilder.NewCell(mSubDepositLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                            mRow.Cells.Add(mBuilder.NewCell(mSubDepositLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.right));
                            // Cash rows print green, Internal rows blue and Void rows orange.
                            // Other types keep the default font colour.
                            if (mSubDepositLedgerRow.TransTypeID == tranType.Cash) { mRow.Style.FontColor = "green";  }
                            else if(mSubDepositLedgerRow.TransTypeID == tranType.Internal) {mRow.Style.FontColor = "blue"; }
                            else if(mSubDepositLedgerRow.TransTypeID == tranType.Void) {mRow.Style.FontColor = "orange"; }
                            retnlist.Add(mRow);
                        }
                    }
                }
                
            }
            // Empty Rows gives an empty list, and so a section with headers only.
            return retnlist;
        }

    }
}
