using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using BelraBex;
using ClosedXML.Excel;

namespace TorteBex
{
    /// <summary>
    /// Wraps a one-sheet ClosedXML workbook. Rows and columns are 1-based, as in Excel.
    /// </summary>
    public class ExcelView
    {
        private XLWorkbook mWorkbook;
        private IXLWorksheet mSheet;
        private List<int> mColumnHeaderRows = new List<int>();

        public ExcelView(string pSheetName)
        {
            mWorkbook = new XLWorkbook();
            mSheet = mWorkbook.AddWorksheet(pSheetName);
        }

        public IXLWorksheet Worksheet
        {
            get { return mSheet; }
        }

        /// <summary>
        /// Returns the live list, so adding to it changes the recorded header rows.
        /// </summary>
        public List<int> ColumnHeaderRows
        {
            get { return mColumnHeaderRows; }
        }

        // as Excel takes typed text: a number or a date is stored as one, other text (or text after a leading ') as text
        public void setCellValue(int pRow, int pCol, string pValue)
        {
            IXLCell lCell = mSheet.Cell(pRow, pCol);
            decimal lNumber;
            DateTime lDate;
            if ((pValue ?? "").StartsWith("'"))
            {
                lCell.SetValue(pValue.Substring(1));
            }
            else if (decimal.TryParse(pValue, NumberStyles.Number, CultureInfo.CurrentCulture, out lNumber))
            {
                lCell.Value = lNumber;
            }
            else if (DateTime.TryParseExact(pValue, "G", CultureInfo.CurrentCulture, DateTimeStyles.None, out lDate))
            {
                lCell.Value = lDate;
            }
            else
            {
                lCell.SetValue(pValue);
            }
        }

        /// <summary>
        /// Decimals are stored as numbers, so currency formats and sorting by value apply to them.
        /// </summary>
        public void setCellValue(int pRow, int pCol, decimal pValue)
        {
            mSheet.Cell(pRow, pCol).Value = pValue;
        }

        public void setCellValue(int pRow, int pCol, DateTime pValue)
        {
            mSheet.Cell(pRow, pCol).Value = pValue;
        }

        public void setRowFontSize(int pRow, int pSize)
        {
            mSheet.Row(pRow).Style.Font.FontSize = pSize;
        }

        public void setRowFontBold(int pRow)
        {
            mSheet.Row(pRow).Style.Font.Bold = true;
        }

        public void setColFontSize(int pCol, int pSize)
        {
            mSheet.Column(pCol).Style.Font.FontSize = pSize;
        }

        public void setColAlignment(int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Column(pCol).Style.Alignment.Horizontal = toXLAlignment(pAlignment);
        }

        public void setCellAlignment(int pRow, int pCol, HorizontalAlignment pAlignment)
        {
            mSheet.Cell(pRow, pCol).Style.Alignment.Horizontal = toXLAlignment(pAlignment);
        }

        public void setColFormat(int pCol, string pFormat)
        {
            mSheet.Column(pCol).Style.NumberFormat.Format = pFormat;
        }

        public void setRowFormat(int pRow, string pFormat)
        {
            mSheet.Row(pRow).Style.NumberFormat.Format = pFormat;
        }

        /// <summary>
        /// The symbol is quoted so Excel shows it literally: with "$", the value 1234.5 shows as $
        /// 1,234.50.
        /// </summary>
        public string getCurrencyFormat()
        {
            return "\"" + GarletorCache.ActiveVenue.CurrencySymbol + "\" #,##0.00";
        }

        public void setColWidth(int pCol, int pWidth)
        {
            mSheet.Column(pCol).Width = pWidth;
        }

        public void addRowToColumnHeadersRange(int pRow)
        {
            mColumnHeaderRows.Add(pRow);
        }

        public void Sort(int pStartRow, int pStartCol, int pEndRow, int pEndCol, int pSortCol, bool pAscending)
        {
            // An end row before the start row means there are no data rows, and the sort is
            // skipped.
            if (pEndRow >= pStartRow)
            {
                mSheet.Range(pStartRow, pStartCol, pEndRow, pEndCol).Sort(pSortCol, pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending);
            }
        }

        public void setPageOrientation(bool pLandscape)
        {
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        /// <summary>
        /// Saves the whole workbook as xlsx into memory and returns the bytes.
        /// </summary>
        public byte[] GetAsStreamBytes()
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                mWorkbook.SaveAs(lStream);
                return lStream.ToArray();
            }
        }

        /// <summary>
        /// Any alignment other than Right or Center becomes Left.
        /// </summary>
        private static XLAlignmentHorizontalValues toXLAlignment(HorizontalAlignment pAlignment)
        {
            return pAlignment == HorizontalAlignment.Right ? XLAlignmentHorizontalValues.Right : pAlignment == HorizontalAlignment.Center ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.Left;
        }
    }
}
