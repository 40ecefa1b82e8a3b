/*
 * Runs two spreadsheet reports end to end. Each test seeds a fresh database. It then calls export,
 * which fills the report form's private controls by reflection, clicks export and reads the first
 * sheet of the written workbook back as rows of seven cells joined by "|". The assertions compare
 * these strings, so every expected cell counts, including empty ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using SuReports;
using Xunit;

namespace Lordalia.Tests
{
    public class SuReportsTests
    {
        private static string[] export(int pReport)
        {
            // Each call gets a new file name, so exports from different tests never share a file.
            // The path is typed into the form's text box instead of being picked in a dialog.
            string lFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            using (SuhExcelForm lForm = new SuhExcelForm())
            {
                // Showing the form makes the button visible, and PerformClick raises Click only
                // when the button can be selected.
                lForm.Show();
                field<ComboBox>(lForm, "comboBoxReport").SelectedIndex = pReport;
                field<DateTimePicker>(lForm, "dateTimePickerStart").Value = new DateTime(2026, 11, 1);
                field<DateTimePicker>(lForm, "dateTimePickerEnd").Value = new DateTime(2026, 11, 30);
                field<TextBox>(lForm, "textBoxFile").Text = lFile;
                // The click runs the export on this thread. The file is therefore written before
                // the form is disposed and the workbook is opened.
                field<Button>(lForm, "buttonExport").PerformClick();
            }
            using (XLWorkbook lWorkbook = new XLWorkbook(lFile))
            {
                // Cells 1 to 7 are read even when blank, so a missing value shows up as an empty
                // segment between pipes, as in the expected row with no email and no account.
                return lWorkbook.Worksheet(1).RowsUsed().Select(R => string.Join("|", R.Cells(1, 7).Select(C => C.GetString()))).ToArray();
            }
        }

        private static T field<T>(SuhExcelForm pForm, string pName)
        {
            // Reads a non-public instance field by its name. If the name is wrong, GetField
            // returns null and the GetValue call throws.
            return (T)typeof(SuhExcelForm).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);
        }

        [Fact]
        public void TheCRMReportMergesEachEmailsStays()
        {
            // Contact 1 has two in-range stays of 2 and 3 nights, paid 200 + 300 + 50. That gives
            // 5 nights, 2 reservations and 550, and the account name comes from the one stay that
            // carries it. Contact 1's stay after the end date, with its 999 payment, is left out.
            // Contact 2's inactive reservation is also left out, leaving 1 night and 80. Contact 3
            // has no email and no payments but still gets a row showing 0.
            TestDatabase.Fresh("INSERT INTO SdVenues (VenueID, Name) VALUES (1, 'Lordalia Lodge')",
                "INSERT INTO SdAccounts (Name) VALUES ('Harbour Tours')",
                "INSERT INTO SdContacts (Firstname, Lastname, EmailAddress) VALUES ('Ann', 'Lee', 'ann@example.com'), ('Bob', 'Roe', 'bob@example.com'), ('Cid', 'Dee', NULL)",
                "INSERT INTO SdReservations (ContactID, Other_AccountID, DateArrival, DateDepart, IsActive, NoShow, TempStorage, VenueID) VALUES " +
                    "(1, 1, '2026-11-01', '2026-11-03', 1, 0, 0, 1), (1, NULL, '2026-11-10', '2026-11-13', 1, 0, 0, 1), (2, NULL, '2026-11-20', '2026-11-21', 1, 0, 0, 1), " +
                    "(3, NULL, '2026-11-05', '2026-11-06', 1, 0, 0, 1), (1, NULL, '2026-12-05', '2026-12-06', 1, 0, 0, 1), (2, NULL, '2026-11-07', '2026-11-08', 0, 0, 0, 1)",
                "INSERT INTO SdTransactions (ReservationID, PaymentTypeID, Amount, VenueID) VALUES (1, 1, 200, 1), (2, 2, 300, 1), (2, 1, 50, 1), (3, 1, 80, 1), (5, 1, 999, 1)");
            Assert.Equal(new[]
            {
                "Guest First Name|Guest Last name|Email|Booked By|Room Nights|No of Reservations|Total Spent",
                "Cid|Dee|||1|1|0",
                "Ann|Lee|ann@example.com|Harbour Tours|5|2|550",
                "Bob|Roe|bob@example.com||1|1|80"
            }, export(0));
        }

        [Fact]
        public void TheRetainedCreditsReportTotalsGuestAndCompanyCredits()
        {
            // Only the expense type 13 rows at venue 1 are expected. The two contact rows add to
            // 120 + 30 = 150 and the account row to 500. The type 5 row and both venue 2 rows are
            // not counted.
            TestDatabase.Fresh("INSERT INTO SdVenues (VenueID, Name) VALUES (1, 'Lordalia Lodge')",
                "INSERT INTO SdAccounts (Name) VALUES ('Harbour Tours')",
                "INSERT INTO SdContacts (Firstname, Lastname) VALUES ('Ann', 'Lee')",
                "INSERT INTO SdTransactions (VenueID, ExpenseTypeID, ContactID, AccountID, Amount, Comments, DateEffective) VALUES (1, 13, 1, NULL, 120, 'Deposit kept', '2026-11-02'), " +
                    "(1, 13, 1, NULL, 30, 'No-show', '2026-11-09'), (1, 13, NULL, 1, 500, 'Cancelled event', '2026-11-15'), (1, 5, 1, NULL, 99, 'Discount', '2026-11-15'), (2, 13, 1, NULL, 40, 'Venue 2', '2026-11-03'), (2, 13, NULL, 1, 60, 'Venue 2', '2026-11-16')");
            string[] lRows = export(1);
            Assert.Equal("Guest", lRows[0].Split('|')[0]);
            // Rows 2 to 4 are the guest entries and their total. Only cells 2 to 4 of each row are
            // compared, and row 1, which follows the heading, is not checked.
            Assert.Equal(new[] { "Deposit kept|Ann Lee|120", "No-show|Ann Lee|30", "|Total|150" }, lRows.Skip(2).Take(3).Select(R => string.Join("|", R.Split('|').Skip(1).Take(3))));
            Assert.Equal("Company", lRows[5].Split('|')[0]);
            // The company block is laid out the same way: heading in row 5, row 6 unchecked, then
            // the entry and its total.
            Assert.Equal(new[] { "Cancelled event|Harbour Tours|500", "|Total|500" }, lRows.Skip(7).Take(2).Select(R => string.Join("|", R.Split('|').Skip(1).Take(3))));
        }
    }
}
