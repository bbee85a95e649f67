/*
 * Static entry points for report conversion. Each one builds a converter object that does all its
 * work in its constructor, then returns that object's output. Reports and GL code data become
 * Excel bytes through ToExcelReport, reports become PDF bytes through PdfReport, and a workbook
 * view becomes a Report through FromExcelReport.
 */
using ClosedXML.Excel;
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Text;

namespace TorteBex.ReportConverter
{
    public class Converter
    {
        public static byte[] ConvertToExcel(Report pReport)
        {
            ToExcelReport convertedReport = new ToExcelReport(pReport);
            return convertedReport.GetBytes();
        }

        public static byte[] ExportGLCodesToExcel(GarletorGLCodesWeb pData)
        {
            ToExcelReport convertedReport = new ToExcelReport(pData);
            return convertedReport.GetBytes();
        }

        public static byte[] ConvertToPDF(Report pReport)
        {
            PdfReport convertedReport = new PdfReport(pReport);
            return convertedReport.GetBytes();
        }

        public static Report ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            // Passes an empty sub-header list and leaves the generated-for flag at its default of
            // false.
            FromExcelReport convertedReport = new FromExcelReport(pExcelView, pHeader, new List<string>(), pDescriptions, pStartDate, pEndDate);
            return convertedReport.GetReportViewer();
        }

        public static Report ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate, bool pExcludeGeneratedForText = false)
        {
            FromExcelReport convertedReport = new FromExcelReport(pExcelView, pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate, pExcludeGeneratedForText);
            return convertedReport.GetReportViewer();
        }
    }
}
