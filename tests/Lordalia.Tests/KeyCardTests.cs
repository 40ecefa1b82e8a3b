/*
 * Drives the key card setup dialog through its private controls. It checks that the dialog loads
 * the stored interface settings and writes changes to the SdlInterfaces table, the registry and
 * SdlCache. It also checks that picking the provider at index 3 swaps the device text box for that
 * provider's combo boxes, whose choices fill the device, user type and user group.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SdlBase;
using SuhVingCardInterface;
using Xunit;

namespace Lordalia.Tests
{
    public class KeyCardTests
    {
        /// <summary>
        /// Seeds one interface row with provider 2 and device 3, and deletes the registry key so a
        /// value saved by an earlier test cannot satisfy the registry check.
        /// </summary>
        private static KeyCardSetup openDialog()
        {
            TestDatabase.Fresh("INSERT INTO SdVenues (VenueID, Name) VALUES (1, 'Lordalia Lodge')",
                "INSERT INTO SdlInterfaces (VenueID, ThirdPartyServer, KeyCardProvider, KeyCardHostName, KeyCardPortNumber, KeyCardLicenseCode, KeyCardApplicationName, KeyCardUserGroup, KeyCardUserType, " +
                    "KeyCardDeviceID, KeyCardTrackOnly, AllowDuplicateKeyCards, PreventNonZeroCutCard) VALUES (1, 'http://127.0.0.1:1700', 2, 'lockhost', 7001, '1234', 'Lordalia', 'Front Desk', 'Reception', 3, 1, 1, 0)");
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Lordalia\LO1", false);
            KeyCardSetup lDialog = new KeyCardSetup();
            // Showing the dialog and pumping messages lets its load handlers run before the test
            // reads the controls.
            lDialog.Show();
            Application.DoEvents();
            return lDialog;
        }

        private static T control<T>(KeyCardSetup pDialog, string pName)
        {
            // The controls are private instance fields, so they are reached by reflection; a
            // misspelt name makes GetField return null and the call throw.
            return (T)typeof(KeyCardSetup).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pDialog);
        }

        [Fact]
        public void TheDialogShowsTheStoredSettingsAndSavesTheChangesToTheDatabaseAndRegistry()
        {
            KeyCardSetup lDialog = openDialog();
            Assert.Equal("Ving", control<ComboBox>(lDialog, "cmbKeyCardProviders").Text);
            Assert.Equal("lockhost", control<TextBox>(lDialog, "textBoxHostName").Text);
            // Device 3 is shown padded to two digits.
            Assert.Equal("03", control<TextBox>(lDialog, "textBoxDeviceID").Text);

            control<ComboBox>(lDialog, "cmbKeyCardProviders").SelectedIndex = 1;
            control<TextBox>(lDialog, "textBoxHostName").Text = "saltohost";
            control<TextBox>(lDialog, "textBoxPortNumber").Text = "7002";
            control<TextBox>(lDialog, "textBoxDeviceID").Text = "07";
            control<Button>(lDialog, "buttonSave").PerformClick();

            // Index 1 is stored as provider 1, with the new host and port.
            Assert.Equal(new[] { "1 saltohost 7002" }, SlipTests.column("SELECT CAST(KeyCardProvider AS NVARCHAR(10)) + ' ' + KeyCardHostName + ' ' + CAST(KeyCardPortNumber AS NVARCHAR(10)) FROM SdlInterfaces"));
            Assert.Equal("07", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Lordalia\LO1").GetValue("SaltoCardID"));
            Assert.Equal("saltohost", SdlCache.Interfaces.KeyCardHostName);
        }

        [Fact]
        public void ChoosingAdelShowsItsCombosWhichFillTheDeviceUserTypeAndGroup()
        {
            KeyCardSetup lDialog = openDialog();
            // Index 3 selects the provider whose own combos replace the device text box; messages
            // are pumped before the visibility checks.
            control<ComboBox>(lDialog, "cmbKeyCardProviders").SelectedIndex = 3;
            Application.DoEvents();
            Assert.True(control<ComboBox>(lDialog, "cmbAdelDevices").Visible);
            Assert.False(control<TextBox>(lDialog, "textBoxDeviceID").Visible);

            control<ComboBox>(lDialog, "cmbAdelDevices").SelectedIndex = 5;
            control<ComboBox>(lDialog, "cmbAdelPublishers").SelectedIndex = 2;
            control<ComboBox>(lDialog, "cmbAdelTMPublishers").SelectedIndex = 1;
            // Each combo fills a text box: device index 5 gives ID 6, and the two publisher
            // choices set the user type and the user group.
            Assert.Equal("6", control<TextBox>(lDialog, "textBoxDeviceID").Text);
            Assert.Equal("msr206", control<TextBox>(lDialog, "textBoxUserType").Text);
            Assert.Equal("ds9097u", control<TextBox>(lDialog, "textBoxUserGroup").Text);
            control<Button>(lDialog, "buttonSave").PerformClick();
            // A new dialog, not even shown, already reads back the saved device selection.
            Assert.Equal("Lock6200", control<ComboBox>(new KeyCardSetup(), "cmbAdelDevices").Text);
        }
    }
}
