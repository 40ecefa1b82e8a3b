/*
 * Builds a two-column refunds spreadsheet of descriptions and amounts with a guest section and a
 * company section, then converts it into a Report. GetRefundsReport first gathers candidate
 * reservations. On the unprocessed path it asks BrameviaReservation for them. On the other path an
 * SQL query sums the non-cancelled transactions of each inactive reservation arriving in the date
 * range and keeps those that sum to exactly zero. Each section then re-reads every candidate's
 * transactions and lists those whose stored payer name matches the contact or account. It writes
 * per-reservation totals, then section totals and a grand total. The write position lives in mRow
 * and only moves forward.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using BelraBex;
using BelraBex.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Debtors
{
    public class RefundsReport
    {
        private ExcelView mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// pUnprocessed picks the data source, and pGuest, pCompany, pAccount and pAll choose which
        /// sections are written. pPayBy limits the processed query to one agent account when it is
        /// not -1, and pRefunds limits transaction lines to one ExpenseTypeID when it is not -1.
        /// pProcessed feeds the unprocessed lookup and the company type filter.
        /// </summary>
        public Report GetRefundsReport(DateTime pStartDate, DateTime pEndDate,
            bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany,bool pGuest, int pPayBy, int pRefunds)
        {
            string selectStr = "";
            string sectorGrouping;
            List<string> selectionCriteria = new List<string>();
            string narration;
            int reservationID, conferenceID, contactID, accountID;
            decimal variance = 0;
            string PaymentBy = "";
            string accountName = "";
            decimal total = 0;
            decimal totalGuest = 0;
            decimal totalComp = 0;
            decimal totalForAccount = 0;
            // firstTime is true until a reservation's heading rows have been written. foundOne
            // decides whether that reservation's Total row appears on the processed path.
            bool firstTime = true;
            bool foundOne = false;
            GarletorAccount account = null;

            sectorGrouping = "Refunds";
            // Only pUnprocessed decides this label.
            selectionCriteria.Add("Refunds - " + (pUnprocessed ? "Unprocessed" : "Processed"));
            selectionCriteria.Add("This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected.");

            mExcelView = new ExcelView("Refunds");

            // Column 1 holds descriptions and is 30 wide. Column 2 holds amounts: it is 15 wide,
            // right-aligned and currency-formatted for every row.
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);
            mExcelView.setColWidth(1, 30);
            mExcelView.setColWidth(2, 15);

            mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());

            //Get all reservations with refund balances for the given options
            List<RefundReservations> refunds = new List<RefundReservations>();
            // The filter flags are passed straight through. pStartDate and pEndDate play no part
            // on this path.
            if (pUnprocessed)
            {
                refunds = BrameviaReservation.GetRefundReservations(pProcessed, pGuest, pCompany, pAccount, pPayBy);
            }
            else
            {
                // Sums the non-cancelled transactions of each reservation. The correlated
                // sub-selects return the reservation ID, the conference reservation ID (or -1 when
                // IsConference is not 1), the contact ID and the agent account ID. Only
                // reservations whose IsActive equals SQLBoolean(false) and whose arrival falls
                // within the two parameters are read.
                selectStr = "SELECT SUM(SdTransactions.Amount)," +
                                      "(SELECT R.ReservationID FROM SdReservations R " +
                                        "WHERE (R.ReservationID = SdTransactions.ReservationID))," +
                                      "(SELECT case when R.IsConference = 1 then R.Conf_ReservationID else -1 end FROM SdReservations R " +
                                        "WHERE(R.ReservationID = SdTransactions.ReservationID))," +
                                      "(SELECT R.ContactID FROM SdReservations R " +
                                        "WHERE (R.ReservationID = SdTransactions.ReservationID))," +
                                      "(SELECT R.Agent_AccountID FROM SdReservations R " +
                                        "WHERE (R.ReservationID = SdTransactions.ReservationID)) " +
                                    "FROM SdTransactions INNER JOIN SdReservations AS SdReservations ON SdReservations.ReservationID=SdTransactions.ReservationID " +
                                    "WHERE SdTransactions.Cancel_TransactionID IS NULL " +
                                        "AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.DateArrival>=@StartDate " +
                                        "AND SdReservations.DateArrival<=@EndDate";

                // Guest takes precedence: with pGuest set, only reservations with no agent account
                // are read and pPayBy is ignored.
                if (pGuest)
                {
                    selectStr = selectStr + " AND SdReservations.Agent_AccountID IS NULL";
                }
                else if ((pCompany || pAccount) && pPayBy != -1)
                {
                    // pPayBy is appended as a number to restrict the query to that one agent
                    // account.
                    selectStr = selectStr + " AND SdReservations.Agent_AccountID = " + pPayBy;
                }

                // Grouping makes each result row one reservation, so r[0] is its summed amount.
                selectStr = selectStr + " GROUP BY SdTransactions.ReservationID";

                mStartDate = pStartDate;
                // Moves the end to the last second of the end day. For example, an end date at
                // midnight becomes 23:59:59 that day, so arrivals during that day pass the <=
                // test.
                mEndDate = pEndDate.AddDays(1).AddSeconds(-1);

                List<DBParam> param = new List<DBParam>();
                DBParam p;
                p = new DBParam();
                p.Name = "@StartDate";
                p.DBType = DbType.DateTime;
                p.Value = mStartDate;
                param.Add(p);

                p = new DBParam();
                p.Name = "@EndDate";
                p.DBType = DbType.DateTime;
                p.Value = mEndDate;
                param.Add(p);

                // GetDataSet2 receives the query together with the two date parameters built
                // above.
                DataSet ds = HelperClass.GetDataSet2(selectStr, param);
                DataTable dt = HelperClass.GetDataSetTable(ds);
                foreach (DataRow r in dt.Rows)
                {
                    RefundReservations refund = new RefundReservations();
                    variance = SBase.Utils.SQLObjectGetDecimal(r[0]);
                    // Only reservations whose transactions sum to exactly 0 become candidates; any
                    // other sum skips the row.
                    if (variance == 0)
                    {
                        reservationID = SBase.Utils.SQLObjectGetId(r[1]);
                        conferenceID = SBase.Utils.SQLObjectGetId(r[2]);
                        contactID = SBase.Utils.SQLObjectGetId(r[3]);
                        accountID = SBase.Utils.SQLObjectGetId(r[4]);

                        refund.ReservationID = reservationID;
                        refund.ConferenceID = conferenceID;
                        refund.AccountID = accountID;
                        refund.ContactID = contactID;
                        // PaymentBy holds the agent account's name when one exists, and otherwise
                        // the contact's formatted name. Both sections compare against this string
                        // to decide where the reservation is listed.
                        if (accountID > 0)
                        {
                            refund.PaymentBy = GarletorCache.GetAccountName(accountID);
                        }
                        else
                        {
                            refund.PaymentBy = GarletorContact.GetTitleNameSurname(contactID);
                        }
                        refund.Balance = variance;
                        refunds.Add(refund);
                    }
                }
            }

            mRow = 1;

            // The guest heading goes on row 1, row 2 stays blank and entries start at row 3.
            if (pGuest || pAll)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Guest");
                mRow++;
                mRow++;

                foreach (RefundReservations refund in refunds)
                {
                    total = 0;
                    // total is reset before the check, so a reservation without a contact adds 0
                    // to totalGuest.
                    if (refund.ContactID > 0)
                    {
                        firstTime = true;

                        // Lists this reservation's non-cancelled transactions ordered by comment,
                        // optionally limited to expense type pRefunds. The company section builds
                        // the same query.
                        selectStr = "SELECT Comments,Amount FROM SdTransactions WHERE ReservationID = " + refund.ReservationID;

                        if (pRefunds != -1)
                        {
                            selectStr = selectStr + " AND ExpenseTypeID = " + pRefunds;
                        }

                        selectStr = selectStr + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataSet ds1 = HelperClass.GetDataSet1(selectStr, "");
                        DataTable dt1 = HelperClass.GetDataSetTable(ds1);
                        foreach (DataRow r1 in dt1.Rows)
                        {
                            foundOne = false;
                            // Recomputed from the contact for each line. On the processed path it
                            // equals refund.PaymentBy when the payer came from the contact, which
                            // happens when there is no agent account, unless the account name
                            // happens to be the same text.
                            PaymentBy = GarletorContact.GetTitleNameSurname(refund.ContactID);
                            narration = SBase.Utils.SQLObjectGetString(r1[0]);
                            variance = SBase.Utils.SQLObjectGetDecimal(r1[1]);

                            if (refund.PaymentBy == PaymentBy)
                            {
                                // The first matching line of a reservation writes a bold
                                // "Name-ReservationID" heading and a Description/Amount header
                                // row. Later lines write only their own row.
                                if (firstTime)
                                {
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, PaymentBy + "-" + refund.ReservationID);
                                    mRow++;

                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, "Description");
                                    mExcelView.setCellValue(mRow, 2, "Amount");
                                    mRow++;
                                }

                                mExcelView.setCellValue(mRow, 1, narration);
                                mExcelView.setCellValue(mRow, 2, variance);

                                total += variance;
                                firstTime = false;
                                foundOne = true;

                                mRow++;
                            }
                        }

                        // The Total row is always written on the unprocessed path; on the
                        // processed path it needs foundOne.
                        if (pUnprocessed || foundOne)
                        {
                            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, total);
                            mRow++;
                        }

                        // Added even when no Total row was written.
                        totalGuest += total;
                    }
                }

                // Written at the current mRow without advancing it; the company section's leading
                // mRow++ moves past this row.
                mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Total Guests");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, totalGuest);               
            }

            if (pAccount || pCompany || pAll)
            {
                // If the guest section was skipped, mRow is still 1, so the Company heading lands
                // on row 2.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Company");

                mRow++;
                mRow++;

                foreach (RefundReservations refund in refunds)
                {
                    totalForAccount = 0;;
                    // Only reservations with an agent account are considered here; a reservation
                    // without one adds 0.
                    if (refund.AccountID > 0)
                    {
                        firstTime = true;

                        selectStr = "SELECT Comments,Amount FROM SdTransactions WHERE ReservationID = " + refund.ReservationID;

                        if (pRefunds != -1)
                        {
                            selectStr = selectStr + " AND ExpenseTypeID = " + pRefunds;
                        }

                        selectStr = selectStr + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataSet ds1 = HelperClass.GetDataSet1(selectStr, "");
                        DataTable dt1 = HelperClass.GetDataSetTable(ds1);
                        foreach (DataRow r1 in dt1.Rows)
                        {
                            foundOne = false;
                            narration = SBase.Utils.SQLObjectGetString(r1[0]);
                            variance = SBase.Utils.SQLObjectGetDecimal(r1[1]);

                            accountName = GarletorCache.GetAccountName(refund.AccountID);
                            // The account is loaded for each transaction line so that its type can
                            // be read for the filter below.
                            account = new GarletorAccount(refund.AccountID);
                            // A line passes when pProcessed is off or when neither pCompany nor
                            // pAccount is set. Otherwise pCompany admits Company and Debtor
                            // account types and pAccount admits every other type. For example,
                            // with pProcessed and only pAccount set, a Company-type account's
                            // lines are all excluded.
                            if ((!pProcessed) || !(pCompany || pAccount)
                                || ((pCompany && account.accountTypeID == (int)GarletorAccount.accountType.Company)
                                    || (pCompany && account.accountTypeID == (int)GarletorAccount.accountType.Debtor)
                                    || (pAccount && account.accountTypeID != (int)GarletorAccount.accountType.Company
                                        && account.accountTypeID != (int)GarletorAccount.accountType.Debtor)))
                            {
                                // The payer match works as in the guest section, here against the
                                // account name.
                                if (refund.PaymentBy == accountName)
                                {
                                    if (firstTime)
                                    {
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, 1, accountName + "-" + refund.ReservationID);
                                        mRow++;

                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, 1, "Description");
                                        mExcelView.setCellValue(mRow, 2, "Amount");
                                        mRow++;
                                    }

                                    mExcelView.setCellValue(mRow, 1, narration);
                                    mExcelView.setCellValue(mRow, 2, variance);

                                    totalForAccount += variance;
                                    firstTime = false;
                                    foundOne = true;

                                    mRow++;
                                }
                            }
                        }

                        // On the unprocessed path the Total row is written even if the filter
                        // above excluded every line.
                        if (pUnprocessed || foundOne)
                        {
                            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, totalForAccount);
                            mRow++;
                        }

                        // The per-account total is added to the company total whether or not its
                        // Total row was written.
                        totalComp += totalForAccount;
                    }
                }

                mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Total Company");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, totalComp);
                // Unlike the guest total, mRow advances here, so the next mRow++ leaves one blank
                // row before the grand total.
                mRow++;
            }

            // If the company section ran and its total is on row R, the Grand Total lands on R +
            // 2. If only the guest section ran, with its total on row R, the Grand Total lands on
            // R + 1. With neither section it lands on row 2.
            mRow++;
            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 1, "Grand Total");
            mExcelView.setRowFontBold(mRow);
            // The sum of both section totals; a skipped section contributes 0.
            mExcelView.setCellValue(mRow, 2, totalComp + totalGuest);

            // The current time fills both date arguments rather than the selected range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, sectorGrouping, selectionCriteria, DateTime.Now, DateTime.Now);
        }
    }
}
