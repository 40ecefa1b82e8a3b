using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using Xunit;

namespace Lordalia.Tests
{
    public class BelraBexTests
    {
        private static string daysAgo(int pDays)
        {
            return "'" + DateTime.Today.AddDays(-pDays).ToString("yyyy-MM-dd") + " 10:00:00'";
        }

        [Fact]
        public void AnAccountsBalanceIsAgedByTheDatesOfItsTransactions()
        {
            TestDatabase.Fresh(
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 100, " + daysAgo(5) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, -20, " + daysAgo(0) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 50, " + daysAgo(30) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 25, " + daysAgo(89) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 10, " + daysAgo(90) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 5, " + daysAgo(200) + ")",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (2, 999, " + daysAgo(1) + ")");

            DebtorAgeing lAgeing = SdhDebtor.GetDebtorAgeingDebtor(1).Single();
            Assert.Equal(new[] { 80m, 50m, 25m, 10m, 5m, 170m }, new[] { lAgeing.current, lAgeing.days30, lAgeing.days60, lAgeing.days90, lAgeing.days120, lAgeing.balance });
        }

        [Fact]
        public void ACashUpsTotalsSplitSalesPostingsPaymentsAndGratuities()
        {
            TestDatabase.Fresh(
                "INSERT INTO SdlCategories (CategoryID, Name) VALUES (1, 'Food'), (2, 'Drinks')",
                "INSERT INTO SXCashUps (CashUpNumber, UserID, CashUpDate, FloatReceived, EmployeeCommissions) VALUES (7, 5, " + daysAgo(0) + ", 200, 12)",
                "INSERT INTO SXCashUps (CashUpNumber, UserID, CashUpDate, FloatReceived, EmployeeCommissions) VALUES (6, 5, " + daysAgo(1) + ", 0, 0)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, CategoryID, ProductID, Amount) VALUES (7, 5, 1, 10, 100)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, CategoryID, LevyID, Amount) VALUES (7, 5, 1, 3, 10)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, CategoryID, ProductID, Amount, AccountID) VALUES (7, 5, 2, 11, 50, 3)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, ExpenseTypeID, Amount) VALUES (7, 5, 5, -5)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, ProductID, Amount) VALUES (7, 5, 2, 8)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, PaymentTypeID, Amount) VALUES (7, 5, 1, -60), (7, 5, 2, -40), (7, 5, 4, -3), (7, 5, 11, -10), (7, 5, 20, 15)",
                "INSERT INTO SdTransactions (CashUpNumber, UserID, ProductID, Amount) VALUES (6, 5, 10, 1000)");

            CashupManagement.ManagementUsersData lData = CashupManagement.LoadPerUserCashUp(5, "", DateTime.Today, new List<int> { 5 }).Single();
            Assert.Equal(7, lData.CashupNumberID);
            Assert.Equal(new[] { "160.00", "50.00", "-5.00", "155.00", "8.00" }, new[] { lData.Sales, lData.Posting, lData.Expenses, lData.Revenue, lData.Grautities });
            Assert.Equal(new[] { "60.00", "40.00", "3.00", "10.00", "113.00" }, new[] { lData.Cash, lData.CreditCard, lData.Transfer, lData.OtherTotalPayment, lData.TotalPayments });
            Assert.Equal(new[] { "0.00", "200.00", "12.00" }, new[] { lData.Balance, lData.floatReceived, lData.EmployeeCommissions });

            Cashup.CashUpContentModel lContent = Cashup.LoadCashUpTransNew(5, 7, false);
            Assert.Equal(new[] { "Food 100", "Levies 10", "Drinks 50" }, lContent.DropDownItems.Sales.Item.Select(I => I.Category + " " + I.Amount.ToString("0")));
            Assert.Equal(new[] { "Drinks 50" }, lContent.DropDownItems.PostedSales.Item.Select(I => I.Category + " " + I.Amount.ToString("0")));
        }

        [Fact]
        public void OrdersAndPlatingSetTheFlagsOfTheirTransactionsOnly()
        {
            TestDatabase.Fresh(
                "INSERT INTO SdTransactions (PosTabID, ProductID, POSPrinted, IsVoid) VALUES (1, 10, 0, 0), (1, 11, 1, 0), (1, 12, 0, 1), (2, 10, 0, 0)");

            Assert.True(SdhTransaction.UpdatePOSPrinted(1, false));
            SdhTransaction lPlate = new SdhTransaction();
            Assert.True(lPlate.Load(2));
            Assert.True(SdhTransaction.updatePOSPlated(1, new List<SdhTransaction> { lPlate }));

            DataTable lFlags = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT POSPrinted, POSPlated FROM SdTransactions ORDER BY TransactionID"));
            Assert.Equal(new[] { "1 0", "1 1", "0 0", "0 0" }, lFlags.Rows.Cast<DataRow>().Select(R => Convert.ToInt32(R[0]) + " " + (R[1] is DBNull ? 0 : Convert.ToInt32(R[1]))));
        }

        [Fact]
        public void CachedListsLoadAgainAfterResetAll()
        {
            TestDatabase.Fresh(
                "INSERT INTO SdVenues (VenueID, Name, DefaultTaxID) VALUES (1, 'Lordalia Lodge', 1)",
                "INSERT INTO SdlTaxes (TaxID, Name, Percentage) VALUES (1, 'VAT', 15)",
                "INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (1, 'Cash', 1)");
            GarletorCache.ResetAll();
            Assert.Equal("Lordalia Lodge", SdlCache.ActiveVenue.Name);
            Assert.Equal("VAT", SdlCache.GetDefaultTaxName());
            Assert.Single(SdlCache.PaymentTypes);

            TestDatabase.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (2, 'Card', 1)", "UPDATE SdVenues SET Name='Lordalia Hotel'");
            Assert.Single(SdlCache.PaymentTypes);
            SdlCache.ResetAll();
            Assert.Equal(2, SdlCache.PaymentTypes.Count);
            Assert.Equal("Lordalia Hotel", SdlCache.ActiveVenue.Name);
        }
    }
}
