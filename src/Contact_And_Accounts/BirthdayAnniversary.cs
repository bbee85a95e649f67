/*
 * Builds a spreadsheet-backed report listing contacts whose birthdays or anniversaries fall in a
 * chosen period. The report method lays out a bold header row for each section that is switched
 * on, then calls a loader that queries contacts and writes one row per match under that header.
 * The loaders share the sheet and the row cursor, so each section continues from where the
 * previous one stopped. The page orientation is set last, and the sheet is then handed to the
 * converter with the description lines and the period.
 */
using ClosedXML.Excel;
using GarletorUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using TorteBex.ReportConverter;
using SBase;

namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// Instance state is reset at the start of every report call, so calls on one instance must not
    /// run at the same time.
    /// </summary>
    public class BirthdayAnniversary
    {

        /// <summary>
        /// Row cursor holding the last row written; it is zero before the first header, and every
        /// header and data row increments it before writing.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Column cursor used only while writing header cells; the loaders write to fixed columns 1
        /// to 4.
        /// </summary>
        private int mCol;
        private ClosedXML mExcelView;
        /// <summary>
        /// Lines describing the report, passed to the converter with the sheet.
        /// </summary>
        private List<string> description = new List<string>();

        //*******************************************************************************
        public Report BirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
        {

            // A fresh sheet is made per call, and the row cursor and description start again, so
            // a second call on the same instance gives the same report.
            mExcelView = new ClosedXML("Birthdays & Anniversaries Report");
            mRow = 0;
            description.Clear();

            description.Add("Birthdays & Anniversaries");
            description.Add("This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period.");
            description.Add("Only those Birthdays & Anniversaries that have been entered into the system will appear on the list.");
            description.Add("The option is given for the report to only show Birthdays, only show Anniversaries or to show both.");

            // With both sections on, birthdays come first: header on row 1, data from row 2, and
            // the anniversary header after two blank rows.
            if (pBirthday == true)
            {
                mRow++;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);
                // Width, format and alignment calls take only a column number, so both sections
                // share one set of column settings.
                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(2, 10);
                // Column 2 holds the date in both sections and is formatted as day/month/year.
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Birth date");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Age");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;
                // Birthday rows go directly under this header, because the loader increments the
                // same row cursor.
                loadBirthdays(pStartDate, pEndDate);
                // Two increments leave two empty rows: after a last data row r, the cursor reaches
                // r+2, and the anniversary header goes on r+3.
                mRow++;
                mRow++;
            }

            // If birthdays are off, the cursor is still 0 here, so the anniversary header lands on
            // row 1.
            if (pAnniversary == true)
            {
                mRow++;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(1, 14);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "First Name");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(2, 17);
                mExcelView.setColFormat(2, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Anniversary Date");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Years");
                mCol++;
                mExcelView.setRowFontSize(mRow, 10);
                mExcelView.setColWidth(4, 20);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Email Address");
                mCol++;
                loadAnniversaries(pStartDate, pEndDate);
            }

            // Only the value 1 gives portrait; every other value, including 0 or negatives, gives
            // landscape.
            if (pSelectedViewOption == 1)// Portrait
            {
                mExcelView.setPageOrientation(false);
            }
            else // Landscape
            {
                
                mExcelView.setPageOrientation(true);
            }


            // The period shown on the converted report is the chosen start and end dates.
            return Converter.ConvertFromExcel(mExcelView, "Birthdays & Anniversaries", description,pStartDate,pEndDate);
        }

        //*******************************************************************************

		private void loadBirthdays(DateTime pStartDate, DateTime pEndDate)
		{
			// Any failure in the query or while writing is rethrown with a fixed message, and the
			// original exception is kept as the inner one.
			try
			{
                // Matching is by month and day only (month * 100 + day), so the year of birth is
                // ignored and leap years shift nothing. A period that wraps the year end (for
                // example 20 Dec to 5 Jan) matches days from the start on OR up to the end.
                int lStartDay = pStartDate.Month * 100 + pStartDate.Day, lEndDay = pEndDate.Month * 100 + pEndDate.Day;
                // Only the word OR or AND is built into the text; both bounds go in as parameters.
                // For 1 Mar to 31 Mar the keys are 301 and 331, which gives AND. A start and end
                // on the same day, such as 315 and 315, matches only that day.
                string query = "SELECT Firstname,Lastname,Birthdate,EmailAddress FROM " + GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + " WHERE Birthdate IS NOT NULL AND (MONTH(Birthdate) * 100 + DAY(Birthdate) >= @Start " + (lStartDay > lEndDay ? "OR" : "AND") + " MONTH(Birthdate) * 100 + DAY(Birthdate) <= @End)";

                // Parameter names must match the @Start and @End placeholders in the query text.
                List<DBParam> param = new List<DBParam>();
                DBParam a = new DBParam();
                a.Name = "@Start";
                a.DBType = DbType.Int32;
                a.Value = lStartDay;

                param.Add(a);

                a = new DBParam();
                a.Name = "@End";
                a.DBType = DbType.Int32;
                a.Value = lEndDay;

                param.Add(a);

                // Rows come back in whatever order the database returns them, because the query
                // has no ORDER BY.
                DataTable results = HelperClass.GetDataSetTable(HelperClass.GetDataSet(query, param));

                mExcelView.setColFormat(2, "dd/MM/yyyy");

                foreach (DataRow dr in results.Rows)
                {
                    // Each contact gets the next row, so the first match sits directly under the
                    // header.
                    mRow++;

                    // Column 1 joins first and last name with one space.
                    mExcelView.setCellValue(mRow, 1, Utils.SQLObjectGetString(dr[0])
                    + " " + Utils.SQLObjectGetString(dr[1]));

                    // Written as dd/MM/yyyy text, as in the anniversary block.
                    mExcelView.setCellValue(mRow, 2, Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"));

                    // Age is the year the report runs minus the birth year, from calendar years
                    // only. Someone born 15 Nov 1990 shows 34 throughout 2024, whether or not the
                    // birthday has passed.
                    mExcelView.setCellValue(mRow, 3, (DateTime.Now.Year - Utils.SQLObjectGetDateTime(dr[2]).Year));
                    mExcelView.setCellValue(mRow, 4, Utils.SQLObjectGetString(dr[3]));
                }
            }
			catch (Exception ex)
			{
				// The rethrown exception stops the whole report, so no sheet is converted.
				throw new Exception("Could not load the Birthdays", ex);
			}
		}

        //*******************************************************************************
  
        private void loadAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Uses the same month-and-day key as the birthday loader, including the OR for a
                // period that wraps the year end.
                int lStartDay = pStartDate.Month * 100 + pStartDate.Day, lEndDay = pEndDate.Month * 100 + pEndDate.Day;
                // Same query shape as the birthday loader, but on the anniversary date column.
                string query = "SELECT Firstname,Lastname,AnniversaryDate,EmailAddress FROM " + GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + " WHERE AnniversaryDate IS NOT NULL AND (MONTH(AnniversaryDate) * 100 + DAY(AnniversaryDate) >= @Start " + (lStartDay > lEndDay ? "OR" : "AND") + " MONTH(AnniversaryDate) * 100 + DAY(AnniversaryDate) <= @End)";

                List<DBParam> param = new List<DBParam>();
                DBParam a = new DBParam();
                a.Name = "@Start";
                a.DBType = DbType.Int32;
                a.Value = lStartDay;

                param.Add(a);

                a = new DBParam();
                a.Name = "@End";
                a.DBType = DbType.Int32;
                a.Value = lEndDay;

                param.Add(a);
                DataTable results = HelperClass.GetDataSetTable(HelperClass.GetDataSet(query, param));

                // Unlike the birthday loader, this one does not set the column 2 format again. It
                // relies on the header block, which already set it.
                foreach (DataRow dr in results.Rows)
                {
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, Utils.SQLObjectGetString(dr[0])
                    + " " + Utils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellValue(mRow, 2, Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"));
                    // Years is the running year minus the anniversary year, so a 10 Jun 2014
                    // anniversary shows 10 throughout 2024.
                    mExcelView.setCellValue(mRow, 3, (DateTime.Now.Year - Utils.SQLObjectGetDateTime(dr[2]).Year));
                    mExcelView.setCellValue(mRow, 4, Utils.SQLObjectGetString(dr[3]));
                }				

				
            }
            catch (Exception ex)
            {
                // Wraps the failure the same way as the birthday loader, with its own message.
                throw new Exception("Could not load the Anniversaries", ex);
            }
        }
        //*******************************************************************************
    }
}
