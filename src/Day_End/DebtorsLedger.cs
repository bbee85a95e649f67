/*
 * Turns a day-end debtor ledger snapshot into a one-section printable Report with five columns:
 * Description, Folio, Effective Date, Dr and Cr. doDebtorLedgerPrint builds the two subtitle lines
 * and the columns, then takes its rows from LoadData. LoadData emits each main ledger row,
 * followed by the detail rows, drawn from every list in SubItemData, whose SubRowDropDownName
 * equals that main row's Tag.Description. Detail rows get a font colour chosen by transaction
 * type, while main rows keep the default. One ReportBuilder, made in the constructor, creates
 * every section, column, row and cell.
 */
using System;
using System.Collections.Generic;
using GarletorUtils.DayEndAnalysisClass;

namespace TorteBex.Day_End
{
    public class DebtorsLedger
    {
        /// <summary>
        /// Created once per DebtorsLedger and shared by doDebtorLedgerPrint and LoadData for every
        /// report element they make.
        /// </summary>
        ReportBuilder mBuilder;
        public DebtorsLedger()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// itemData, its Labels and Rows, and SubItemData are all dereferenced without checks, so
        /// each must be non-null for the report to build.
        /// </summary>
        public Report doDebtorLedgerPrint(DebtorLedgerPrintingData pDebtorLedgerPrintingData)
        {
            List<String> subTitle = new List<string>();
            try
            {
                // prepare Subtitle
                subTitle.Add("Debtors (AR) Ledger for:" + pDebtorLedgerPrintingData.itemData.Labels.GuestLabel);
                subTitle.Add("Day-end Date:" + pDebtorLedgerPrintingData.itemData.Labels.Date);

                Report mReport = new Report("Debtor Ledger Report", new List<string>(), subTitle, DateTime.Now, DateTime.Now, false);
                Report.Section mSection = mBuilder.NewSection();

                // Columns are added in the same order as the five cells LoadData adds to each row,
                // so a column change here needs a matching cell change there.
                mSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.left));
                mSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));
                mSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, 0, ReportBuilder.HorizontalAlignment.right));


                mSection.Rows.AddRange(LoadData(pDebtorLedgerPrintingData, false ));
                mReport.AddSection(mSection);

                return mReport;
            }
            catch (Exception mex)
            {
                throw mex;
            }
        }
        /// <summary>
        /// Flattens main rows and their matching detail rows into one ordered list. With main rows
        /// A (Tag.Description "Fees") and B (null), and SubItemData [[x: "Fees"], [y: "Fees", z:
        /// "Other"]], the output is A, x, y, B. Matches come from every inner list in turn, and z
        /// is never printed because no main row names "Other". The work grows with the number of
        /// main rows times the total number of sub-rows.
        /// </summary>
        List<Report.Row> LoadData(DebtorLedgerPrintingData DebtorLedgerPrintingData, bool subrow = false  )
        {
            List<Report.Row> retnlist = new List<Report.Row>();
            List<DebtorLedgerRow> mDebtorLedgerRows = DebtorLedgerPrintingData.itemData.Rows;
            Report.Row mRow;
            List<List<DebtorLedgerRow>> mDebtorSubRows = DebtorLedgerPrintingData.SubItemData;
            

            foreach (DebtorLedgerRow mDebtorLedgerRow in mDebtorLedgerRows)
            {
                // Boldness follows the source row's FontBold flag, and a main row never gets a
                // font colour.
                mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mDebtorLedgerRow.FontBold, false, "", "", 0, 30);
                mRow.Cells.Add(mBuilder.NewCell(mDebtorLedgerRow.Header, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDebtorLedgerRow.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDebtorLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDebtorLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                mRow.Cells.Add(mBuilder.NewCell(mDebtorLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                retnlist.Add(mRow);
                // Tag must be non-null on every main row. A null Description skips the detail
                // scan, so such a row never collects sub-rows whose SubRowDropDownName is also
                // null.
                if (mDebtorLedgerRow.Tag.Description != null)
                {
                    foreach (List<DebtorLedgerRow> mDebtorSubRow in mDebtorSubRows)
                    {
                        foreach (DebtorLedgerRow mSubDebtorLedgerRow in mDebtorSubRow)
                        {
                            // String == compares ordinally and case-sensitively, so "Fees" does
                            // not match "fees". Two main rows with the same description each get
                            // the same detail rows.
                            if (mDebtorLedgerRow.Tag.Description == mSubDebtorLedgerRow.SubRowDropDownName)
                            {
                                mRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, mSubDebtorLedgerRow.FontBold, false, "", "", 0, 30);
                                // Detail rows show Description in the first column, where main
                                // rows show Header.
                                mRow.Cells.Add(mBuilder.NewCell(mSubDebtorLedgerRow.Description, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubDebtorLedgerRow.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubDebtorLedgerRow.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubDebtorLedgerRow.DR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                mRow.Cells.Add(mBuilder.NewCell(mSubDebtorLedgerRow.CR, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                                // Cash rows print green, Internal rows blue and Void rows orange.
                                // Any other type keeps the default colour.
                                if (mSubDebtorLedgerRow.TransTypeID == tranType.Cash) { mRow.Style.FontColor = "green"; }
                                else if (mSubDebtorLedgerRow.TransTypeID == tranType.Internal) { mRow.Style.FontColor = "blue"; }
                                else if (mSubDebtorLedgerRow.TransTypeID == tranType.Void) { mRow.Style.FontColor = "orange"; }
                                retnlist.Add(mRow);
                            }
                        }
                    }
                }
            }
            // An empty Rows list gives an empty list here, so the section shows only its column
            // headers.
            return retnlist;
        }
    }
}
