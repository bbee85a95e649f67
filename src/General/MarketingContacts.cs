/*
 * Builds a spreadsheet of marketing contacts and returns it as bytes. The constructor does all the
 * work. It writes a bold header row, then one row per contact, using mCol and mRow as a cursor
 * over the sheet, and finally sizes the columns. getString puts "n/a" in place of null or empty
 * values, and GetBytes returns the finished sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GarletorUtils.Classes;
using GarletorUtils.Structs;
using GarletorUtils.Enums;


namespace TorteBex.General
{
    public class MarketingContacts
    {
        public ClosedXML mExcelView;
        /// <summary>
        /// Cursor columns and rows are 1-based. mCol is post-incremented after each write, so the
        /// next value lands one column to the right.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        public MarketingContacts(List<MarketingContact> pMarketingContacts)
        {
            this.mExcelView = new ClosedXML("Marketing");
            this.mCol = 1;
            this.mRow = 1;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Title");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Firstname");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Lastname");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Email");
            // mCol is 5 here, because writing Email moved it from 4, so the text format goes to
            // the Mobile column, not Email.
            this.mExcelView.setColFormatText(this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Mobile");
            // mCol is now 6, so the centering applies to the Visits column.
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Center);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Visits");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Nationality");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Province");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "City/Town");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Code");
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setRowFontSize(this.mRow, 10);
            this.mRow++;

            foreach (MarketingContact _Contact in pMarketingContacts)
            {
                // Each contact restarts at column 1 so its values sit under the headers above. The
                // write order below must match the header order.
                this.mCol = 1;
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.TitleName));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.FirstName));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.LastName));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.EmailAddress));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.CellNumber));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.NumberOfVisits.ToString()));

                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.AddressCountryName));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.AddressPostalProv));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.AddressPostalCity));
                this.mExcelView.setCellValue(this.mRow, this.mCol++, this.getString(_Contact.AddressPostalCode));

                this.mRow++;
            }
            // This runs after every row is written, so the widths fit the data as well as the
            // headers.
            this.mExcelView.adjustToContents();
        }

        /// <summary>
        /// Returns "n/a" for null or empty input so no cell is left blank. Any other string comes
        /// back unchanged.
        /// </summary>
        private string getString(string pString)
        {
            if (String.IsNullOrEmpty(pString))
            {
                pString = "n/a";
            }
            return pString;
        }

        /// <summary>
        /// Each call asks mExcelView afresh for the bytes of the sheet built in the constructor.
        /// </summary>
        public byte[] GetBytes()
        {
            return this.mExcelView.GetAsStreamBytes();
        }


    }
}
