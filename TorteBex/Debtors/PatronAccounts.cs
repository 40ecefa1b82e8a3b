/*
 * Builds a debtor ageing spreadsheet limited to company accounts and converts it into a Report.
 * PatronAccountsReport fetches ageing rows for the given date. It keeps each row with a non-zero
 * balance whose account ID matches a cached account of the Company type, and writes one row per
 * kept debtor: the name, then the 120, 90, 60 and 30 day amounts, the current amount and the total
 * due. It sorts those rows and appends a bold totals row. The ExcelView and the row and column
 * cursors live in fields that the method resets at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DatabaseHandlers;
using BelraBex;
using TorteBex.ReportConverter;

namespace TorteBex.Debtors
{
    public class PatronAccounts
    {
        /// <summary>
        /// Kind of debtor a tag refers to: an account-based debtor or a guest reservation.
        /// Unspecified is the value initTag starts from.
        /// </summary>
        private enum debtorType
        {
            Unspecified,
            Debtor,
            GuestDebtor
        }

        /// <summary>
        /// Pairs an ID with its debtorType: an account ID for Debtor, a reservation ID for
        /// GuestDebtor.
        /// </summary>
        private struct tagStruct
        {
            public int mID;
            public debtorType mType;
        }

        private ExcelView mExcelView;
        /// <summary>
        /// Write cursors shared across the method's steps. After each row, col is one past the last
        /// written column, and that value later sets the sort width.
        /// </summary>
        private int col, mRow;
        private decimal mTotalUnInvTax;
        private decimal mTotalUnInvAmount;

        public Report PatronAccountsReport(DateTime pStartDate)
        {
            string reportTitle = "Debtor Credit Balance Report";

            List<string> selectionCriteria = new List<string>();
            selectionCriteria.Add("Analysis of patron accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days.");

            mExcelView = new ExcelView("DebtorCreditBalanceReport");

            // The heading goes on row 1; rows and columns are 1-based.
            mRow = 1;
            col = 1;

            //Create headings
            mExcelView.addRowToColumnHeadersRange(mRow);
            // Column 1 holds the debtor name. The heading row's font size and bold are set for the
            // whole row before the amount headings are added beside it.
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);
            col += 1;

            // Each amount column gets currency format, right alignment and width 15 column-wide,
            // so data rows written later inherit them. The heading order here must match the order
            // in which values are written per row.
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;

            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col += 1;
            // After the seven headings col is 8. mRow steps twice so that row 2 stays blank and
            // data starts at row 3, which StartRow records for the sort.
            mRow += 1;
            
            mRow += 1;
            int StartRow = mRow;

            // Running sums over the kept company rows only; they feed the totals row written after
            // the sort.
            decimal mTotalCurr = 0;
            decimal mTotalDays7 = 0;
            decimal mTotalDays30 =0;
            decimal mTotalDays60 = 0;
            decimal mTotalDays90 = 0;
            decimal mTotalDays120 = 0;
            decimal mTotalAll = 0;
            tagStruct tag;
            int i;
            bool isCompany = false;

            // The ageing date is passed through as pStartDate; the other arguments are fixed flags
            // of GetDebtorAgeingAnalysis.
            List<BelraBex.Structs.DebtorAgeing> debtors = BelraBex.BrameviaDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true, true);
            foreach (BelraBex.Structs.DebtorAgeing r in debtors)
            {
                // Reset for each row so that a match found for the previous debtor does not carry
                // over.
                isCompany = false;
                // Rows that the cache's IsZero check reports as zero are skipped entirely, so they
                // are also left out of the totals.
                if (!GarletorCache.IsZero(r.balance))
                {
                    if (GarletorCache.Accounts != null)
                    {
                        // Linear scan for the first cached account with this row's account ID. The
                        // break stops at that first match whether or not it is a Company. If
                        // Accounts is null or no ID matches, isCompany stays false and the row is
                        // left out.
                        for (i = 0; i < GarletorCache.Accounts.Count; i++)
                        {
                            if (GarletorCache.Accounts[i].mAccountID == r.accountID)
                            {
                                if (GarletorCache.Accounts[i].mAccountTypeID == (int)BelraBex.GarletorAccount.accountType.Company)
                                {
                                    isCompany = true;
                                }
                                break;
                            }
                        }
                    }

                        if (isCompany)
                        {
                            // A positive accountID gives a Debtor tag. Otherwise the reservation
                            // ID is used with the GuestDebtor type.
                            tag = initTag();
                            if (r.accountID > 0)
                            {
                                tag.mID = r.accountID;
                                tag.mType = debtorType.Debtor;
                            }
                            else
                            {
                                tag.mID = r.reservationID;
                                tag.mType = debtorType.GuestDebtor;
                            }

                            mTotalCurr += r.current;
                            mTotalDays7 += r.days7;
                            mTotalDays30 += r.days30;
                            mTotalDays60 += r.days60;
                            mTotalDays90 += r.days90;
                            mTotalDays120 += r.days120;
                            mTotalAll += r.balance;

                            //GroupTotal
                            col = 1;

                            // The reservation ID is shown in brackets only when there is a
                            // reservation but no account. For example, reservation 1234 with no
                            // account gives "Name (1234)".
                            if (r.reservationID > 0 && r.accountID <= 0)
                            {
                                mExcelView.setCellValue(mRow, col, r.debtorName.Trim() + " (" + r.reservationID + ")");
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, col, r.debtorName.Trim());
                            }
                            mExcelView.setRowFontSize(mRow, 10);
                            col += 1;

                            // Values follow the same column order as the headings: 120, 90, 60, 30
                            // days, current, balance.
                            mExcelView.setCellValue(mRow, col, r.days120);
                            col++;

                            mExcelView.setCellValue(mRow, col, r.days90);
                            col++;

                            mExcelView.setCellValue(mRow, col, r.days60);
                            col++;

                            mExcelView.setCellValue(mRow, col, r.days30);
                            col++;

                            mExcelView.setCellValue(mRow, col, r.current);
                            col++;

                            mExcelView.setCellValue(mRow, col, r.balance);
                            col++;

                            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                            mRow += 1;
                        }
                }
            }

            // Sorts only the data block, from StartRow to the last data row (mRow - 1) and from
            // column 1 to col - 1, which is 7 once a row has been written. The totals row does not
            // exist yet at this point, so it stays at the bottom.
            mExcelView.Sort(StartRow, 1, mRow - 1, col - 1, 1, true);

            // Do totals
            col = 2;
            mExcelView.setCellValue(mRow, col, mTotalDays120);
            col += 1;

            mExcelView.setCellValue(mRow, col, mTotalDays90);
            col += 1;

            mExcelView.setCellValue(mRow, col, mTotalDays60);
            col += 1;

            mExcelView.setCellValue(mRow, col, mTotalDays30);
            col += 1;

            mExcelView.setCellValue(mRow, col, mTotalCurr);
            col += 1;

            mExcelView.setCellValue(mRow, col, mTotalAll);
            col += 1;

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // The ExcelView is handed to the converter with the title and the criteria text, and
            // the single ageing date fills both date arguments.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, selectionCriteria, pStartDate, pStartDate);
        }

        /// <summary>
        /// Returns a tag with the defaults -1 and Unspecified; the caller then overwrites both
        /// fields for the debtor at hand.
        /// </summary>
        private tagStruct initTag()
        {
            tagStruct tag = new tagStruct();
            tag.mID = -1;
            tag.mType = debtorType.Unspecified;
            return tag;
        }
    }
}
