/*
 * Builds a department income, expense and payment summary as a spreadsheet and turns it into a
 * Report. ManageByDept works through fixed sections: Accommodation, Conference, Other, POS,
 * Expenses, Payments Received and Payments Made. For the cached product, expense or payment types
 * each section selects, it builds an SQL filter fragment and passes it to getTaxAmount, which sums
 * the matching SdTransactions either for one reconciliation (pReconID > 0) or for a date range.
 * Each excl-tax result goes to column 4. The excl, tax and incl figures also feed a per-section
 * running total and then report-wide totals. Every section shares one row and column cursor, so
 * the sections must be written in the order shown.
 */
using ClosedXML;
using DatabaseHandlers;
using GarletorUtils;
using GarletorUtils.Enums;
using GarletorUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Holds no fields, so each call to ManageByDept starts from fresh local state and calls cannot
    /// affect one another.
    /// </summary>
    public class ManagementByDepartment
    {
        /// <summary>
        /// Receives the three out values of getTaxAmount. ManageByDept keeps one instance and
        /// overwrites its fields on every query, so the fields only ever hold the result of the
        /// latest filter.
        /// </summary>
        public struct TaxAmountStruct
        {
            public decimal ExclTax;
            public decimal InclTax;
            public decimal Tax;
        }
        /// <summary>
        /// Every amount comes from getTaxAmount with the same pReconID, pPayByEff and date range,
        /// and only the filter string changes. When pReconID is positive the dates play no part in
        /// the sums and only label nothing. The returned Report is built from the finished sheet
        /// and the heading lines in paramList.
        /// </summary>
        public Report ManageByDept(int pReconID, DateTime pStart, DateTime pEnd, Boolean pPayByEff)
        {
            try
            {
  
                List<string> paramList = new List<string>();

                // The first heading line names the reconciliation number in reconciliation mode
                // and the date range otherwise. A value of 0 or any negative ID counts as date
                // mode here and in getTaxAmount alike. The dates are formatted day/month/year.
                if (pReconID > 0)
                {
                    paramList.Add("Manage by Department Report for Day End no: " + pReconID.ToString() + " ");
                }
                else
                {
                    paramList.Add("Manage by Department Report for " + pStart.ToString("dd/MM/yyyy") + " to " + pEnd.ToString("dd/MM/yyyy"));
                }
                paramList.Add("This report displays all income where the effective date of the transaction falls between the user specified period, and is summarised per category and split into Accommodation, Conference and POS sections.");
                paramList.Add("Expenses are grouped by expense types. For payments, the option is given to generate according to Effective or Bank Dates of payments and these are grouped by payment types.");

                // row and col act as a write cursor into the sheet, with 1-based indices. Each
                // section moves them by hand, so changing one section's increments shifts every
                // cell written after it.
                int row = 1;
                int col = 1;
                // The rowTotal* values add up one section (for example all Accommodation lines).
                // At each section total they are folded into the total* values and reset to zero,
                // so the total* values end up as the sum of all sections.
                Decimal rowTotalAmountExcl = Decimal.Zero;
                Decimal rowTotalTax = Decimal.Zero;
                Decimal rowTotalAmountInc = Decimal.Zero;
                Decimal totalAmountExcl = Decimal.Zero;
                Decimal totalTax = Decimal.Zero;
                Decimal totalAmountInc = Decimal.Zero;
                Decimal openingBalance = Decimal.Zero;

                // A single struct is reused for every query. getTaxAmount assigns all three out
                // fields before it runs SQL, so no figure from an earlier query can carry over.
                TaxAmountStruct amountStru = new TaxAmountStruct();

                ClosedXML exlDoc = new ClosedXML("Manage by Department");
                exlDoc.setPageOrientation(true);

                // row is still 1 here, so row + 1 through row + 5 are columns 2 to 6. All six used
                // columns get width 20.
                exlDoc.setColWidth(col, 20);
                exlDoc.setColWidth(row + 1, 20);
                exlDoc.setColWidth(row + 2, 20);
                exlDoc.setColWidth(row + 3, 20);
                exlDoc.setColWidth(row + 4, 20);
                exlDoc.setColWidth(row + 5, 20);

                String style = exlDoc.getCurrencyFormat();

                // Columns 4 to 6 hold the Total Excl, VAT and Total Incl figures, so only those
                // get the currency format and right alignment. Columns 1 and 2 carry section and
                // group labels and are bolded.
                exlDoc.setColFormat(4, style);
                exlDoc.setColFormat(5, style);
                exlDoc.setColFormat(6, style);

                exlDoc.setColAlignment(4, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setColAlignment(5, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setColAlignment(6, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setColFontBold(1);
                exlDoc.setColFontBold(2);

                // Row 1 is kept free for the Income summary, which is written near the end once
                // the income total is known. Row 2 holds the opening balance, and only in
                // reconciliation mode.
                row = 2;
                if (pReconID > 0)
                {
                    col = 1;
                    // Get Opening balance
                    DataSet ds = HelperClass.GetDataSet("SELECT OpeningBalance FROM SdSalesRecon WHERE SalesReconID = " + pReconID.ToString(), "");
                    DataTable returnValue = HelperClass.GetDataSetTable(ds);
                    if (returnValue.Rows.Count > 0)
                    {
                        openingBalance = SBase.Utils.SQLObjectGetDecimal(returnValue.Rows[0].ItemArray[0]);
                    }

                    exlDoc.setRowFontBold(row);
                    exlDoc.setCellValue(row, col++, "Opening Balance");
                    exlDoc.setCellFormat(row, col, exlDoc.getCurrencyFormat());
                    // The balance is written as text with two decimals in column 2. The
                    // post-increment moves the cursor to row 3, so in reconciliation mode the
                    // column header below lands on row 4 instead of row 3.
                    exlDoc.setCellValue(row++, col, openingBalance.ToString("0.00"));
                }

                col = 1;
                totalAmountInc = totalTax = totalAmountExcl = rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;
                // Total Excl
                col = 4;
                // The header row labels only column 4, because the section lines show only the
                // excl-tax amount. The VAT and incl values are shown only on the total rows
                // further down.
                row++;
                exlDoc.setRowFontBold(row);
                exlDoc.setRowFontSize(row, 8);
                exlDoc.setRowAlignment(row, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setCellValue(row++, col++, "Total Excl");
                col = 1;
                totalAmountInc = totalTax = totalAmountExcl = rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // ACCOMMODATION
                exlDoc.setCellValue(row, col++, "Accommodation");

                String whereStr;
                // Writes one line per active Standard product type. The Accommodation heading
                // shares a row with the first such line that has a nonzero amount.
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.Standard)
                    {
                        // Income
                        col = 2;
                        // The type filter matches on the transaction's own CategoryID when it is
                        // set. It falls back to the product's ProductTypeID only when CategoryID
                        // is null. A transaction with a CategoryID therefore counts under that
                        // category even if its product belongs to another type. The same pattern
                        // recurs in every product-type filter below.
                        whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        // A line is written, and row advanced, only when the excl amount is
                        // nonzero. All three figures are still added to the section total. So a
                        // type whose tax equals its incl amount is hidden yet still changes the
                        // VAT and incl totals.
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            // Standard types put their name in column 2, so column 3 is skipped to
                            // keep the amount in column 4 like every other line.
                            col++;
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                // Each group label is written on the current row and shares it with the group's
                // first nonzero line. If a group has no nonzero line, its label sits alone and the
                // next label goes on the row directly below.
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Extras(excl POS) ");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        // Accommodation extras are active HotelExtras types. They are transferred
                        // from reservations that are neither conference nor conference-room
                        // bookings and were not posted through a POS tab. The name goes in column
                        // 3 and the amount in column 4.
                        col = 3;
                        // Accomm Extra's
                        whereStr = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + " And   R.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " )";
                        // ProductID 3 is excluded here because the Cancellation Fees lines select
                        // exactly that product, so those amounts are not counted twice within the
                        // section.
                        whereStr += " AND SdTransactions.ProductID<>" + 3;
                        whereStr += " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Swopped in POS");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;
                        // Swop in POS
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ")";
                        whereStr += " AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true);
                        whereStr += " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Levies
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Levies");
                col++;
                // Produces one levy figure for the section, with no type breakdown. The amount
                // lands in column 4 on the label's row, and no name is written in column 3.
                whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.LevyID is not null";
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // Gratuities
                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Gratuities");
                // Only expense type 26 is reported under Gratuities, in each of the four income
                // sections. The Expenses section later excludes that same ID.
                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    if (et.IsActive && et.ExpenseTypeID == 26)
                    {
                        col = 3;
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Cancellations
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Cancellation Fees");
                col++;

                // Cancellation fees are the ProductID 3 transactions on non-conference
                // reservations. They form a single line whose amount is in column 4.
                whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ProductID=" + 3;

                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // Writes the section total in column 4 from the excl running total. The tax and
                // incl sums are carried only into the report-wide totals.
                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total Accommodation");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));
                col = 1;
                // Folding the section into the report-wide totals and resetting the running totals
                // must happen before the next section's first query. Otherwise that section's
                // total would include this one.
                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // CONFERENCE
                row++;
                exlDoc.setCellValue(row, col++, "Conference");

                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    // Conference income lines come from active ConferenceRoom product types, using
                    // the same CategoryID-or-ProductTypeID rule and layout as the Accommodation
                    // income lines.
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.ConferenceRoom)
                    {
                        col = 2;
                        // Income
                        whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            col++;
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Extras(excl POS) ");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;
                        // Conference extras use the complement of the Accommodation extras filter:
                        // reservations flagged IsConference or IsConfRoom. Together the two extras
                        // groups cover every transferring reservation with both flags set.
                        whereStr = " AND SdTransactions.TransferedFrom_ReservationID in (select R.ReservationID from SdReservations R where (R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR R.IsConfRoom=" + DatabaseHandler.SQLBoolean(true) + " ))";
                        whereStr += " AND SdTransactions.ProductID<>" + 3;
                        whereStr += " AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Swopped in POS");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;

                        // Unlike the extras filter above, the conference swopped, levy, gratuity
                        // and cancellation filters test IsConference alone. A reservation that has
                        // only IsConfRoom set falls outside these four conference lines.
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ")";
                        whereStr += " AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true);
                        whereStr += " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Levies
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Levies");
                col++;
                // The subquery has no table alias, unlike the other filters, but it reads the same
                // SdReservations columns.
                whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select ReservationID from SdReservations where IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.LevyID is not null";
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // Gratuities
                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Gratuities");
                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    if (et.IsActive && et.ExpenseTypeID == 26)
                    {
                        col = 3;
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.PosTabID IS NULL AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Cancellations
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Cancellation Fees");
                col++;

                // Mirrors the Accommodation cancellation line, but for reservations with
                // IsConference true.
                whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND SdTransactions.ProductID=" + 3;

                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total Conferences");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));
                col = 1;
                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // OTHER -- Debtors/Casual
                row++;
                // Writes the Other heading in column 1 and the Debtors label in column 2 via col +
                // 1 without moving col. The loop then sets col to 3 itself.
                exlDoc.setCellValue(row, col, "Other");

                exlDoc.setCellValue(row, col + 1, "Debtors (excl POS Postings)");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;

                        // Debtor postings are transactions without a reservation but with an
                        // account, posted outside POS.
                        whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Casual Sales");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;

                        // Casual sales carry neither a reservation nor an account and were not
                        // posted through POS. This makes them disjoint from the Debtors lines
                        // above.
                        whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Levies
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Levies");
                col++;
                // Covers every non-POS levy without a reservation, whether or not an account is
                // set, so debtor and casual levies are combined into one figure.
                whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.LevyID is not null";
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // Gratuities
                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Gratuities");
                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    if (et.IsActive && et.ExpenseTypeID == 26)
                    {
                        col = 3;
                        // Like the levies above, this single filter does not split debtor from
                        // casual gratuities.
                        whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total Other");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));
                col = 1;
                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // The POS heading row is also the first row of its direct-sale lines. These lines
                // have no group label, so column 2 of that row stays empty.
                row++;

                // POS
                exlDoc.setCellValue(row, col++, "POS");
                // Blank
                col++;

                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;

                        // Direct POS sales are POS-tab transactions with neither a reservation nor
                        // an account.
                        whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "POS Posting to Reservations");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;

                        // The subquery already returns only existing reservation IDs, so the extra
                        // ReservationID is not null test does not narrow the match. ProductID 3 is
                        // excluded as in the extras lines.
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ")";
                        whereStr += " AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3;
                        // Because of the bracket placement, ConsumedIndicator = false applies only
                        // inside the CategoryID IS NOT NULL branch. A row matched through its
                        // product's ProductTypeID is counted whatever its ConsumedIndicator. The
                        // conference filter below has the same structure.
                        whereStr += " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "POS Posting to Conference");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;
                        // Same structure as the reservation postings line, restricted to
                        // reservations with IsConference true.
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ")";
                        whereStr += " AND SdTransactions.ReservationID is not null AND SdTransactions.ProductID<>" + 3;
                        whereStr += " AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ") AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "POS Posting to Accounts");
                foreach (SdhProductType pt in GarletorCache.ProductTypes)
                {
                    if (pt.IsActive && pt.ProductTypeType == ProductTypeTypes.HotelExtras)
                    {
                        col = 3;
                        // Account postings from POS need an account and no reservation. This
                        // mirrors the Other section's Debtors filter with PosTabID reversed.
                        whereStr = " AND SdTransactions.ReservationID is null AND SdTransactions.AccountID is not null AND SdTransactions.PosTabID IS NOT NULL AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + pt.ProductTypeID + ")) OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + pt.ProductTypeID + ")))";
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                // Levies
                row++;
                col = 2;
                exlDoc.setCellValue(row, col++, "Levies");
                col++;
                // Counts every POS-tab levy regardless of reservation or account, so it spans all
                // POS groups above in one figure.
                whereStr = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.LevyID is not null";
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // Gratuities
                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Gratuities");
                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    if (et.IsActive && et.ExpenseTypeID == 26)
                    {
                        col = 3;
                        // Like the POS levies, this includes gratuities on every POS-tab
                        // transaction regardless of reservation or account.
                        whereStr = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total POS");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));
                col = 1;
                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // TOTALS
                col = 4;
                row++;
                exlDoc.setRowFontBold(row);
                exlDoc.setRowFontSize(row, 8);
                exlDoc.setRowAlignment(row, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setCellValue(row, col++, "Total Excl");
                exlDoc.setCellValue(row, col++, "VAT");
                exlDoc.setCellValue(row, col++, "Total Incl");
                col = 1;
                row++;

                exlDoc.setRowFontBold(row);
                // At this point the total* values hold only the four income sections. Expenses and
                // payments are added to them afterwards.
                exlDoc.setCellValue(row, col++, "Total Income");
                col++;
                col++;
                exlDoc.setCellValue(row, col++, totalAmountExcl.ToString("0.00"));
                exlDoc.setCellValue(row, col++, totalTax.ToString("0.00"));
                exlDoc.setCellValue(row++, col++, totalAmountInc.ToString("0.00"));

                col = 1;
                // Row 1 was left empty at the start. It now receives the income total including
                // tax in column 2. That value is the income-only total, because it is written
                // before the expense and payment sections add to the totals.
                exlDoc.setRowFontBold(1);
                exlDoc.setCellValue(1, col++, "Income");
                exlDoc.setCellFormat(1, col, exlDoc.getCurrencyFormat());
                exlDoc.setCellValue(1, col, totalAmountInc.ToString("0.00"));

                // EXPENSES
                col = 1;
                totalAmountInc += rowTotalAmountInc;
                totalTax += rowTotalTax;
                totalAmountExcl += rowTotalAmountExcl;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;
                row++;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Expenses");
                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    // Expense types 26 and 6 are excluded here because the Gratuities and
                    // Commission Paid lines report them. IDs 12, 10, 11 and 7 are simply left out
                    // of this list. Each remaining active type gets one line when its excl amount
                    // is nonzero.
                    if (et.IsActive && et.ExpenseTypeID != 26 && et.ExpenseTypeID != 6 && et.ExpenseTypeID != 12 && et.ExpenseTypeID != 10 && et.ExpenseTypeID != 11 && et.ExpenseTypeID != 7)
                    {
                        col = 3;

                        whereStr = " AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }
                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total Expenses");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));

                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // Payments
                row++;
                col = 1;
                // The "Payments Received" label takes column 1 and the cursor moves to column 2,
                // where the first group label shares its row.
                exlDoc.setCellValue(row, col++, "Payments Received");

                // Deposits
                exlDoc.setCellValue(row, col, "Deposit Accommodation");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // The DATEADD/DATEDIFF pair truncates DateEffective to midnight of its
                        // day. A payment counts as a deposit when that day falls after BankDate.
                        // For example, a payment effective in the afternoon of one day, with a
                        // BankDate on the previous day, is a deposit.
                        whereStr = " AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Deposit Conference");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // Conference deposits match on Conf_ReservationID. The Conference payments
                        // line further down matches on ReservationID.
                        whereStr = " AND SdTransactions.Conf_ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) > SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Accommodation");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // This is the complementary day test: day of DateEffective on or before
                        // BankDate. Payments with a BankDate therefore fall in either Deposit
                        // Accommodation or Accommodation. This line also requires no POS tab,
                        // which the deposit line does not.
                        whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(false) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Conference");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // As in the accommodation test and the deposit test above, DateEffective is
                        // compared by its day alone.
                        whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID in (select R.ReservationID from SdReservations R where R.IsConference=" + DatabaseHandler.SQLBoolean(true) + ") AND DATEADD(dd, 0, DATEDIFF(dd, 0, SdTransactions.DateEffective)) <= SdTransactions.BankDate AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Debtors");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // Debtor payments are non-POS payments of the given type with an account
                        // and no reservation.
                        whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is not null AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Casual Sales");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // Casual payments have neither reservation nor account. This makes them
                        // disjoint from the Debtors payments for the same type.
                        whereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID is null and SdTransactions.AccountID is null AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "POS Payments");
                foreach (GarletorPaymentType pt in GarletorCache.PaymentTypes)
                {
                    if (pt.IsActive)
                    {
                        col = 3;

                        // POS payments are split only by payment type. They may carry a
                        // reservation or an account.
                        whereStr = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.PaymentTypeID = " + pt.PaymentTypeID;
                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, pt.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                // Shown, like every group line, as Amount minus Tax1 to Tax5 from getTaxAmount.
                exlDoc.setCellValue(row, col++, "Total Payments");
                col++;
                col++;
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));

                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // PAYMENTS MADE
                row++;
                col = 1;
                exlDoc.setCellValue(row, col++, "Payments Made");

                // REFUNDS
                exlDoc.setCellValue(row, col, "Refund");

                foreach (GarletorExpenseType et in GarletorCache.ExpenseTypes)
                {
                    // Which expense types count as refunds depends only on their ShowAsRefund
                    // flag, not on their ID.
                    if (et.IsActive && et.ShowAsRefund)
                    {
                        col = 3;
                        whereStr = " AND SdTransactions.ExpenseTypeID=" + et.ExpenseTypeID;

                        getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                        if (amountStru.ExclTax != 0)
                        {
                            exlDoc.setCellValue(row, col++, et.Name);
                            exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                        }
                        rowTotalAmountExcl += amountStru.ExclTax;
                        rowTotalTax += amountStru.Tax;
                        rowTotalAmountInc += amountStru.InclTax;
                    }
                }

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Commission Paid");
                col = 3;

                // This single figure sums every transaction with expense type 6, with no active
                // check on the type.
                whereStr = " AND SdTransactions.ExpenseTypeID=" + 6;
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    // The amount is written to column 4 only when it is nonzero. Column 3 is left
                    // blank because the line has no type name.
                    col++;
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                row++;
                col = 2;
                exlDoc.setCellValue(row, col, "Payouts (Suppliers)");
                col = 3;
                // Payouts are every transaction with payment type 20. In date mode with pPayByEff
                // false they are filtered by BankDate, like any other payment.
                whereStr = " AND SdTransactions.PaymentTypeID=" + 20;
                getTaxAmount(pReconID, pPayByEff, pStart, pEnd, whereStr, out amountStru.ExclTax, out amountStru.Tax, out amountStru.InclTax);
                if (amountStru.ExclTax != 0)
                {
                    col++;
                    exlDoc.setCellValue(row++, col++, amountStru.ExclTax.ToString("0.00"));
                }
                rowTotalAmountExcl += amountStru.ExclTax;
                rowTotalTax += amountStru.Tax;
                rowTotalAmountInc += amountStru.InclTax;

                // TOTALS
                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                exlDoc.setCellValue(row, col++, "Total Payments Made");
                col++;
                col++;
                // The second row++ leaves a blank row before the closing header.
                exlDoc.setCellValue(row++, col++, rowTotalAmountExcl.ToString("0.00"));
                row++;

                totalAmountExcl += rowTotalAmountExcl;
                totalTax += rowTotalTax;
                totalAmountInc += rowTotalAmountInc;
                rowTotalAmountInc = rowTotalTax = rowTotalAmountExcl = 0;

                // TOTALS
                col = 4;
                // Repeats the three-column header so the Daily Total and Grand Total rows below
                // line up under it.
                exlDoc.setRowFontBold(row);
                exlDoc.setRowFontSize(row, 8);
                exlDoc.setRowAlignment(row, System.Windows.Forms.HorizontalAlignment.Right);
                exlDoc.setCellValue(row, col++, "Total Excl");
                exlDoc.setCellValue(row, col++, "VAT");
                exlDoc.setCellValue(row++, col++, "Total Incl");

                col = 1;
                exlDoc.setRowFontBold(row);

                // The Daily Total adds the signed sums of all seven sections, as stored in
                // SdTransactions, on top of the Total Income figures shown earlier.
                exlDoc.setCellValue(row, col++, "Daily Total");
                col++;
                col++;
                exlDoc.setCellValue(row, col++, totalAmountExcl.ToString("0.00"));
                exlDoc.setCellValue(row, col++, totalTax.ToString("0.00"));
                exlDoc.setCellValue(row++, col++, totalAmountInc.ToString("0.00"));

                row++;
                col = 1;
                exlDoc.setRowFontBold(row);
                // The opening balance is added to the excl and incl columns but not to VAT. For
                // example, excl 1000, VAT 150, incl 1150 and an opening balance of 200 give 1200,
                // 150 and 1350.
                exlDoc.setCellValue(row, col++, "Grand Total");
                col++;
                col++;
                exlDoc.setCellValue(row, col++, (totalAmountExcl + openingBalance).ToString("0.00"));
                exlDoc.setCellValue(row, col++, totalTax.ToString("0.00"));
                exlDoc.setCellValue(row++, col++, (totalAmountInc + openingBalance).ToString("0.00"));

                
                // The sheet and the heading lines in paramList are converted into the returned
                // Report. The current time is passed for both date arguments.
                return ReportConverter.Converter.ConvertFromExcel(exlDoc, "Manage by Department", paramList, DateTime.Now, DateTime.Now);

            }
            catch (Exception ex)
            {
                // Any failure reaches the caller as a plain Exception with the same message and
                // the original exception as InnerException.
                throw new Exception(ex.Message, ex);
            }

        }
        /// <summary>
        /// Returns a single set of sums for one filter. In reconciliation mode they cover
        /// transactions posted or reversed in that reconciliation. In date mode they cover
        /// uncancelled transactions in the range. amountInc is SUM(Amount), tax is the sum of the
        /// five tax columns, and amountExcl is their difference.
        /// </summary>
        private static void getTaxAmount(int pReconID, Boolean pPayByEff, DateTime pStartDate, DateTime pEndDate, String pWhereStr, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            String sql;

            // Moves the end to the last second of its day, so any end time on a given day becomes
            // 23:59:59 on that day and the whole day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1); ;
            // All three outs are set before the query runs, so if the query returns no row they
            // stay zero.
            amountExcl = tax = amountInc = 0;

            try
            {
                // In reconciliation mode the row set is chosen only by SalesReconID and
                // Reversed_SalesReconID. The date parameters are still sent but the SQL does not
                // use them.
                if (pReconID > 0)
                {
                    // A row posted in this reconciliation counts positive. A row matched only
                    // through Reversed_SalesReconID counts negative. For example, 100 posted
                    // earlier and reversed in this reconciliation contributes -100. A row whose
                    // SalesReconID matches counts positive even if it was also reversed here.
                    sql = "SELECT SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Amount ELSE (SdTransactions.Amount * -1) END),SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Tax1 ELSE (SdTransactions.Tax1 * -1) END),SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Tax2 ELSE (SdTransactions.Tax2 * -1) END),SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Tax3 ELSE (SdTransactions.Tax3 * -1) END),SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Tax4 ELSE (SdTransactions.Tax4 * -1) END),SUM(CASE WHEN SdTransactions.SalesReconID = " + pReconID + " THEN SdTransactions.Tax5 ELSE (SdTransactions.Tax5 * -1) END) " +
                           "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID " +
                           "WHERE (SdTransactions.SalesReconID = " + pReconID + " OR SdTransactions.Reversed_SalesReconID = " + pReconID + ")";
                }
                else
                {
                    // Date mode needs no GROUP BY: an aggregate without one returns a single row.
                    sql = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5) " +
                          "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID " +
                          "WHERE ";
                    if (pPayByEff)
                    {
                        // With pPayByEff set, every transaction, payment or not, is filtered by
                        // DateEffective within the inclusive range from start midnight to 23:59:59
                        // on the end day.
                        sql += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                    }
                    else
                    {
                        // Otherwise only non-payments (PaymentTypeID null) use DateEffective.
                        // Payments use BankDate, whose upper bound is strict (< @EndDate).
                        sql += " ((SdTransactions.PaymentTypeID is null and SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate)";
                        sql += " OR (SdTransactions.PaymentTypeID is not null and BankDate >= @StartDate and BankDate < @EndDate))";
                    }
                    // Date mode skips transactions that have a Cancel_TransactionID.
                    // Reconciliation mode has no such filter and relies on the reversal sign
                    // instead.
                    sql += " AND SdTransactions.Cancel_TransactionID IS NULL";
                }
                // The caller's filter is appended directly after the date or reconciliation
                // condition. Every whereStr therefore has to begin with " AND", or the SQL will
                // not parse. It may refer to GarletorProducts because that table is always
                // left-joined.
                sql += pWhereStr;

                List<DBParam> paramList = new List<DBParam>();
                DBParam dbParam = new DBParam();

                dbParam = new DBParam();
                dbParam.Name = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                // The start is cut to midnight, so a start with a time part still includes the
                // whole first day.
                dbParam.Value = pStartDate.Date;
                paramList.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pEndDate;
                paramList.Add(dbParam);

                // The date values go in as DateTime parameters. The filter fragments are built by
                // string concatenation in ManageByDept.
                DataSet ds = HelperClass.GetDataSet(sql, paramList);
                DataTable returnValue = HelperClass.GetDataSetTable(ds);
                // There is at most one row, so each output ends up holding that row's converted
                // sums.
                foreach (DataRow dr in returnValue.Rows)
                {
                    amountInc = SBase.Utils.SQLObjectGetDecimal(dr[0]);
                    tax = SBase.Utils.SQLObjectGetDecimal(dr[1]);
                    tax += SBase.Utils.SQLObjectGetDecimal(dr[2]);
                    tax += SBase.Utils.SQLObjectGetDecimal(dr[3]);
                    tax += SBase.Utils.SQLObjectGetDecimal(dr[4]);
                    tax += SBase.Utils.SQLObjectGetDecimal(dr[5]);
                    // Tax is taken from the stored tax columns, not from a rate. For example,
                    // Amount 115 with Tax1 15 and the other taxes 0 gives an excl amount of 100.
                    amountExcl = amountInc - tax;
                }

            }
            catch (Exception ex2)
            {
                // Wraps the failure in a plain Exception with the original as InnerException.
                // ManageByDept wraps it once more.
                throw new Exception(ex2.Message, ex2);
            }
        }
    }
}
