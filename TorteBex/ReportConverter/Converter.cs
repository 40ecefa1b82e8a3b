using System;
using System.Collections.Generic;
using System.Globalization;
using ClosedXML.Excel;
using ExcelNumberFormat;

namespace TorteBex.ReportConverter
{
    /// <summary>
    /// each column of a section has the width and number format of its whole sheet column; the text
    /// and font come from that column's cell in the header row.
    /// </summary>
    public static class Converter
    {
        // each column-header row starts a section and gives its columns; the other rows that hold a value are the rows of the section above them
        public static Report ConvertFromExcel(ExcelView pExcel, string pTitle, List<string> pSelectionCriteria, DateTime pStartDate, DateTime pEndDate)
        {
            IXLWorksheet lSheet = pExcel.Worksheet;
            ReportBuilder lBuilder = new ReportBuilder();
            Report lReport = new Report(pTitle, pSelectionCriteria, new List<string>(), pStartDate, pEndDate, lSheet.PageSetup.PageOrientation == XLPageOrientation.Landscape);
            // an empty sheet has no used row or column, so both stay 0, the loop never runs and
            // the report gets no section.
            int lLastRow = lSheet.LastRowUsed() == null ? 0 : lSheet.LastRowUsed().RowNumber();
            int lLastCol = lSheet.LastColumnUsed() == null ? 0 : lSheet.LastColumnUsed().ColumnNumber();
            // this first section takes the rows above the first column-header row, and it has no
            // columns.
            Report.Section lSection = lBuilder.NewSection();
            for (int lRow = 1; lRow <= lLastRow; lRow++)
            {
                // a header row starts a section even when all its cells are empty, because this
                // test comes before the empty-row test.
                if (pExcel.ColumnHeaderRows.Contains(lRow))
                {
                    // the section so far is closed before the header opens the next one;
                    // addSection drops it if it holds nothing, as when row 1 is a header.
                    addSection(lReport, lSection);
                    lSection = lBuilder.NewSection();
                    for (int lCol = 1; lCol <= lLastCol; lCol++)
                    {
                        IXLCell lCell = lSheet.Cell(lRow, lCol);
                        IXLColumn lColumn = lSheet.Column(lCol);
                        // the width and font size are cut to whole numbers, so a width of 8.43
                        // gives 8.
                        lSection.Columns.Add(lBuilder.NewColumn(lCell.GetString(), true, lCell.Style.Font.Bold, lColumn.Style.NumberFormat.Format, "", (int)lColumn.Width, (int)lCell.Style.Font.FontSize, 0, 0,
                            toAlignment(lColumn.Style.Alignment.Horizontal)));
                    }
                }
                else if (!lSheet.Row(lRow).IsEmpty())
                {
                    IXLRow lSheetRow = lSheet.Row(lRow);
                    Report.Row lReportRow = lBuilder.NewRow(-1, Report.EntityTypeEnum.None, lSheetRow.Style.Font.Bold, lSheetRow.Style.Font.Italic, "", "", (int)lSheetRow.Style.Font.FontSize, 0);
                    for (int lCol = 1; lCol <= lLastCol; lCol++)
                    {
                        IXLCell lCell = lSheet.Cell(lRow, lCol);
                        lReportRow.Cells.Add(lBuilder.NewCell(cellText(lCell), -1, Report.EntityTypeEnum.None, lCell.Style.Font.Bold, lCell.Style.Font.Italic, "", "", (int)lCell.Style.Font.FontSize, 0,
                            toAlignment(lCell.Style.Alignment.Horizontal), lCell.Style.NumberFormat.Format));
                    }
                    lSection.Rows.Add(lReportRow);
                }
            }
            // the section after the last header row is only added here.
            addSection(lReport, lSection);
            return lReport;
        }

        private static void addSection(Report pReport, Report.Section pSection)
        {
            if (pSection.Columns.Count > 0 || pSection.Rows.Count > 0)
            {
                pReport.AddSection(pSection);
            }
        }

        private static string cellText(IXLCell pCell)
        {
            // cells that are neither numbers nor dates are taken as GetString gives them, with no
            // number format applied.
            if (pCell.DataType != XLDataType.Number && pCell.DataType != XLDataType.DateTime)
            {
                return pCell.GetString();
            }
            string lFormat = pCell.Style.NumberFormat.Format;
            // a cell with no format is shown in Excel's General format; the culture is the
            // machine's, so 1234.5 can come out as 1234,5.
            return new NumberFormat(string.IsNullOrEmpty(lFormat) ? "General" : lFormat).Format(pCell.Value, CultureInfo.CurrentCulture);
        }

        private static ReportBuilder.HorizontalAlignment toAlignment(XLAlignmentHorizontalValues pAlignment)
        {
            // every value but Right and Center, such as General or Justify, becomes left.
            return pAlignment == XLAlignmentHorizontalValues.Right ? ReportBuilder.HorizontalAlignment.right : pAlignment == XLAlignmentHorizontalValues.Center ? ReportBuilder.HorizontalAlignment.center : ReportBuilder.HorizontalAlignment.left;
        }
    }
}
