/*
 * Tests of DayEndAnalysisClass's accounting summary export and trial balance reports. Each report
 * is built from an AccountingExportStruct made by summaryData or trialData, together with a recon
 * ID and a report type. In the results, DayEnd keeps only that recon's transactions, while
 * CloseAndPost takes every recon. Rows are looked up by their Tag.GLCode and rendered as strings,
 * so each expected total can be compared in one assertion. export gives the database a single
 * venue whose deposit code DEP is the debtor expected on deposit rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using Xunit;

namespace Lordalia.Tests
{
    public class DayEndTests
    {
        /// <summary>
        /// Transactions are dated three hours before this close, which keeps them on the closing
        /// day. Deposits are moved to later dates one by one.
        /// </summary>
        private static readonly DateTime mClose = new DateTime(2026, 12, 10, 23, 0, 0);

        /// <summary>
        /// Sets a 15% rate when tax is given. TaxID is 1 for taxed lines, 0 for payments and 2 for
        /// untaxed sales, so tran(5, "8400", -300, 0, 0, 2) gets TaxID 0.
        /// </summary>
        private static AccountingTransStruct tran(int pReconID, string pGLCode, decimal pAmount, decimal pTax, int pExpenseTypeID = 0, int pPaymentTypeID = 0)
        {
            return new AccountingTransStruct { ReconID = pReconID, GLCode = pGLCode, GLDescription = pGLCode + " description", Amount = pAmount, TaxAmount = pTax,
                TaxPercentage = pTax != 0 ? 15 : 0, TaxID = pTax != 0 ? 1 : pPaymentTypeID > 0 ? 0 : 2, ExpenseTypeID = pExpenseTypeID, PaymentTypeID = pPaymentTypeID, EffectiveDate = mClose.AddHours(-3) };
        }

        /// <summary>
        /// Refreshes the database on every call, so each report starts from the same venue row. The
        /// previous close is one day before this one.
        /// </summary>
        private static AccountingExportStruct export(params AccountingTransStruct[] pTrans)
        {
            TestDatabase.Fresh("INSERT INTO SdVenues (VenueID, Name, PastelDepositCode) VALUES (1, 'Lodge', 'DEP')");
            return new AccountingExportStruct { Transactions = pTrans.ToList(), Balances = new AccountingBalances { Debtor = "DEBCTRL", CloseDate = mClose, PrevCloseDate = mClose.AddDays(-1) } };
        }

        // recon 5 of a day end (and the export of a close and post): sales, a levy, a discount, a credit note, a deposit,
        // a payment and a payment made; a sale of recon 4; and the supplier invoices
        private static AccountingExportStruct summaryData()
        {
            // The levy and the payment made are flagged AdjustNegativeAmount. The day end shows
            // them as +10 and 50.
            AccountingTransStruct lLevy = tran(5, "2000", 10, 0);
            lLevy.LevyID = 1;
            lLevy.AdjustNegativeAmount = true;
            AccountingTransStruct lPaymentMade = tran(5, "8700", 50, 0, 0, 20);
            lPaymentMade.AdjustNegativeAmount = true;
            // This deposit is dated five days after the close, and it is reported under Deposits
            // with debtor DEP.
            AccountingTransStruct lDeposit = tran(5, "8500", -200, 0, 0, 2);
            lDeposit.EffectiveDate = mClose.AddDays(5);
            // Expense type 5 is the discount (4500) and type 24 is the credit note. Only the third
            // sale belongs to recon 4.
            AccountingExportStruct lData = export(tran(5, "1000", 230, 30), tran(5, "1000", 115, 15), tran(4, "1000", 115, 15), lLevy, tran(5, "4500", -23, -3, 5),
                tran(5, "1000 (Credit Note)", -115, -15, 24), lDeposit, tran(5, "8400", -300, 0, 0, 2), lPaymentMade);
            // The day-end Suppliers figure is 1150 + 200 + 115 + 50 delivery − 20 discount = 1495.
            // The close and post adds recon 4's 999, giving 2494.
            lData.GRVInvoices = new List<GRVInvoiceStruct>
            {
                new GRVInvoiceStruct { SupplierName = "Fresh Foods", ReconID = 5, Amount = 1150, TaxAmount = 150, DeliveryCost = 50, DiscountAmount = -20 },
                new GRVInvoiceStruct { SupplierName = "Farm Stall", ReconID = 5, Amount = 200 },
                new GRVInvoiceStruct { SupplierName = "Office", ReconID = 5, IsGeneralExpense = true, Amount = 115, TaxAmount = 15 },
                new GRVInvoiceStruct { SupplierName = "Fresh Foods", ReconID = 4, Amount = 999, TaxAmount = 99 }
            };
            return lData;
        }

        /// <summary>
        /// Renders a row as "Debtor GL Excl/Tax/Incl/Credit", so missing values print as empty
        /// fields between the slashes.
        /// </summary>
        private static string summaryRow(AccountingSummaryExportRow pRow)
        {
            return pRow.Debtor + " " + pRow.GLCode + " " + pRow.ExclTax + "/" + pRow.Tax + "/" + pRow.InclTax + "/" + pRow.TotalCredit;
        }

        /// <summary>
        /// Uses First, so a missing tag throws instead of returning a row.
        /// </summary>
        private static string summaryRow(AccountingSummaryExportModel pModel, string pTag)
        {
            return summaryRow(pModel.Rows.First(R => R.Tag.GLCode == pTag));
        }

        [Fact]
        public void TheSummaryExportTotalsEachSectionOfTheDayEndAndOfTheCloseAndPost()
        {
            AccountingSummaryExportModel lDayEnd = DayEndAnalysisClass.AccountingSummaryExportPrintReport(summaryData(), 5, ReportAccountingType.DayEnd);
            Assert.Equal(new[] { "5", "10 Dec 2026" }, new[] { lDayEnd.Labels.CloseNoLabel, lDayEnd.Labels.CloseDateLabel });
            // Sales: 230 + 115 = 345 (300 excl, 45 tax), and recon 4's 115 is left out. The levy
            // brings the section to 355. Expenses and C/N come to −23 − 115 = −138, so revenue is
            // 355 − 138 = 217. Payments are −200 − 300 = −500. Only rows that have an amount are
            // kept here.
            Assert.Equal(new[] { "+ DEBCTRL 1000 300.00/45.00/345.00/", "+ DEBCTRL 2000 10.00/0.00/10.00/", "Total  310.00/45.00/355.00/0.00",
                "+ DEBCTRL 4500 -20.00/-3.00/-23.00/", "+ DEBCTRL 1000 (Credit Note) -100.00/-15.00/-115.00/", "Total  -120.00/-18.00/-138.00/", "Total Revenue  190.00/27.00/217.00/",
                "+ DEP 8500 ///-200.00", "Total  ///-200.00", "+ DEBCTRL 8400 ///-300.00", "Total  ///-300.00", "Total Payments  ///-500.00", "+ DEBCTRL 8700 50.00/0.00/50.00/",
                "Suppliers  ///1495.00", "+ C.O.S. (Incl.)  /150.00//1150.00", "+ C.O.S. (Excl.)  /0.00//200.00", "+ General Expenses  /15.00//115.00", "+ Delivery Fee  ///50.00", "+ Discount  ///-20.00" },
                lDayEnd.Rows.Where(R => !string.IsNullOrEmpty(R.ExclTax + R.Tax + R.TotalCredit)).Select(summaryRow));
            // Section headings are bold rows with text in Debtor and no amounts.
            Assert.Equal(new[] { "Sales", "Levies", "Expenses", "C/N", "Payments", "Deposits", "Other Payments", "Payments Made" }, lDayEnd.Rows.Where(R => R.FontBold && R.ExclTax == null && R.TotalCredit == null && R.InclTax == null && !string.IsNullOrEmpty(R.Debtor)).Select(R => R.Debtor));

            // the close and post takes every recon's transactions, negates the levy and the payment made (AdjustNegativeAmount), and puts the discount and the credit note in Other
            AccountingSummaryExportModel lClose = DayEndAnalysisClass.AccountingSummaryExportPrintReport(summaryData(), 0, ReportAccountingType.CloseAndPost);
            // Recon 4's sale is included: 345 + 115 = 460, with tax 45 + 15 = 60.
            Assert.Equal("+ DEBCTRL 1000 400.00/60.00/460.00/", summaryRow(lClose, "1000"));
            // The levy is now −10, so the sales total is 460 − 10 = 450 (excl 400 − 10 = 390).
            Assert.Equal("Total  390.00/60.00/450.00/0.00", summaryRow(lClose, "Total Sales"));
            Assert.DoesNotContain(lClose.Rows, R => R.Tag.GLCode == "Total Expenses" || R.Tag.GLCode == "Credit Notes");
            Assert.Equal("Total Revenue  390.00/60.00/450.00/", summaryRow(lClose, "Total Revenue"));
            Assert.Equal("Total Payments  ///-500.00", summaryRow(lClose, "Total Payments"));
            // The payment made is negated to −50.
            Assert.Equal("Total  //-50.00/", summaryRow(lClose, "Total Payments Made"));
            // Discount and credit note together: −23 − 115 = −138.
            Assert.Equal("Total Other  -120.00/-18.00/-138.00/", summaryRow(lClose, "Total Other"));
            Assert.Equal("Grand Total  //-188.00/", summaryRow(lClose, "Grand Total"));
            // Includes recon 4's GRV: 1495 + 999 = 2494.
            Assert.Equal("Suppliers  ///2494.00", summaryRow(lClose, "Suppliers"));
        }

        // recon 5: folio sales, a sale to a debtor's account, a sale and its reversal, a levy, a discount, a credit note, a card payment,
        // a deposit received, a debtor's payment; and of recon 4 a deposit dated today and a folio charge transferred to a debtor's account at recon 5
        private static AccountingExportStruct trialData()
        {
            // A sale charged to a debtor's account.
            AccountingTransStruct lDebtorSale = tran(5, "1010", 115, 15);
            lDebtorSale.IsDebtor = true;
            // Reverses the 80 sale of GL 1020.
            AccountingTransStruct lReversal = tran(5, "1020", -80, 0);
            lReversal.IsReversal = true;
            AccountingTransStruct lLevy = tran(5, "2000", 10, 0);
            lLevy.LevyID = 1;
            // A deposit dated ten days after the close.
            AccountingTransStruct lDeposit = tran(5, "8500", -200, 0, 0, 2);
            lDeposit.EffectiveDate = mClose.AddDays(10);
            AccountingTransStruct lDebtorPayment = tran(5, "8600", -100, 0, 0, 3);
            lDebtorPayment.IsDebtor = true;
            // A recon 4 charge moved to a debtor's account at recon 5.
            AccountingTransStruct lTransferred = tran(4, "1100", 1150, 150);
            lTransferred.IsDebtor = true;
            lTransferred.TransferReconID = 5;
            return export(tran(5, "1000", 460, 60), lDebtorSale, tran(5, "1020", 80, 0), lReversal, lLevy, tran(5, "4500", -23, -3, 5), tran(5, "1000 (Credit Note)", -115, -15, 24),
                tran(5, "8400", -300, 0, 0, 2), lDeposit, tran(4, "8500", -150, 0, 0, 2), lDebtorPayment, lTransferred);
        }

        /// <summary>
        /// Renders a row as "Debtor Incl DR/CR".
        /// </summary>
        private static string trialRow(TrailBalanceModel pModel, string pTag)
        {
            TrailBalanceRow lRow = pModel.Rows.First(R => R.Tag.GLCode == pTag);
            return lRow.Debtor + " " + lRow.InclTax + " " + lRow.TrailBalanceDR + "/" + lRow.TrailBalanceCR;
        }

        [Fact]
        public void TheTrialBalanceTotalsDebitsAndCreditsAndTheLedgerMovementsAndBalances()
        {
            decimal lDeposits, lGuests, lDebtors;
            bool lBalancing;
            // The out parameters return the three ledger balances and whether debits and credits
            // agree.
            TrailBalanceModel lTrial = DayEndAnalysisClass.TrailBalanceReport(trialData(), 5, ReportAccountingType.DayEnd, out lDeposits, out lGuests, out lDebtors, out lBalancing);

            // Credits: 460 + 115 + 80 + 10 = 665. The reversal is a debit of −80, so the total
            // including tax is 665 − 80 = 585. Recon 4's transferred charge is not counted as a
            // sale.
            Assert.Equal(new[] { "DEBCTRL 460.00 0.00/460.00", "DEBCTRL 115.00 0.00/115.00", "DEBCTRL 0.00 -80.00/80.00", "DEBCTRL 10.00 0.00/10.00", "Total 585.00 -80.00/665.00" },
                new[] { "1000", "1010", "1020", "2000", "Total Sales" }.Select(T => trialRow(lTrial, T)));
            // Expenses are debits: −23 − 115 = −138. Revenue is then a debit of −80 − 138 = −218,
            // and the total including tax is 585 − 138 = 447.
            Assert.Equal(new[] { "DEBCTRL -23.00 -23.00/0.00", "DEBCTRL -115.00 -115.00/0.00", "Total -138.00 -138.00/0.00", "Total Revenue 447.00 -218.00/665.00" },
                new[] { "4500", "1000 (Credit Note)", "Total Expenses", "Total Revenue" }.Select(T => trialRow(lTrial, T)));
            // Only recon 5's deposit (−200) appears here; recon 4's 150 does not. The grand debit
            // is −218 − 600 = −818.
            Assert.Equal(new[] { "DEP  -200.00/0.00", "Total  -200.00/0.00", "DEBCTRL  -300.00/0.00", "DEBCTRL  -100.00/0.00", "Total  -400.00/0.00", "Total Payments  -600.00/0.00", "Totals 447.00 -818.00/665.00" },
                new[] { "8500", "Total Deposits", "8400", "8600", "Total Other Payments", "Total Payments", "Totals" }.Select(T => trialRow(lTrial, T)));

            // the deposit received (200) less the one applied (150); the folio's charges less its payments, the applied deposit and the transferred charge;
            // the debtor's charges and the transferred one less its payment
            Assert.Equal(new[] { "Deposit Ledger -50.00 /50.00", "Guest Ledger -1268.00 /1268.00", "AR Ledger 1165.00 -1165.00/", "Total  -1165.00/1318.00", "Grand Total -153.00 -1983.00/1983.00" },
                new[] { "Deposit Ledger", "Guest Ledger", "AR Ledger", "Total", "Grand Total" }.Select(T => trialRow(lTrial, T)));
            // Deposits: 200 − 150 = 50. Guests: folio charges 460 + 80 − 80 + 10 − 23 − 115 = 332,
            // less 300 paid, 150 applied and 1150 transferred, gives −1268, returned as 1268.
            // Debtors: 115 + 1150 − 100 = 1165, returned as −1165.
            Assert.Equal(new[] { 50m, 1268m, -1165m }, new[] { lDeposits, lGuests, lDebtors });
            // Balances because the debits (−818 − 1165 = −1983) and the credits (665 + 1318 =
            // 1983) cancel.
            Assert.True(lBalancing);

            // a close and post leaves the credit notes out of the trial balance, which then does not balance
            lTrial = DayEndAnalysisClass.TrailBalanceReport(trialData(), 5, ReportAccountingType.CloseAndPost, out lDeposits, out lGuests, out lDebtors, out lBalancing);
            // Without the −115 credit note, the debits are −1983 + 115 = −1868 and no longer match
            // the credits of 1983.
            Assert.Equal("Grand Total -38.00 -1868.00/1983.00", trialRow(lTrial, "Grand Total"));
            Assert.False(lBalancing);
        }
    }
}
