/*
 * Lets the ClosedXML wrapper offer charts. CreateChart only records each request, with the name of
 * the sheet that is active at that moment. writeCharts later reopens the saved workbook stream
 * with the Open XML SDK and adds the charts. For each sheet that has charts, it adds one drawings
 * part and links it from the worksheet. Each chart gets its own chart part and an absolute anchor
 * in the drawing. Chart XML is built from cell references, so the plotted data is whatever sits in
 * those cells when the file is opened.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using S = DocumentFormat.OpenXml.Spreadsheet;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace TorteBex
{
    /// <summary>
    /// Charts of the wrapper. ClosedXML writes no charts, so they are kept until the workbook is
    /// saved and then written into its package with the Open XML SDK.
    /// </summary>
    public partial class ClosedXML
    {
        public enum ChartTypes
        {
            /// <summary>
            /// Stacked lines, each a share of 100%.
            /// </summary>
            xlLineStacked100
        }

        /// <summary>
        /// One recorded chart request. Row numbers are held as strings because they are pasted into
        /// formulas, and FirstRow is also parsed to find the series name cell.
        /// </summary>
        private class Chart
        {
            public string Sheet;
            public int Left, Top, Width, Height;
            public string FirstRow, LastRow, CategoryCol, Title;
            public string[] SeriesCols;
        }

        /// <summary>
        /// Open XML measures positions in EMUs; 914400 per inch over 72 points per inch gives 12700
        /// per point.
        /// </summary>
        private const long EMU_PER_POINT = 12700;
        private readonly List<Chart> mCharts = new List<Chart>();

        /// <summary>
        /// A chart on the active sheet, placed and sized in points, of two series columns over the
        /// category column, from pFirstRow to pLastRow; a series is named by the cell above its
        /// first row.
        /// </summary>
        public void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, string pFirstRow, string pLastRow, string pCategoryCol, string pSeriesCol1, string pSeriesCol2, string pTitle, ChartTypes pChartType)
        {
            // The sheet name is taken now, so a chart stays on the sheet that was active at this
            // call even if another sheet is made active later.
            mCharts.Add(new Chart
            {
                Sheet = mSheet.Name, Left = pLeft, Top = pTop, Width = pWidth, Height = pHeight,
                FirstRow = pFirstRow, LastRow = pLastRow, CategoryCol = pCategoryCol, Title = pTitle,
                SeriesCols = new[] { pSeriesCol1, pSeriesCol2 }
            });
        }

        /// <summary>
        /// The stream must already hold the saved workbook and must be readable, writable and
        /// seekable; with no charts the stream is left untouched.
        /// </summary>
        private void writeCharts(Stream pStream)
        {
            if (mCharts.Count == 0)
            {
                return;
            }
            pStream.Position = 0;
            // The package is opened for editing, and disposing it at the end of the block writes
            // the changes back into the same stream.
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(pStream, true))
            {
                WorkbookPart workbookPart = document.WorkbookPart;
                // Charts are grouped so that each sheet gets a single drawings part holding all of
                // its charts.
                foreach (IGrouping<string, Chart> sheetCharts in mCharts.GroupBy(c => c.Sheet))
                {
                    // First throws when no sheet has the recorded name, for example if the sheet
                    // was renamed after the chart was recorded.
                    S.Sheet sheet = workbookPart.Workbook.Descendants<S.Sheet>().First(s => s.Name == sheetCharts.Key);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    DrawingsPart drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                    drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing();
                    // The drawing goes after the page settings, where the schema puts it.
                    S.Drawing drawing = new S.Drawing { Id = worksheetPart.GetIdOfPart(drawingsPart) };
                    // The elements the schema places after drawing are legacyDrawing, tableParts
                    // and extLst; when the sheet has none of them, the drawing goes at the end.
                    OpenXmlElement before = worksheetPart.Worksheet.Elements().FirstOrDefault(e => e is S.LegacyDrawing || e is S.TableParts || e is S.WorksheetExtensionList);
                    if (before == null)
                    {
                        worksheetPart.Worksheet.Append(drawing);
                    }
                    else
                    {
                        worksheetPart.Worksheet.InsertBefore(drawing, before);
                    }

                    // The counter restarts for each sheet, so the charts on a sheet are named
                    // Chart 1, Chart 2 and so on, with drawing ids 2, 3 and so on.
                    uint id = 1;
                    foreach (Chart chart in sheetCharts)
                    {
                        ChartPart chartPart = drawingsPart.AddNewPart<ChartPart>();
                        chartPart.ChartSpace = chartSpace(chart);
                        drawingsPart.WorksheetDrawing.Append(anchor(chart, drawingsPart.GetIdOfPart(chartPart), id++));
                    }
                }
            }
        }

        /// <summary>
        /// Positions the chart in points converted to EMUs; a chart at Left 10 and Width 300 starts
        /// at 127000 and is 3810000 EMUs wide. The graphic frame only points to the chart part
        /// through its relationship id.
        /// </summary>
        private static Xdr.AbsoluteAnchor anchor(Chart pChart, string pChartPartID, uint pID)
        {
            return new Xdr.AbsoluteAnchor(
                new Xdr.Position { X = pChart.Left * EMU_PER_POINT, Y = pChart.Top * EMU_PER_POINT },
                new Xdr.Extent { Cx = pChart.Width * EMU_PER_POINT, Cy = pChart.Height * EMU_PER_POINT },
                new Xdr.GraphicFrame(
                    new Xdr.NonVisualGraphicFrameProperties(
                        new Xdr.NonVisualDrawingProperties { Id = pID + 1, Name = "Chart " + pID },
                        new Xdr.NonVisualGraphicFrameDrawingProperties()),
                    new Xdr.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                    new A.Graphic(new A.GraphicData(new C.ChartReference { Id = pChartPartID }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" }))
                { Macro = "" },
                new Xdr.ClientData());
        }

        private static C.ChartSpace chartSpace(Chart pChart)
        {
            // Quotes the sheet name and doubles any apostrophe, so O'Neil becomes 'O''Neil'!.
            string sheet = "'" + pChart.Sheet.Replace("'", "''") + "'!";
            // With category column A and rows 5 to 9, this gives 'Sheet'!$A$5:$A$9.
            string categories = sheet + "$" + pChart.CategoryCol + "$" + pChart.FirstRow + ":$" + pChart.CategoryCol + "$" + pChart.LastRow;
            // xlLineStacked100, the only chart type, is a line chart stacked to 100%.
            C.LineChart lineChart = new C.LineChart(new C.Grouping { Val = C.GroupingValues.PercentStacked }, new C.VaryColors { Val = false });
            // One series per recorded column. Index and order follow the position in SeriesCols,
            // so the first column is series 0.
            for (int i = 0; i < pChart.SeriesCols.Length; i++)
            {
                string col = "$" + pChart.SeriesCols[i] + "$";
                lineChart.Append(new C.LineChartSeries(
                    new C.Index { Val = (uint)i },
                    new C.Order { Val = (uint)i },
                    new C.SeriesText(new C.StringReference(new C.Formula(sheet + col + (int.Parse(pChart.FirstRow) - 1)))),
                    new C.Marker(new C.Symbol { Val = C.MarkerStyleValues.None }),
                    new C.CategoryAxisData(new C.StringReference(new C.Formula(categories))),
                    new C.Values(new C.NumberReference(new C.Formula(sheet + col + pChart.FirstRow + ":" + col + pChart.LastRow))),
                    new C.Smooth { Val = false }));
            }
            // Axis ids 1 and 2 tie the line chart to the category and value axes declared below,
            // each of which names the other as its crossing axis.
            lineChart.Append(new C.ShowMarker { Val = true }, new C.AxisId { Val = 1 }, new C.AxisId { Val = 2 });

            C.PlotArea plotArea = new C.PlotArea(
                new C.Layout(),
                lineChart,
                new C.CategoryAxis(
                    new C.AxisId { Val = 1 },
                    new C.Scaling(new C.Orientation { Val = C.OrientationValues.MinMax }),
                    new C.Delete { Val = false },
                    new C.AxisPosition { Val = C.AxisPositionValues.Bottom },
                    new C.CrossingAxis { Val = 2 }),
                new C.ValueAxis(
                    new C.AxisId { Val = 2 },
                    new C.Scaling(new C.Orientation { Val = C.OrientationValues.MinMax }),
                    new C.Delete { Val = false },
                    new C.AxisPosition { Val = C.AxisPositionValues.Left },
                    new C.MajorGridlines(),
                    new C.NumberingFormat { FormatCode = "0%", SourceLinked = false },
                    new C.CrossingAxis { Val = 1 }));

            C.Title title = new C.Title(
                new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph(new A.Run(new A.Text(pChart.Title))))),
                new C.Overlay { Val = false });

            return new C.ChartSpace(new C.Chart(
                title,
                new C.AutoTitleDeleted { Val = false },
                plotArea,
                new C.Legend(new C.LegendPosition { Val = C.LegendPositionValues.Bottom }, new C.Overlay { Val = false }),
                // Series columns may be hidden (OccupancyGraph hides the available rooms), and
                // are plotted all the same.
                new C.PlotVisibleOnly { Val = false }));
        }
    }
}
