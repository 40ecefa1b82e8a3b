/*
 * Checks report builders against a small seeded database. seed always writes the same venue, user,
 * title, two contacts and five accounts, then appends each test's own rows. rows flattens a report
 * section into strings of cell texts joined by "|", so whole sections can be compared at once. The
 * tests rely on identity columns numbering rows from 1 in insertion order, which is how later
 * inserts refer to earlier contacts, accounts, reservations and transactions. Money cells carry
 * the venue's "R" symbol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using ClosedXML.Excel;
using TorteBex;
using TorteBex.Debtors;
using TorteBex.Other;
using TorteBex.Patron_and_Employee_Accounts;
using Xunit;

namespace Lordalia.Tests
{
    public class TorteBexTests
    {
        /// <summary>
        /// A fixed as-at date used for aging and as the report end date, so the day counts behind
        /// the expected buckets never depend on the clock.
        /// </summary>
        private static readonly DateTime mAsAt = new DateTime(2026, 6, 30);

        private static void seed(params string[] pMore)
        {
            // The base rows come first so the extra statements can refer to their IDs. The five
            // accounts get types 2, 2, 7, 2 and 1, and only the second account has a comment.
            TestDatabase.Fresh(new[]
            {
                "INSERT INTO SdVenues (VenueID, Name, CurrencySymbol) VALUES (1, 'Lordalia Lodge', 'R')",
                "INSERT INTO SdUsers (UserID, Firstname, Lastname) VALUES (5, 'Thandi', 'Mokoena')",
                "INSERT INTO SdlLookupTitles (TitleID, Name, IsActive) VALUES (1, 'Mr', 1)",
                "INSERT INTO SdContacts (TitleID, Firstname, Lastname) VALUES (1, 'John', 'Smith'), (NULL, 'Ann', 'Lee')",
                "INSERT INTO SdAccounts (Name, AccountTypeID, Comments) VALUES ('Zulu Travel', 2, NULL), ('Harbour Tours', 2, 'Pays on the 25th'), ('Staff Meals', 7, NULL), ('Acme', 2, NULL), ('Other', 1, NULL)"
            }.Concat(pMore).ToArray());
        }

        private static string tran(int pAccountID, decimal pAmount, string pDate)
        {
            // The time is fixed at 10:00, so only the date decides which aging column a row falls
            // into. No venue is set on these rows.
            return "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (" + pAccountID + ", " + pAmount + ", '" + pDate + " 10:00:00')";
        }

        private static string[] rows(Report.Section pSection)
        {
            // TrimEnd drops trailing empty cells, so rows with a blank last cell come out shorter
            // than the column list. A leading blank, such as a totals row's empty name, is kept.
            return pSection.Rows.Select(R => string.Join("|", R.Cells.Select(C => C.Text)).TrimEnd('|')).ToArray();
        }

        [Fact]
        public void ThePatronAccountsReportsShowTheCompanyAccountsAgedAsAtTheDate()
        {
            // Relative to the as-at date, account 1's rows are 1, 10 and 46 days old. Current gets
            // 100 + 40 = 140, 30 Days gets 200, and the total is 340. Account 2's rows are 149
            // days old (300, under 120 Days) and 76 days old (50, under 60 Days); its row dated
            // after the as-at date is left out, giving 350. Account 3 (type 7) is absent, and
            // account 4 nets 100 - 100 = 0 and is absent too.
            seed(tran(1, 100, "2026-06-29"), tran(1, 40, "2026-06-20"), tran(1, 200, "2026-05-15"), tran(2, 300, "2026-02-01"), tran(2, 50, "2026-04-15"), tran(2, 25, "2026-07-05"),
                tran(3, 10, "2026-06-29"), tran(4, 100, "2026-06-01"), tran(4, -100, "2026-06-02"));

            Report lReport = new PatronAccounts().PatronAccountsReport(mAsAt);
            Assert.Equal("Debtor Credit Balance Report", lReport.Title);
            Report.Section lSection = lReport.Sections.Single();
            Assert.Equal(new[] { "Debtor Name", "120 Days", "90 Days", "60 Days", "30 Days", "Current", "Total Due" }, lSection.Columns.Select(C => C.Caption));
            // Accounts come out in name order, so account 2 is listed before account 1. The last
            // row has no name and holds the column totals, 300 + 50 + 200 + 140 = 690.
            Assert.Equal(new[]
            {
                "Harbour Tours|R 300.00|R 0.00|R 50.00|R 0.00|R 0.00|R 350.00",
                "Zulu Travel|R 0.00|R 0.00|R 0.00|R 200.00|R 140.00|R 340.00",
                "|R 300.00|R 0.00|R 50.00|R 200.00|R 140.00|R 690.00"
            }, rows(lSection));
            // Only cell 6 of the totals row, the grand total, is checked for bold.
            Assert.True(lSection.Rows[2].Cells[6].Bold);

            // The custom report adds a 7 Days column at index 5 and appends the account comment as
            // a final cell. For the account without a comment, rows trims that empty cell away.
            Report lCustom = new PatronAccountsCustom().PatronAccountsCustomReport(mAsAt);
            Assert.Equal("7 Days", lCustom.Sections[0].Columns[5].Caption);
            Assert.Equal(new[]
            {
                "Harbour Tours|R 300.00|R 0.00|R 50.00|R 0.00|R 0.00|R 0.00|R 350.00|Pays on the 25th",
                "Zulu Travel|R 0.00|R 0.00|R 0.00|R 200.00|R 40.00|R 140.00|R 340.00",
                "|R 300.00|R 0.00|R 50.00|R 200.00|R 40.00|R 140.00|R 690.00"
            }, rows(lCustom.Sections[0]));
        }

        [Fact]
        public void RefundsListTheGuestAndCompanySectionsWithoutColumnHeaders()
        {
            // Reservations 1 and 2 have both a deposit and a type 30 entry. Reservations 3 and 5
            // are inactive and have only a deposit, and reservation 4 is active. Reservation 2 has
            // an agent account, so it is listed under the company instead of the guest.
            seed("INSERT INTO SdReservations (ContactID, Agent_AccountID, IsActive, DateArrival) VALUES (1, NULL, 0, '2026-06-10 00:00:00'), (2, 2, 0, '2026-06-12 00:00:00'), " +
                    "(1, NULL, 0, '2026-06-20 00:00:00'), (1, NULL, 1, '2026-06-20 00:00:00'), (1, NULL, 0, '2026-08-01 00:00:00')",
                "INSERT INTO SdTransactions (ReservationID, PaymentTypeID, ExpenseTypeID, Amount, Comments) VALUES (1, 1, NULL, -500, 'Deposit'), (1, NULL, 30, 500, 'Refund deposit'), " +
                    "(2, 1, NULL, -300, 'Deposit'), (2, NULL, 30, 300, 'Refund'), (3, 1, NULL, -200, 'Deposit'), (4, 1, NULL, -90, 'Deposit'), (5, 1, NULL, -70, 'Deposit')");

            // The arguments are positional. The last one matches the expense type of the refund
            // rows, and the expected output lists only those rows, 500 + 300 = 800.
            Report lProcessed = new RefundsReport().GetRefundsReport(new DateTime(2026, 6, 1), mAsAt, true, false, true, false, false, false, -1, 30);
            Report.Section lSection = lProcessed.Sections.Single();
            // The section has no columns. Each "Description|Amount" header is an ordinary row,
            // repeated under every reservation heading, and each heading shows the name followed
            // by the reservation ID.
            Assert.Empty(lSection.Columns);
            Assert.Equal(new[] { "Guest", "Mr John Smith-1", "Description|Amount", "Refund deposit|R 500.00", "Total|R 500.00", "Total Guests|R 500.00",
                "Company", "Harbour Tours-2", "Description|Amount", "Refund|R 300.00", "Total|R 300.00", "Total Company|R 300.00", "Grand Total|R 800.00" }, rows(lSection));
            // Row 4 is the per-reservation Total row, and its label cell is right-aligned.
            Assert.Equal(ReportBuilder.HorizontalAlignment.right, lSection.Rows[4].Cells[0].Alignment);
            // With this flag combination the guest part is dropped, and the grand total equals the
            // company total of 300.
            Assert.Equal(new[] { "Company", "Harbour Tours-2", "Description|Amount", "Refund|R 300.00", "Total|R 300.00", "Total Company|R 300.00", "Grand Total|R 300.00" },
                rows(new RefundsReport().GetRefundsReport(new DateTime(2026, 6, 1), mAsAt, true, false, false, false, true, false, -1, 30).Sections.Single()));
            // With this combination the company heading and zero totals still appear, even though
            // no reservation is listed.
            Assert.Equal(new[] { "Company", "Total Company|R 0.00", "Grand Total|R 0.00" },
                rows(new RefundsReport().GetRefundsReport(new DateTime(2026, 6, 1), mAsAt, true, false, false, true, false, false, -1, 30).Sections.Single()));

            // Reservations 3 and 5 appear although the range passed is only today. Reservations 1
            // and 2 have type 30 entries and reservation 4 is active; none of them is listed.
            // Negative deposits print as "-R", giving -200 - 70 = -270.
            Report lUnprocessed = new RefundsReport().GetRefundsReport(DateTime.Today, DateTime.Today, false, true, false, false, false, true, -1, -1);
            Assert.Equal(new[] { "Guest", "Mr John Smith-3", "Description|Amount", "Deposit|-R 200.00", "Total|-R 200.00", "Mr John Smith-5", "Description|Amount", "Deposit|-R 70.00",
                "Total|-R 70.00", "Total Guests|-R 270.00", "Grand Total|-R 270.00" }, rows(lUnprocessed.Sections.Single()));
        }

        [Fact]
        public void UninvoicedTransactionsGiveASectionForEachHeaderRow()
        {
            // Transaction 2 is linked to a non-cancelled invoice. Transaction 4's link is
            // cancelled, so it still counts as uninvoiced. Transactions 5 (venue 2), 6 (after the
            // end date) and 3 (account 5) are not expected in the output.
            seed("INSERT INTO SdlProducts (Name, Description) VALUES ('Room 101', 'Sea view')",
                "INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (1, 'Cash', 1)",
                "INSERT INTO SdReservations (ContactID, DateArrival, DateDepart) VALUES (1, '2026-06-04 14:00:00', '2026-06-07 10:00:00')",
                "INSERT INTO SdTransactions (VenueID, AccountID, ProductID, PaymentTypeID, ReservationID, Tax1, Amount, Comments, UserID, DateEffective, DateCreated) VALUES " +
                    "(1, 2, 1, NULL, 1, 15, 115, 'Room', 5, '2026-06-05 00:00:00', '2026-06-05 10:30:00'), (1, 3, 1, NULL, NULL, 6.5, 50, 'Lunch', 5, '2026-06-05 00:00:00', '2026-06-05 12:00:00'), " +
                    "(1, 5, 1, NULL, NULL, 1, 9, 'Other', 5, '2026-06-05 00:00:00', '2026-06-05 12:00:00'), (1, 3, NULL, 1, NULL, 0, -40, 'Paid', 5, '2026-06-06 00:00:00', '2026-06-06 09:00:00'), " +
                    "(2, 2, 1, NULL, NULL, 1, 7, 'Venue 2', 5, '2026-06-05 00:00:00', '2026-06-05 12:00:00'), (1, 2, 1, NULL, NULL, 1, 8, 'Late', 5, '2026-07-05 00:00:00', '2026-07-05 12:00:00')",
                "INSERT INTO SxInvoiceTransaction (TransactionID, IsCancelled) VALUES (2, 0), (4, 1)");

            // Each section after the first ends with the heading row of the next section:
            // "Charges" sits alone in section 0, "Expenses" closes section 1 and "Payments" closes
            // section 2.
            Report lReport = new UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(new DateTime(2026, 6, 1), mAsAt, true, true, true);
            Assert.True(lReport.Landscape);
            Assert.Equal(4, lReport.Sections.Count);
            Assert.Equal(new[] { "Charges" }, rows(lReport.Sections[0]));
            Assert.Equal(new[] { "Effective", "Capture Date", "Folio", "Arrival", "Departure", "Guest", "Charges", "Description", "Company", "Tax", "Amount", "User" },
                lReport.Sections[1].Columns.Select(C => C.Caption));
            // Dates print day first, and the capture date has two spaces before the time. The
            // folio is the reservation ID, and the arrival and departure come from that
            // reservation. The guest column shows the contact's first and last name, and the
            // product shows as name, dash, description. The user is the full name of user 5.
            Assert.Equal(new[] { "05/06/2026|05/06/2026  10:30:00|1|04/06/2026|07/06/2026|John Smith|Room 101 - Sea view|Room|Harbour Tours|R 15.00|R 115.00|Thandi Mokoena",
                "Totals|||||||||R 15.00|R 115.00", "Expenses" }, rows(lReport.Sections[1]));
            // Expense rows are expected to be empty here, so this section holds only the
            // placeholder row.
            Assert.Equal(new[] { "No Values Returned", "Payments" }, rows(lReport.Sections[2]));
            // In the payments section, column 6 is captioned Payments and shows the payment type
            // name, Cash, in place of a product.
            Assert.Equal("Payments", lReport.Sections[3].Columns[6].Caption);
            Assert.Equal(new[] { "06/06/2026|06/06/2026  09:00:00|||||Cash|Paid|Staff Meals|R 0.00|-R 40.00|Thandi Mokoena", "Totals|||||||||R 0.00|-R 40.00" }, rows(lReport.Sections[3]));
        }

        [Fact]
        public void TheGLCodesWorkbookKeepsLeadingZerosAndNamesTheRevenueCentre()
        {
            // Only revenue ID 1 is used by a row; ID 2 is seeded to show that the lookup is by ID.
            seed("INSERT INTO SdlLookupPOSRevenue (POSRevenueID, Name) VALUES (1, 'Rooms'), (2, 'Bar')");
            GarletorGLCodesWeb lCodes = new GarletorGLCodesWeb();
            lCodes.TableData.Add(new GarletorGLCodesWeb.Row { Name = "0123", PosRevenueID = 1, GLAccount = "04000", GLAccountDescription = "Room revenue", GLType = "Income" });
            lCodes.TableData.Add(new GarletorGLCodesWeb.Row { Name = "Steak", PosRevenueID = 0, GLAccount = "4100/01", GLAccountDescription = "Food", GLType = "Income" });

            // The exported bytes are reopened from memory and the sheet is found by its name,
            // GlCodes.
            IXLWorksheet lSheet = new XLWorkbook(new MemoryStream(new ExportGLCodes(lCodes).GetBytes())).Worksheet("GlCodes");
            Func<int, string> lRow = R => string.Join("|", Enumerable.Range(1, 5).Select(C => lSheet.Cell(R, C).GetString()));
            // A revenue ID of 0 matches no lookup row and leaves the revenue centre blank. The
            // leading zeros in "0123" and "04000" survive the round trip.
            Assert.Equal(new[] { "Lordalia Product Code|Revenue Centre|GL Account Code|GL Account Description|GL Account Type", "0123|Rooms|04000|Room revenue|Income", "Steak||4100/01|Food|Income" },
                new[] { lRow(1), lRow(2), lRow(3) });
            // The GL account cell is stored as text, not as a number, which is why the leading
            // zero is kept.
            Assert.Equal(XLDataType.Text, lSheet.Cell(2, 3).DataType);
        }

        [Fact]
        public void TheEmployeeReportSaysWhichSecuritiesTheEmployeeHas()
        {
            // Three securities are seeded, and only IDs 1 and 3 are granted.
            seed("INSERT INTO SdlAppSecurities (AppSecurityID, Name, Description) VALUES (1, 'Refunds', 'Process refunds'), (2, 'Cash-up', 'Close a cash-up'), (3, 'Reports', 'Run reports')");

            Report lReport = new EmployeeSettingsReport().GetEmployeeReport(5, new List<int> { 1, 3 });
            Assert.Equal(new[] { "Security settings for employee : Thandi Mokoena" }, lReport.Titles);
            Assert.Equal(new[] { "Allow", "S-ID", "Name", "Description" }, lReport.Sections[0].Columns.Select(C => C.Caption));
            // Every seeded security is listed in ID order, with "Yes" where its ID is in the
            // granted list and "No" where it is not.
            Assert.Equal(new[] { "Yes|1|Refunds|Process refunds", "No|2|Cash-up|Close a cash-up", "Yes|3|Reports|Run reports" }, rows(lReport.Sections[0]));
        }
    }
}
