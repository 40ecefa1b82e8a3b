/*
 * Builds two spreadsheet reports for the active venue by querying the database and writing cells
 * through the shared mExcelView, with the fields mRow and mCol acting as a cursor that each method
 * advances. CRMReport loads one row per reservation departing between mStartDate and mEndDate. It
 * keeps reservations without an email as separate lines and collapses the rest into one line per
 * email with summed room nights, reservation counts and spending. RetainedCreditsReport lists
 * transactions of expense type 13 in a guest section and a company section, each followed by a
 * total row. Both methods start writing at the current mRow and leave it one row below their last
 * output, so the caller positions the sheet before calling them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlBase;
using System.Windows.Forms;
using SdlBase.SemperWCF.Structs;
using DorraVan;

namespace SuReports
{
    public partial class SuhExcelForm : FormTemplate
    {
        /// <summary>
        /// Writes a seven-column header, then one data row per empty-email reservation followed by
        /// one aggregated row per email. Grouping depends on the SQL sorting by Email, so equal
        /// emails arrive consecutively. The first row of each group, which has the lowest
        /// TotalSpent because of the secondary sort, supplies the names and Booked By shown for
        /// that email.
        /// </summary>
        private void CRMReport()
        {
            var mEmail = "";
            var RoomNights = 0;
            var arrivalDate = new DateTime();
            var departDate = new DateTime();
            // mCRMReportList first holds every reservation row, then only the empty-email ones;
            // toMergeList collects the per-email aggregates that are appended to it at the end.
            List<CRMReportData> mCRMReportList = new List<CRMReportData>();
            CRMReportData mCRMReportData;
            List<CRMReportData> toMergeList = new List<CRMReportData>();
            // Header cells start at column 1 of the current mRow; mCol then steps right one column
            // per heading.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest First Name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;


            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest Last name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Email");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);

            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;


            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "No of Reservations");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Total Spent");
            // Only the last column gets currency formatting, matching the decimal TotalSpent
            // written into column 7 below; no mCol++ follows because this is the final heading.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mRow++;
            try
            {
                // Returns one row per reservation that departs in the date range, is active, is
                // not a no-show and is not in temporary storage. TotalSpent adds two sums: payment
                // transactions matched on Conf_ReservationID when present and otherwise on
                // ReservationID, plus allocated invoice payments on the reservation's uncancelled
                // invoices whose transactions carry no ReservationID. Columns are read by position
                // below: 2 is Email, 5 TotalSpent, 6 and 7 the dates, 8 ContactID.
                string strSQL = "SELECT (SELECT TOP 1(SdContacts.Firstname) FROM SdContacts(NOLOCK)" + " WHERE SdContacts.ContactID = SdReservations.ContactID) as Firstname," +
                                                                             " (SELECT TOP 1(SdContacts.Lastname) FROM SdContacts(NOLOCK)" +
                                                                                     " WHERE SdContacts.ContactID = SdReservations.ContactID) as Lastname," +
                                                                             " (SELECT TOP 1 SdContacts.EmailAddress FROM SdContacts(NOLOCK)" +
                                                                                     " WHERE(SdContacts.ContactID = SdReservations.ContactID)) as Email," +
                                                                             " (SELECT SdAccounts.Name FROM SdAccounts(NOLOCK) WHERE SdAccounts.AccountID = SdReservations.Other_AccountID) as BookedBy," +
                                                                             " (SELECT SdReservations.ReservationID) as NoOfReservations" +
                                                                             /* Payment Transactions */
                                                                             " , (SELECT isnull(SUM(SdTransactions.Amount), 0) " +
                                                                                 " FROM SdTransactions AS SdTransactions(NOLOCK)" +
                                                                                 " WHERE SdTransactions.VenueID =" + SdlCache.ActiveVenueID + "AND SdTransactions.Cancel_TransactionID IS NULL" +
                                                                                 " AND SdTransactions.PaymentTypeID IS NOT NULL AND((SdTransactions.Conf_ReservationID IS NULL" +
                                                                                 " AND SdTransactions.ReservationID = SdReservations.ReservationID)" +
                                                                                 " OR(SdTransactions.Conf_ReservationID IS NOT NULL" +
                                                                                 " AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))" +
                                                                                 " AND SdTransactions.VenueID = " + SdlCache.ActiveVenueID + ")" +
                                                                             " +(SELECT isnull(SUM(SxInvoiceTransaction.Amount), 0)" +
                                                                                         " FROM SxInvoiceTransaction" +
                                                                                         " INNER JOIN SdInvoices" +
                                                                                             " ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID" +
                                                                                         " INNER JOIN SdTransactions" +
                                                                                             " ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                                                                                         " WHERE SdInvoices.AccountID IS NOT NULL" +
                                                                                         " AND SdInvoices.AccountID IS NOT NULL" +
                                                                                         " AND SdInvoices.ReservationID IS NOT NULL" +
                                                                                         " AND SdInvoices.ReservationID = SdReservations.ReservationID" +
                                                                                         " AND SdInvoices.IsCancelled = " + SdlDB.SQLBoolean(false) +
                                                                                         " AND SxInvoiceTransaction.IsCancelled = " + SdlDB.SQLBoolean(false) +
                                                                                         " AND SxInvoiceTransaction.IsPayment = " + SdlDB.SQLBoolean(true) +
                                                                                         " AND SdTransactions.Cancel_TransactionID IS NULL" +
                                                                                         " AND(SdTransactions.PaymentTypeID IS NOT NULL" +
                                                                                          " OR SdTransactions.ExpenseTypeID IS NOT NULL)" +
                                                                                          " AND IsAllocated = " + SdlDB.SQLBoolean(true) +
                                                                                          " AND SdInvoices.AccountID IS NOT NULL" +
                                                                                          " AND SdInvoices.AccountID IS NOT NULL" +
                                                                                          " AND SdInvoices.ReservationID IS NOT NULL" +
                                                                                          " AND SdInvoices.ReservationID = SdReservations.ReservationID" +
                                                                                          " AND SdInvoices.IsCancelled = " + SdlDB.SQLBoolean(false) +
                                                                                          " AND SxInvoiceTransaction.IsCancelled = " + SdlDB.SQLBoolean(false) +
                                                                                          " AND SxInvoiceTransaction.IsPayment = " + SdlDB.SQLBoolean(true) +
                                                                                          " AND SdTransactions.ReservationID IS NULL) as TotalSpent," +
                                                                             " SdReservations.DateArrival, SdReservations.DateDepart ," +
                                                                             " (SELECT TOP 1(SdContacts.ContactID) FROM SdContacts(NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID) AS ContactID" +
                                                                             " FROM SdReservations(NOLOCK) WHERE SdReservations.DateDepart >= @StartDate" +
                                                                             " AND SdReservations.DateDepart <= @EndDate" +
                                                                             " AND SdReservations.IsActive = " + SdlDB.SQLBoolean(true) + " AND SdReservations.NoShow = " + SdlDB.SQLBoolean(false) +
                                                                             " AND SdReservations.TempStorage = " + SdlDB.SQLBoolean(false) +
                                                                             " AND SdReservations.VenueID =" + SdlCache.ActiveVenueID +
                                                                             " ORDER BY Email, TotalSpent";
                // The date bounds go in as parameters, while venue and boolean values are
                // concatenated into the SQL text.
                List<DBParam> dbParams = new System.Collections.Generic.List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                // Both bounds are cut to midnight with .Date, and the WHERE uses >= and <=, so a
                // DateDepart equal to either midnight is included.
                dbParam.Value = mStartDate.Date;
                dbParams.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = mEndDate.Date;
                dbParams.Add(dbParam);
                // The null and count checks below skip all grouping and writing when nothing
                // matches, leaving only the header row on the sheet.
                var mdt = SdlDB.GetDataSetTable(SdlDB.DBServer.GetDataSet2(strSQL, dbParams));
                if (mdt != null && mdt.Rows != null && mdt.Rows.Count > 0)
                {
                    foreach (DataRow row in mdt.Rows)
                    {
                        mEmail = SdlDB.SQLGetString(row[2]);

                        arrivalDate = SdlDB.SQLGetDateTime(row[6]);
                        departDate = SdlDB.SQLGetDateTime(row[7]);
                        // Room nights are whole calendar days between the two dates, ignoring
                        // times: arriving on the 3rd at 22:00 and departing on the 5th at 09:00
                        // gives 2.
                        RoomNights = (departDate.Date - arrivalDate.Date).Days;
                        mCRMReportData = new CRMReportData();
                        mCRMReportData.Firstname = SdlDB.SQLGetString(row[0]);
                        mCRMReportData.Lastname = SdlDB.SQLGetString(row[1]);
                        mCRMReportData.Email = mEmail;
                        mCRMReportData.Bookedby = SdlDB.SQLGetString(row[3]);
                        mCRMReportData.RoomNights = RoomNights;
                        // NoOfRes is text: appending "1" to the new object's value marks this row
                        // as one reservation. The grouping loop parses it back with
                        // Convert.ToInt32, so it must stay numeric text.
                        mCRMReportData.NoOfRes = mCRMReportData.NoOfRes + 1.ToString();
                        mCRMReportData.TotalSpent = SdlDB.SQLGetDecimal(row[5]);
                        mCRMReportData.DateArrival = SdlDB.SQLGetDateTime(row[6]);
                        mCRMReportData.DateDepart = SdlDB.SQLGetDateTime(row[7]);
                        mCRMReportData.ContactID = SdlDB.SQLGetId(row[8]);
                        mCRMReportList.Add(mCRMReportData);

                    }
                    List<CRMReportData> filteredArrayNotEmptyEmail = mCRMReportList.Where(x => !string.IsNullOrEmpty(x.Email)).ToList();
                    // A row lands in dupList when its email equals some non-empty email, ignoring
                    // case. Since every non-empty email matches at least itself, dupList holds
                    // every row with an email, including emails seen only once, in SQL order.
                    List<CRMReportData> dupList = mCRMReportList.Where(x => filteredArrayNotEmptyEmail.Any<CRMReportData>(y => y.Email.ToUpper() == x.Email.ToUpper())).ToList();
                    // Walks backwards so RemoveAt does not shift rows not yet checked; afterwards
                    // mCRMReportList holds only reservations with an empty email, which are
                    // printed one per reservation without grouping.
                    for (int i = mCRMReportList.Count - 1; i >= 0; i--)
                    {
                        if (dupList.Contains(mCRMReportList[i]))
                        {
                            mCRMReportList.RemoveAt(i);
                        }
                    }
                    // These are the running totals for the current email group; mCRMReportData
                    // holds the group's identity fields until it is flushed into toMergeList.
                    var isFirstRow = true;
                    mCRMReportData = new CRMReportData();
                    var InnerRoomNights = 0;
                    int InnerNoOfRes = 0;
                    Decimal InnerTotalSpent = new decimal();
                    string CurrentEmail = "";
                    string PrevEmail = "";
                    CRMReportData lastRow = new CRMReportData();
                    // lastRow marks where the final open group must be flushed; with an empty
                    // dupList the loop below does not run and lastRow stays an unused fresh
                    // object.
                    if (dupList.Count > 0)
                    {


                        lastRow = dupList.Last();
                    }
                    // Example: rows (a, 2 nights, 50), (A, 3 nights, 100), (b, 1 night, 80). Row 1
                    // opens group a with 2, 1, 50. Row 2 matches ignoring case and sums to 5, 2,
                    // 150. Row 3 differs, so a is flushed as 5 nights, 2 reservations, 150, and
                    // group b opens with 1, 1, 80, which is flushed because row 3 is lastRow.
                    foreach (var rowData in dupList)
                    {


                        CurrentEmail = rowData.Email;



                        // PrevEmail is seeded from the first row, so the first comparison succeeds
                        // and opens the first group.
                        if (isFirstRow == true)
                        {
                            PrevEmail = rowData.Email;
                        }
                        if (PrevEmail.ToUpper() == CurrentEmail.ToUpper())
                        {
                            if (isFirstRow == true)
                            {
                                mCRMReportData.Firstname = rowData.Firstname;
                                mCRMReportData.Lastname = rowData.Lastname;
                                mCRMReportData.Email = rowData.Email;
                                mCRMReportData.Bookedby = rowData.Bookedby;
                                InnerRoomNights = InnerRoomNights + rowData.RoomNights;
                                InnerNoOfRes = InnerNoOfRes + Convert.ToInt32(rowData.NoOfRes);
                                InnerTotalSpent = InnerTotalSpent + rowData.TotalSpent;
                                PrevEmail = rowData.Email;
                                isFirstRow = false;
                                // With a single row, the continue below means the lastRow check is
                                // never reached, so that lone group is flushed here instead.
                                if (dupList.Count == 1)
                                {
                                    mCRMReportData.RoomNights = InnerRoomNights;
                                    mCRMReportData.NoOfRes = InnerNoOfRes.ToString();
                                    mCRMReportData.TotalSpent = InnerTotalSpent;
                                    toMergeList.Add(mCRMReportData);
                                    break;
                                }
                                // Moves on to the next row with the first group still open.
                                continue;
                            }
                            else
                            {
                                // Same email as the open group: only the totals grow, while names
                                // and Booked By stay those of the group's first row.
                                InnerRoomNights = InnerRoomNights + rowData.RoomNights;

                                InnerNoOfRes = InnerNoOfRes + Convert.ToInt32(rowData.NoOfRes);
                                InnerTotalSpent = InnerTotalSpent + rowData.TotalSpent;
                            }


                        }
                        // An email change closes the previous group: its totals go into
                        // mCRMReportData, which is added to toMergeList. A new object is then
                        // started so the stored group is not overwritten, and it is seeded with
                        // this row's identity and counts.
                        if (PrevEmail.ToUpper() != CurrentEmail.ToUpper())
                        {
                            mCRMReportData.RoomNights = InnerRoomNights;
                            mCRMReportData.NoOfRes = InnerNoOfRes.ToString();
                            mCRMReportData.TotalSpent = InnerTotalSpent;
                            toMergeList.Add(mCRMReportData);
                            mCRMReportData = new CRMReportData();
                            InnerRoomNights = 0;
                            InnerNoOfRes = 0;
                            InnerTotalSpent = new decimal();
                            mCRMReportData.Firstname = rowData.Firstname;
                            mCRMReportData.Lastname = rowData.Lastname;
                            mCRMReportData.Email = rowData.Email;
                            mCRMReportData.Bookedby = rowData.Bookedby;
                            InnerRoomNights = InnerRoomNights + rowData.RoomNights;
                            InnerNoOfRes = InnerNoOfRes + Convert.ToInt32(rowData.NoOfRes);
                            InnerTotalSpent = InnerTotalSpent + rowData.TotalSpent;

                            PrevEmail = rowData.Email;

                            isFirstRow = false;
                        }
                        // The last row also closes whatever group is open, whether it was just
                        // opened above or has been accumulating; without this the final email's
                        // aggregate would never reach toMergeList.
                        if (rowData.Equals(lastRow))
                        {
                            mCRMReportData.RoomNights = InnerRoomNights;
                            mCRMReportData.NoOfRes = InnerNoOfRes.ToString();
                            mCRMReportData.TotalSpent = InnerTotalSpent;
                            toMergeList.Add(mCRMReportData);
                            break;
                        }
                    }

                    // Aggregated email rows go after the empty-email reservations, so the sheet
                    // lists those first, then one line per email in email order.
                    mCRMReportList.AddRange(toMergeList);




                    if (mCRMReportList != null)
                    {
                        // Columns follow the header order; RoomNights is written as text, while
                        // TotalSpent stays a decimal under the currency column format.
                        foreach (CRMReportData mRowData in mCRMReportList)
                        {
                            mExcelView.setCellValue(mRow, 1, mRowData.Firstname);
                            mExcelView.setCellValue(mRow, 2, mRowData.Lastname);
                            mExcelView.setCellValue(mRow, 3, mRowData.Email);
                            mExcelView.setCellValue(mRow, 4, mRowData.Bookedby);
                            mExcelView.setCellValue(mRow, 5, mRowData.RoomNights.ToString());
                            mExcelView.setCellValue(mRow, 6, mRowData.NoOfRes);
                            mExcelView.setCellValue(mRow, 7, mRowData.TotalSpent);
                            mRow++;

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original exception as InnerException
                // for the caller.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes a Guest section and a Company section of transactions with ExpenseTypeID 13 for
        /// the active venue, each with its own header row and a bold total. No date range is
        /// applied. A transaction with an AccountID goes only to the Company section, one with just
        /// a ContactID only to the Guest section, and one with neither appears in neither.
        /// </summary>
        private void RetainedCreditsReport()
        {
            decimal mTotalIndividual = 0;
            decimal mTotalCompany = 0;
            string mSQL = "";

            // The section title sits on its own bold row in column 1; mCol is not advanced, so the
            // header row below also starts at column 1.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            // Dates in column 1 display as day/month/year; this column setting also covers the
            // later Company section.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mRow++;
            // Guest name is FirstName and LastName joined by a space, with ISNULL turning a
            // missing part into an empty string. The contacts table name comes from
            // SdlCache.GetSharedTableName.
            mSQL = "SELECT DateEffective, Comments, (SELECT (ISNULL(FirstName,'') + ' ' + ISNULL(LastName, '')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") +
                    ".ContactID=SdTransactions.ContactID), Amount FROM SdTransactions  Where ExpenseTypeID = " + 13 +
                    " AND ContactID IS NOT NULL AND AccountID IS NULL AND SdTransactions.VenueID = " + SdlCache.ActiveVenueID;

            var lDataSet = SdlDB.DBServer.GetDataSet1(mSQL);
            DataTable lIndividualCredits = SdlDB.GetDataSetTable(lDataSet);
            // Each transaction fills Date, Description, Guest and Amount in columns 1 to 4, and
            // its amount is added to the guest running total.
            foreach (DataRow mrow in lIndividualCredits.Rows)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetDateTime(mrow[0]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetString(mrow[1]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetString(mrow[2]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetDecimal(mrow[3]));
                mTotalIndividual = mTotalIndividual + SdlDB.SQLGetDecimal(mrow[3]);
                mRow++;
            }
            // The Total label sits under the third heading and the sum under Amount in column 4,
            // written as text from decimal.ToString.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 3, "Total");
            mExcelView.setCellValue(mRow, 4, mTotalIndividual.ToString());
            mRow++;

            // The Company section repeats the same title and header layout, starting at column 1
            // again.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;

            mRow++;
            // The third column here holds the account Name rather than a person's name. Only
            // AccountID is required, so transactions carrying both an AccountID and a ContactID
            // are listed here.
            mSQL = "SELECT DateEffective, Comments, (SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") +
                    ".AccountID=SdTransactions.AccountID), Amount FROM SdTransactions  Where ExpenseTypeID = " + 13 +
                    " AND AccountID IS NOT NULL AND SdTransactions.VenueID = " + SdlCache.ActiveVenueID;

            lDataSet = SdlDB.DBServer.GetDataSet1(mSQL);
            DataTable lCompanyCredits = SdlDB.GetDataSetTable(lDataSet);
            // Uses the same row layout as the guest loop, with the running total kept separately
            // in mTotalCompany.
            foreach (DataRow mrow in lCompanyCredits.Rows)
            {
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetDateTime(mrow[0]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetString(mrow[1]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetString(mrow[2]));
                mExcelView.setCellValue(mRow, mCol++, SdlDB.SQLGetDecimal(mrow[3]));
                mTotalCompany = mTotalCompany + SdlDB.SQLGetDecimal(mrow[3]);
                mRow++;
            }
            // Leaves mRow on the row after the company total, ready for any later output.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 3, "Total");
            mExcelView.setCellValue(mRow, 4, mTotalCompany.ToString());
            mRow++;

        }
    }
}
