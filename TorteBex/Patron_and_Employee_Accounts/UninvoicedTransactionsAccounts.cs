/*
 * Lists transactions not tied to a non-cancelled invoice, for accounts of the company type or type
 * 7 at the active venue within a date range, and returns them as a Report.
 * UninvoicedTransactionsAccountsReport stores the options in fields, starts a fresh sheet and
 * calls printUninvoicedTrans. For each chosen kind, in the fixed order charges, expenses,
 * payments, printUninvoicedTrans writes a heading block, runs the query to write the rows, then
 * writes a totals line or a No Values Returned line. mRow and mCol are cursors shared by every
 * method, so the sections stack down one sheet, and the running totals grow per row and are
 * cleared after each totals line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using SBase;
using BelraBex;
using TorteBex.ReportConverter;
using DatabaseHandlers;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class UninvoicedTransactionsAccounts
    {

         /// <summary>
         /// Created anew on every report call, so one instance can build several reports in turn.
         /// </summary>
         private ExcelView mExcelView;
         /// <summary>
         /// One-based cursors shared by all the print methods. Each method leaves mCol at 1 and
         /// mRow on the next free row for the method that follows.
         /// </summary>
         private int mCol;
         private int mRow;

         //For column selections
         private DateTime mStartDate;
         private DateTime mEndDate;
         /// <summary>
         /// Each flag turns on one section; with all three false the sheet stays empty.
         /// </summary>
         private bool mCharges = false;
         private bool mExpenses = false;
         private bool mPayments = false;

         //For Totalling
         decimal mTotalUnInvAmount = 0;
         /// <summary>
         /// Section totals are added to for every data row and set back to zero in
         /// printUninvoicedTotals. A section with no rows adds nothing, so they are still zero for
         /// the next section.
         /// </summary>
         decimal mTotalUnInvTax = 0;

         public Report UninvoicedTransactionsAccountsReport(DateTime pStartDate
                                      ,DateTime pEndDate
                                      ,bool pCharges
                                      ,bool pExpenses
                                      ,bool pPayments)
        {
            
            //Set class variables
            mStartDate = pStartDate;
            mEndDate = pEndDate;         
            mCharges = pCharges;
            mExpenses = pExpenses;
            mPayments = pPayments;


            string lTitle;
            List<string> lParams = new List<string>();
            lTitle = "Uninvoiced Transactions";
            lParams.Add("This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts");

            // The cursors are reset together with the new sheet, so the first section begins at
            // the top-left cell.
            mExcelView = new ExcelView("Uninvoiced Transactions");
            mCol = 1;
            mRow = 1;


            //Call the to print the transactions
            printUninvoicedTrans();

            // The converter gets the dates as passed in, while the query itself widens the end
            // date to the end of that day.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, lTitle, lParams, pStartDate, pEndDate);
        }


         private void printUninvoicedTrans()
         {
            string lSelectStr = "";
            string lWhereStr = "";
            string lTypeWhereStr = "";
            string lJoinStr;
            string lOrderStr;



            // This filter is shared by all three sections and is appended after the date
            // condition, so it starts with AND. It keeps only transactions with an account whose
            // type is company or 7. Because it tests an SdAccounts column, rows without a matching
            // account drop out despite the outer join.
            lWhereStr = " AND SdTransactions.AccountID IS NOT NULL " +
                        " AND ( " + GarletorCache.GetSharedTableName("SdAccounts") 
                        + ".AccountTypeID = " + (int)GarletorAccount.accountType.Company 
                        + " OR " + GarletorCache.GetSharedTableName("SdAccounts") 
                        + ".AccountTypeID =" + 7 + " ) ";


            // Joins the shared accounts table and the account types table for the filter above.
            // The account name column in the select comes from its own subquery, not from this
            // join.
            lJoinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) ON "
                        + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID " +
                         " LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON "
                         + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // Rows within each section are ordered by account name.
            lOrderStr = " ORDER BY " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name";            



            //First printing the Charges
            if (mCharges)
            {
                // This column fragment is placed between Guest and Comments in the main query, so
                // it ends with a comma and becomes result index 6. Each section swaps in its own
                // fragment.
                lSelectStr = "(SELECT (GarletorProducts.Name + ' - '" +
                             " + GarletorProducts.Description) FROM " +
                            "GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                // Narrows the section to transactions with a product; expenses and payments filter
                // on their own ID columns the same way.
                lTypeWhereStr = " AND SdTransactions.ProductID IS NOT NULL ";

                printUninvoicedHeader("Charges");
                // Passing false means only links to non-cancelled invoices exclude a transaction,
                // so one tied only to cancelled invoices still appears.
                if (!UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lTypeWhereStr, lJoinStr, lOrderStr, false))
                {
                    // With no rows, the message goes in column 1 and the row moves on twice. This
                    // leaves a blank line before the next section, as a totals line does.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++; // New Line
                }
                else
                    printUninvoicedTotals();
            }

            //Printing the Expenses
            if (mExpenses)
            {
                // Fills the same slot as the product fragment, giving the expense type name at
                // index 6.
                lSelectStr = "(SELECT (GarletorExpenseTypes.Name) FROM " +
                            "GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                lTypeWhereStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";

                printUninvoicedHeader("Expenses");
                if (!UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lTypeWhereStr, lJoinStr, lOrderStr, false))
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++; // New Line
                }
                else
                { printUninvoicedTotals(); }
                
            }

            //Printing the Payments
            if (mPayments)
            {
                // Fills the same slot again, giving the payment type name at index 6.
                lSelectStr = "(SELECT (GarletorPaymentTypes.Name)  FROM " +
                            "GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                lTypeWhereStr = " AND SdTransactions.PaymentTypeID IS NOT NULL ";

                printUninvoicedHeader("Payments");
                if (!UninvoicedTransactions(mStartDate, mEndDate, lSelectStr, lWhereStr + lTypeWhereStr, lJoinStr, lOrderStr, false))
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++; // New Line
                }
                else
                { printUninvoicedTotals(); }
            }
            

         }

        /// <summary>
        /// Writes the bold section title on the current row, then a bold heading row of twelve
        /// columns: Effective, Capture Date, Folio, Arrival, Departure, Guest, the section name,
        /// Description, Company, Tax, Amount and User. Widths, formats and alignments are set on
        /// whole columns, so each later section applies the same settings again. It leaves mRow on
        /// the first data row and mCol at 1.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
             mCol = 1;
             mExcelView.setPageOrientation(true);
             mExcelView.setRowFontBold(mRow);
             mExcelView.setCellValue(mRow++, mCol, pString);

             // Sets the small font and left alignment on all twelve columns first; Tax and Amount
             // are switched to right alignment further down.
             for (int i = 1; i <= 12; i++)
             {
                 mExcelView.setColFontSize(i, 8);
                 mExcelView.setColAlignment(i, HorizontalAlignment.Left);
             }

             // mRow was advanced by the title write, so this marks the heading row, not the title
             // row.
             mExcelView.addRowToColumnHeadersRange(mRow);

             mExcelView.setRowFontBold(mRow);
             //Effective Date
             mExcelView.setColWidth(mCol, 10);
             mExcelView.setColFormat(mCol, "dd/MM/yyyy");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Effective");

             //Capturing Date
             mExcelView.setColWidth(mCol, 18);
             mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Capture Date");

             //Folio 
             mExcelView.setColWidth(mCol, 8);
             mExcelView.setColFormat(mCol, "0");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Folio");

             //Arrival
             mExcelView.setColWidth(mCol, 10);
             mExcelView.setColFormat(mCol, "dd/MM/yyyy");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Arrival");

             //Departure
             mExcelView.setColWidth(mCol, 10);
             mExcelView.setColFormat(mCol, "dd/MM/yyyy");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Departure");

             //Guest
             mExcelView.setColWidth(mCol, 15);
             // The "@" format makes the column text, so names and comments are not read as numbers
             // or dates.
             mExcelView.setColFormat(mCol, "@");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Guest");

             //Product/Expense/Payment
             mExcelView.setColWidth(mCol, 25);
             mExcelView.setColFormat(mCol, "@");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             // Column 7 is headed with the section name, matching the fragment that fills it.
             mExcelView.setCellValue(mRow, mCol++, pString);

             //Comments
             mExcelView.setColWidth(mCol, 25);
             mExcelView.setColFormat(mCol, "@");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Description");

             //Company
             mExcelView.setColWidth(mCol, 15);
             mExcelView.setColFormat(mCol, "@");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "Company");

             //Tax
             mExcelView.setColWidth(mCol, 12);
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
             // Tax and Amount, columns 10 and 11, use the sheet's currency format;
             // printUninvoicedTotals writes its sums into these same two columns.
             mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
             mExcelView.setCellValue(mRow, mCol++, "Tax");

             //Amnount
             mExcelView.setColWidth(mCol, 12);
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
             mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
             mExcelView.setCellValue(mRow, mCol++, "Amount");

             //User
             mExcelView.setColWidth(mCol, 15);
             mExcelView.setColFormat(mCol, "@");
             mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
             mExcelView.setCellValue(mRow, mCol++, "User");


             mRow++; //New Line
             mCol = 1; //Start at the beginning
         }

         /// <summary>
         /// Runs the query for one section and writes one row per record from the current cursor,
         /// adding tax and amount into the running totals. It returns true only if at least one row
         /// was written, found by comparing mRow with its value on entry. pSelectStr, pWhereStr,
         /// pJoinStr and pOrderStr are pasted into the SQL text as given.
         /// </summary>
         private bool UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
         {
             decimal Amount = 0;
             int RowCount = mRow;
             string SqlString;
             // Moves the end bound to the last second of the end day, so the inclusive test in
             // getDateString takes the whole day. An end value at 14:00 becomes midnight of the
             // next day and then 23:59:59 of the end day.
             pEndDate = pEndDate.Date.AddDays(1.00);
             pEndDate = pEndDate.AddSeconds(-1.00);



             // Result columns by index are: 0 effective date, 1 created date, 2 reservation ID, 3
             // arrival, 4 departure, 5 guest, 6 the section fragment, 7 comments, 8 account name,
             // 9 Tax1, 10 amount, 11 user name. The loop below reads them by position, so any
             // change to the select list must keep this order. The venue ID is placed in the text,
             // while the two dates go in as parameters.
             SqlString = "SELECT " +
                        " SdTransactions.DateEffective, " +
                        "SdTransactions.DateCreated, " +
                        "SdTransactions.ReservationID, " +
                        "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) " +
                        "WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL), " +
                        " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK)" +
                        "  WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL), " +
                        " (SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname " +
                        "  + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = " +
                        "(SELECT SdReservations.ContactID  FROM SdReservations " +
                        "WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                        pSelectStr +
                        " SdTransactions.Comments , " +
                        "(SELECT  " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = " +
                        "SdTransactions.AccountID) AS AccountName, " +
                        "(SdTransactions.Tax1) , "+
                        "SdTransactions.Amount, " +
                        "(SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers " +
                        "WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName " +
                        "FROM SdTransactions WITH (NOLOCK) " +
                        pJoinStr +
                        " WHERE " +
                        "SdTransactions.TransactionID NOT IN ( " +
                        "SELECT TransactionID  FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = "
                        + DatabaseHandler.SQLBoolean(pIsCancelledInv) +" ) " +
                        "AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID.ToString() +
                        " AND SdTransactions.Cancel_TransactionID IS NULL" +
                        getDateString() + pWhereStr + pOrderStr;



            try
            {
                List<Structs.DBParam> lParams = new List<Structs.DBParam>();

                Structs.DBParam lItem = new Structs.DBParam();

                lItem = new Structs.DBParam();
                lItem.Name = "@StartDate";
                lItem.DBType = DbType.DateTime;
                // The start bound is cut to midnight, so the whole start day is included.
                lItem.Value = pStartDate.Date;
                lParams.Add(lItem);

                lItem = new Structs.DBParam();
                lItem.Name = "@EndDate";
                lItem.DBType = DbType.DateTime;
                lItem.Value = pEndDate;
                lParams.Add(lItem);


                // Both parameters are supplied for the @StartDate and @EndDate names used in
                // getDateString.
                DataTable lDataRecords = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(SqlString, lParams));
                    // Each record fills one row left to right across columns 1 to 12. A folio of
                    // zero or below, or an arrival or departure equal to SqlDateTime.MinValue,
                    // leaves the cell blank while mCol still moves on, keeping later cells under
                    // their headings.
                    foreach (DataRow lRecord in lDataRecords.Rows)
                     {
                               //Effective date
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRecord[0]).ToString(""));

                               //Capture date
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRecord[1]).ToString(""));

                               //Folio
                               mExcelView.setCellValue(mRow, mCol++, (SBase.Utils.SQLObjectGetId(lRecord[2]) > 0 ? SBase.Utils.SQLObjectGetId(lRecord[2]).ToString() : ""));

                               //Arrival
                               if (SBase.Utils.SQLObjectGetDateTime(lRecord[3]) != SqlDateTime.MinValue)
                                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRecord[3]).ToString(""));
                               else mCol++;

                               //Departure
                               if (SBase.Utils.SQLObjectGetDateTime(lRecord[4]) != SqlDateTime.MinValue)
                                   mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRecord[4]).ToString(""));
                               else mCol++;

                               //Guest
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRecord[5]).Trim());

                               //Product Code
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRecord[6]).Trim());

                               //Comments
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRecord[7]).Trim());

                               //Accounts
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRecord[8]).Trim());

                               //tax
                               Amount = SBase.Utils.SQLObjectGetDecimal(lRecord[9]);
                               // The tax total grows by each row's value; with rows of 1.50 and
                               // 2.00 it reaches 3.50 for the totals line.
                               mTotalUnInvTax = mTotalUnInvTax + Amount;
                               mExcelView.setCellValue(mRow, mCol++, Amount);

                               //Amount
                               Amount = SBase.Utils.SQLObjectGetDecimal(lRecord[10]);
                               // Keeps the same running sum for the amount column.
                               mTotalUnInvAmount = mTotalUnInvAmount + Amount;
                               mExcelView.setCellValue(mRow, mCol++, Amount);

                               //User
                               mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRecord[11]).Trim());


                               // The next record starts on a new row at column 1.
                               mRow++;
                               mCol = 1;
                     }

            }
            catch (Exception ex)
            {
                // The error is wrapped in a new exception with the same message and the original
                // as its inner exception. The report call then fails and no totals are written.
                throw new Exception(ex.Message, ex);
            }

            // mRow rises once per record, so an unchanged row means the query returned nothing.
            if (RowCount == mRow)
                return false;
            else return true;     


         }

            /// <summary>
            /// Both bounds are inclusive, and the parameter names must match those added in
            /// UninvoicedTransactions.
            /// </summary>
            private string getDateString()
            {
                return (" AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ");
            }

         /// <summary>
         /// Writes Totals in bold in column 1, with the tax sum in column 10 and the amount sum in
         /// column 11 of the same row. It then clears both sums and moves down two rows, so a blank
         /// line separates it from the next section.
         /// </summary>
         private void printUninvoicedTotals()
         {
             mCol = 1;
             mExcelView.setRowFontBold(mRow);
             mExcelView.setCellValue(mRow, mCol, "Totals");
             
             // Column 10 is where the header put Tax, with Amount right after it.
             mCol = 10;
             mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax); 
             mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount); 
             
             mTotalUnInvAmount = 0;
             mTotalUnInvTax = 0;

             mCol = 1;
             mRow++; // New Line
         }



    }
}
