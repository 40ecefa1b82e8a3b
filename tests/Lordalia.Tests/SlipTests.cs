/*
 * Builds POS slips from a seeded tab and checks their text, where they are routed and what they
 * write back. Raw dockets come back as text, while drawn dockets and credit limit slips print to
 * PDF. Order and plate slips go to each category's printer and its copy printer, and payout,
 * credit limit and cash-up slips show their totals. seedPos rebuilds the database for each test,
 * tabTransactions loads a tab's lines, and column reads results back out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using POSSlipBuilder.Models;
using POSSlipBuilder.Unformatted;
using Xunit;

namespace Lordalia.Tests
{
    public class SlipTests
    {
        /// <summary>
        /// Printers treated as installed on this machine; a category whose printer is missing from
        /// the list gets no slip there.
        /// </summary>
        private static readonly List<string> mInstalled = new List<string> { "KitchenPrinter", "BarPrinter", "SlipPrinter" };

        // a venue, a raw terminal (1) and a drawn one (2), and tab 1 "Table 7": 2 steaks (food), 2 wines (drinks), a card payment of 400
        internal static void seedPos(params string[] pMore)
        {
            // The statements in pMore run after the base rows, so their rows take the next IDs:
            // the three seeded transactions are 1 to 3 and a first extra one is 4, as the payout
            // tests load. Tax1 is the VAT inside each amount at 15%: 370 × 15 / 115 = 48.26 and
            // 130 × 15 / 115 = 16.96. Terminal 1 sends category 1 to KitchenPrinter with
            // BarPrinter as its copy, and category 2 to BarPrinter with no copy.
            TestDatabase.Fresh(new[]
            {
                "INSERT INTO SdVenues (VenueID, Name, CompanyRegNumber, VATRegNo, TelBusiness, EmailManager, WebSite, InvoiceHeader, ActivateForeignCurrency, CurrencySymbol, DefaultTaxID) " +
                    "VALUES (1, 'Lordalia Lodge', 'REG1', 'VAT1', '021 555', 'm@lordalia.example', 'lordalia.example', 'Tax', 0, 'R', 1)",
                "INSERT INTO SdlInterfaces (VenueID, ESDDeviceID) VALUES (1, 0)",
                "INSERT INTO SdlTaxes (TaxID, Name, Percentage) VALUES (1, 'VAT', 15)",
                "INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (1, 'Cash', 1), (2, 'Credit Card', 1), (20, 'Payout', 1)",
                "INSERT INTO SdUsers (UserID, Firstname, Lastname, FloatControl) VALUES (5, 'Thandi', 'Mokoena', 1)",
                "INSERT INTO SdPosTerminals (TerminalID, TermNo, TermName, Printer, PrintRaw, FooterInvoice, FooterProForma) VALUES (1, 'T1', 'Bar', 'SlipPrinter', 1, 'Thanks', 'Pro-forma only'), (2, 'T2', 'Restaurant', 'SlipPrinter', 0, 'Thanks', 'Pro-forma only')",
                "INSERT INTO SdPosTerminalPrinters (TerminalID, CategoryID, Printer, Printer2, CombinedPrint) VALUES (1, 1, 'KitchenPrinter', 'BarPrinter', 1), (1, 2, 'BarPrinter', '< None >', 1)",
                "INSERT INTO SdPosTabs (Name, Covers, TableTypeID, DocketPrintCount, DateCreated) VALUES ('Table 7', 2, 1, 0, '2026-12-10 18:30:00')",
                "INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Quantity, UnitPrice, Amount, Tax1, Comments, POSComment, DateCreated, UserID, CashUpNumber) " +
                    "VALUES (1, 1, 3, 2, 185, 370, 48.26, 'Steak', 'Medium rare', '2026-12-10 18:35:00', 5, 7), (1, 2, 4, 2, 65, 130, 16.96, 'House Wine', '', '2026-12-10 18:36:00', 5, 7)",
                "INSERT INTO SdTransactions (PosTabID, PaymentTypeID, Quantity, UnitPrice, Amount, Comments, DateCreated, UserID, CashUpNumber) VALUES (1, 2, 1, -400, -400, 'Credit Card', '2026-12-10 20:00:00', 5, 7)"
            }.Concat(pMore).ToArray());
        }

        internal static List<SdhTransaction> tabTransactions(int pPosTabID)
        {
            // Reads the tab's IDs in order, then loads each SdhTransaction by ID with a query of
            // its own; the payment line is included.
            return SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT TransactionID FROM SdTransactions WHERE PosTabID=" + pPosTabID + " ORDER BY TransactionID")).Rows.Cast<DataRow>()
                .Select(R => { SdhTransaction lTran = new SdhTransaction(); lTran.Load(Convert.ToInt32(R[0])); return lTran; }).ToList();
        }

        internal static string[] column(string pSql)
        {
            // Returns the first column of each row as a string; Convert.ToString turns a NULL into
            // an empty string, which is why unset flags read as "".
            return SdlCache.GetDataTable(SdlCache.GetDataSet(pSql)).Rows.Cast<DataRow>().Select(R => Convert.ToString(R[0])).ToArray();
        }

        private static string rawDocket(int pPosTabID, string pTableName, bool pTranDetail = false)
        {
            // Builds the raw docket on terminal 1 and returns only its text; pTranDetail lists
            // each line instead of merging equal ones.
            return DocketSlip.GetDocketSlip(tabTransactions(pPosTabID), SdhTerminals.Load(1), pTableName, false, "Thandi Mokoena", "", -1, 0, -1, pTranDetail, false, -1, 5).SlipText;
        }

        private static POSPrintDetails orderDetails(bool pIsVoid = false, bool pLocal = false, string pCombinedPrinter = "< None >")
        {
            List<SdhTransaction> lTrans = tabTransactions(1);
            // Order details for tab 1 on terminal 1; list view entries are made only for product
            // lines, so the card payment is left out.
            return new POSPrintDetails
            {
                PosTerminal = SdhTerminals.Load(1),
                PosTabId = 1,
                UserId = 5,
                TableName = "Table 7",
                IsVoid = pIsVoid,
                UsingLocalPrinting = pLocal,
                CombinedPrinter = pCombinedPrinter,
                Trans = lTrans,
                TransactionListViewDetails = lTrans.Where(T => T.ProductID > 0).Select(T => new PosTransactionListViewDetails { Text = T.Comments, TransactionId = T.TransactionID, Quantity = T.Quantity, SubItemsCount = 2 }).ToList(),
                PosProductsPerPrinterList = new List<POSProductsPerPrinter>()
            };
        }

        private static List<SlipData> orderSlips(POSPrintDetails pDetails, List<string> pInstalled)
        {
            bool lPrintError, lNoCombinedPrinter;
            // The two error flags are dropped, and the tests check only the slips returned.
            return ProcessOrderSlip.GetPOSOrderSlips(pDetails, pInstalled, out lPrintError, out lNoCombinedPrinter);
        }

        [Fact]
        public void ARawDocketListsTheTabWithItsTotalsAndCountsThePrint()
        {
            seedPos();
            string lText = rawDocket(1, "Table 7");
            Assert.Contains("Pro-Forma Invoice", lText);
            Assert.Contains("2   Steak               185.00    370.00", lText);
            // Charges are 370 + 130 = 500, less the 400 card payment that leaves 100 due, and the
            // VAT is the sum of the lines' Tax1, 48.26 + 16.96 = 65.22.
            Assert.Contains("Total Charges                     500.00", lText);
            Assert.Contains("Balance Due                       100.00", lText);
            Assert.Contains("VAT                                65.22", lText);
            // Printing the docket raises the tab's print count to 1 and logs one activity line.
            Assert.Equal(new[] { "1" }, column("SELECT DocketPrintCount FROM SdPosTabs"));
            Assert.Equal(new[] { "Docket printed for Table: Table 7, Balance Due: 100.00" }, column("SELECT Description FROM SdActivityLog"));
            // A second print of the same tab is marked as a reprint.
            Assert.Contains("REPRINT", rawDocket(1, "Table 7"));
        }

        [Fact]
        public void ADrawnDocketPrintsItsLinesToTheTerminalsPrinter()
        {
            seedPos();
            string[] lBefore = PrintedPdfs.Existing();
            // Terminal 2 does not print raw, so the docket is drawn to its printer and read back
            // from the PDF.
            Assert.True(new POSSlipBuilder.Formatted.DocketSlip().PrintDocket(tabTransactions(1), SdhTerminals.Load(2), "Table 7", false, "Thandi Mokoena", "", -1, 0));
            string lText = PrintedPdfs.WaitForNew(lBefore);
            Assert.Matches(@"2\s+Steak\s+370\.00", lText);
            Assert.Matches(@"Balance Due\s+R 100\.00", lText);
            Assert.Equal(new[] { "1" }, column("SELECT DocketPrintCount FROM SdPosTabs"));
            // a site's docket with a balance due carries its QR code, also as the queue's JSON; an empty invoice docket prints nothing
            POSSlipBuilder.Formatted.DocketSlip lSlip = new POSSlipBuilder.Formatted.DocketSlip();
            string lJson = Newtonsoft.Json.JsonConvert.SerializeObject(lSlip.GetDocketSlipData(tabTransactions(1), SdhTerminals.Load(2), "Table 7", false, "Thandi Mokoena", "", -1, 4321));
            Assert.NotNull(Newtonsoft.Json.JsonConvert.DeserializeObject<DocketConstructionData>(lJson).ZapperQRCode);
            Assert.False(lSlip.PrintDocket(new List<SdhTransaction>(), SdhTerminals.Load(2), "Table 7", false, "Thandi Mokoena", "", -1, 0, 1));
        }

        [Fact]
        public void OrdersGoToEachCategorysPrinterWithTheCopyAndAreMarkedSent()
        {
            seedPos();
            List<SlipData> lSlips = orderSlips(orderDetails(), mInstalled);
            // The steak (category 1) goes to KitchenPrinter, the wine (category 2) to BarPrinter,
            // and category 1's copy printer, BarPrinter, gets a third slip with the steak.
            Assert.Equal(new[] { "KitchenPrinter", "BarPrinter", "BarPrinter" }, lSlips.Select(S => S.PrinterName));
            // The slip's header has the table and operator, then each item as quantity X name with
            // its POS comment below.
            Assert.Contains("Table 7\nOperator : Thandi Mokoena\n\n2 X Steak\nMedium rare", lSlips[0].SlipText);
            Assert.Contains("2 X House Wine", lSlips[1].SlipText);
            Assert.DoesNotContain("Steak", lSlips[1].SlipText);
            Assert.Contains("** COPY **", lSlips[2].SlipText);
            Assert.Contains("2 X Steak", lSlips[2].SlipText);
            // All three rows of the tab, the payment too, are flagged as sent.
            Assert.Equal(new[] { "True", "True", "True" }, column("SELECT POSPrinted FROM SdTransactions ORDER BY TransactionID"));
        }

        [Fact]
        public void VoidedOrdersCopiesAndTheCombinedPrinterBranches()
        {
            seedPos();
            // A void run marks every slip -- VOID -- and flags no rows, so POSPrinted stays NULL
            // and reads back as empty.
            List<SlipData> lVoid = orderSlips(orderDetails(pIsVoid: true), mInstalled);
            Assert.All(lVoid, S => Assert.Contains("-- VOID --", S.SlipText));
            Assert.Equal(new[] { "", "", "" }, column("SELECT POSPrinted FROM SdTransactions ORDER BY TransactionID"));

            // without the kitchen's printer the bar's slip holds only the drinks, and the food's copy still goes to its copy printer
            List<SlipData> lBarOnly = orderSlips(orderDetails(), new List<string> { "BarPrinter" });
            Assert.Equal(new[] { "BarPrinter", "BarPrinter" }, lBarOnly.Select(S => S.PrinterName));
            Assert.DoesNotContain("Steak", lBarOnly[0].SlipText);
            Assert.Contains("** COPY **", lBarOnly[1].SlipText);

            // With a combined printer set, the last slip goes to it, carries both categories and
            // is headed by covers, table and operator.
            SlipData lCombined = orderSlips(orderDetails(pCombinedPrinter: "SlipPrinter"), mInstalled).Last();
            Assert.Equal("SlipPrinter", lCombined.PrinterName);
            Assert.Contains("\nCovers : 2\nTable 7\nOperator : Thandi Mokoena", lCombined.SlipText);
            Assert.Contains("2 X Steak", lCombined.SlipText);
            Assert.Contains("2 X House Wine", lCombined.SlipText);
        }

        [Fact]
        public void LocalPrintingHandsTheTextBackInsteadOfPrinting()
        {
            // The extra rows are an account with no credit limit and a payout transaction, which
            // becomes ID 4.
            seedPos("INSERT INTO SdAccounts (Name, AccountNumber, HasCreditLimit, CreditLimit) VALUES ('Harbour Tours', 'ACC1', 0, 0)",
                "INSERT INTO SdTransactions (PaymentTypeID, Amount, PayoutReason, DateCreated) VALUES (20, 150, 'Fish', '2026-12-10 09:15:00')");
            bool lPrintError, lNoCombinedPrinter;
            List<string> lLocal;
            // With local printing the texts of the three order slips come back in lLocal, the
            // wine's second, as when they are routed.
            Assert.True(ProcessOrderSlip.PrintOrder(orderDetails(pLocal: true), out lPrintError, out lNoCombinedPrinter, out lLocal));
            Assert.Equal(3, lLocal.Count);
            Assert.Contains("2 X House Wine", lLocal[1]);

            string lText;
            // With true for local printing, the slip text comes back through lText.
            Assert.True(CreditLimitSlip.PrintCreditLimitSlip(1, 1, 5, true, out lText));
            Assert.Contains("Account Name : Harbour Tours", lText);
            SdhTransaction lPayout = new SdhTransaction();
            lPayout.Load(4);
            // The payout slip text, reason included, comes back the same way.
            Assert.True(PayoutSlip.PrintPayOut(lPayout, SdhTerminals.Load(1), "Thandi Mokoena", true, out lText));
            Assert.Contains("Fish", lText);
        }

        [Fact]
        public void PlatingFiresTheChosenLinesAndFlagsOnlyThem()
        {
            seedPos();
            List<SdhTransaction> lTrans = tabTransactions(1);
            // Only the first line, the steak, is plated, while AllTrans still holds the whole tab.
            PosPlateDetails lPlate = new PosPlateDetails { PosTerminal = SdhTerminals.Load(1), PosTabID = 1, ActiveUserID = 5, AllTrans = lTrans, TransToPlate = lTrans.Take(1).ToList() };
            string lError;
            List<SlipData> lSlips = PlateControlSlip.GetPlateNowSlips(lPlate, mInstalled, out lError);
            Assert.Equal("", lError);
            Assert.Equal(new[] { "KitchenPrinter", "BarPrinter" }, lSlips.Select(S => S.PrinterName));
            // The kitchen slip heads its items with FIRE TABLE and includes the covers, and the
            // copy goes to BarPrinter marked **COPY**.
            Assert.Contains("Table 7\nCovers : 2\nOperator : Thandi Mokoena\n\n**** FIRE TABLE ****\n\n2 X Steak\nMedium rare", lSlips[0].SlipText);
            Assert.StartsWith("**COPY**", lSlips[1].SlipText);
            // Only the plated line is flagged; the others stay NULL.
            Assert.Equal(new[] { "True", "", "" }, column("SELECT POSPlated FROM SdTransactions ORDER BY TransactionID"));

            // both categories on one printer and one copy printer: each slip holds both; then the food's printers are not installed: no food on the drinks' slips
            lPlate.TransToPlate = lTrans.Where(T => T.ProductID > 0).ToList();
            lPlate.PosTerminal.CategoryStoragePrinterList = new List<CategoryStoragePrinter> { new CategoryStoragePrinter { CategoryID = 1, Printer = "KitchenPrinter", Printer2 = "BarPrinter" }, new CategoryStoragePrinter { CategoryID = 2, Printer = "KitchenPrinter", Printer2 = "BarPrinter" } };
            lSlips = PlateControlSlip.GetPlateNowSlips(lPlate, mInstalled, out lError);
            Assert.Equal(new[] { "KitchenPrinter", "BarPrinter" }, lSlips.Select(S => S.PrinterName));
            Assert.All(lSlips, S => Assert.Contains("2 X Steak", S.SlipText));
            Assert.All(lSlips, S => Assert.Contains("2 X House Wine", S.SlipText));
            lPlate.PosTerminal.CategoryStoragePrinterList[0] = new CategoryStoragePrinter { CategoryID = 1, Printer = "OldKitchen", Printer2 = "OldBar" };
            lSlips = PlateControlSlip.GetPlateNowSlips(lPlate, mInstalled, out lError);
            // Both slips still come from the drinks' mapping to KitchenPrinter and BarPrinter.
            Assert.Equal(new[] { "KitchenPrinter", "BarPrinter" }, lSlips.Select(S => S.PrinterName));
            Assert.All(lSlips, S => Assert.DoesNotContain("Steak", S.SlipText));
        }

        [Fact]
        public void APayoutSlipShowsTheAmountReasonAndTerminal()
        {
            // The payout is the fourth transaction, so it is loaded as ID 4; its terminal comes
            // from the argument.
            seedPos("INSERT INTO SdTransactions (PaymentTypeID, Amount, PayoutReason, DateCreated) VALUES (20, 150, 'Fresh fish from the harbour', '2026-12-10 09:15:00')");
            SdhTransaction lPayout = new SdhTransaction();
            lPayout.Load(4);
            SlipData lSlip = PayoutSlip.GetPayOutSlip(lPayout, SdhTerminals.Load(1), "Thandi Mokoena");
            // The slip goes to terminal 1's printer, SlipPrinter, and shows the terminal by number
            // and name.
            Assert.Equal("SlipPrinter", lSlip.PrinterName);
            Assert.Contains("Payout Date : Thu 10/12/2026 09:15:00\n\nTerminal : T1 - Bar\nPayout                            150.00\nFresh fish from the harbour", lSlip.SlipText);
        }

        [Fact]
        public void ACreditLimitSlipPrintsTheAvailableCreditAndIsLogged()
        {
            // Account 1 has a 5000 limit and account 2 none, and each has one charge, of 1200 and
            // of 800.
            seedPos("INSERT INTO SdAccounts (Name, AccountNumber, HasCreditLimit, CreditLimit) VALUES ('Harbour Tours', 'ACC1', 1, 5000), ('Zulu Travel', 'ACC2', 0, 0)",
                "INSERT INTO SdTransactions (AccountID, Amount, DateCreated) VALUES (1, 1200, '2026-12-01 12:00:00'), (2, 800, '2026-12-01 12:00:00')");
            string[] lBefore = PrintedPdfs.Existing();
            string lText;
            Assert.True(CreditLimitSlip.PrintCreditLimitSlip(1, 1, 5, false, out lText));
            string lPrinted = PrintedPdfs.WaitForNew(lBefore);
            Assert.Matches(@"Credit Limit :\s+5000\.00", lPrinted);
            // The available credit is the limit less the balance: 5000 - 1200 = 3800.
            Assert.Matches(@"Total Available :\s+3800\.00", lPrinted);
            // The print logs one activity line naming the account.
            Assert.Equal(new[] { "User printed credit limit slip for account Harbour Tours" }, column("SELECT Description FROM SdActivityLog"));
            // no credit limit: nothing to take the balance from
            Assert.Contains("Balance :  800.00\nTotal Available : n/a", CreditLimitSlip.GetCreditLimitSlip(2, 5));
        }

        [Fact]
        public void ACashUpSlipTotalsTheUsersTakingsAgainstWhatTheyDeclared()
        {
            // Category names label the sales lines; cash-up 7 belongs to user 5 with a float of
            // 500, and the declared payment is -400 by credit card.
            seedPos("INSERT INTO SdlCategories (CategoryID, Name) VALUES (1, 'Food'), (2, 'Drinks')",
                "INSERT INTO SXCashUps (CashUpNumber, UserID, CashUpDate, FloatReceived, EmployeeCommissions) VALUES (7, 5, GETDATE(), 500, 0)",
                "INSERT INTO SxCashUpPayments (CashUpNumber, PaymentTypeID, Amount) VALUES (7, 2, -400)");
            string lText = CashupSlip.GetCashUpSlip(7, 5, SdhTerminals.Load(1)).SlipText;
            // Sales come from the tab's lines in cash-up 7: food 370 and drinks 130 make 500.
            Assert.Contains("- Food                           R370.00\n- Drinks                         R130.00\nTotal Sales                      R500.00", lText);
            // The card payment of -400 is shown as a positive 400, leaving 500 - 400 = 100.
            Assert.Contains("Credit Card                      R400.00\nTotal Payments                   R400.00\nBalance                          R100.00", lText);
            // The declared -400 matches the recorded -400, so the difference is 0.00.
            Assert.Contains("Credit Card           -400.00    -400.00\nTotal                 -400.00    -400.00\nDifference               0.00", lText);
            Assert.EndsWith("-- End of Report --\n", lText);
            // a package has no category: it counts in the total, with no category line of its own
            TestDatabase.Execute("INSERT INTO SdTransactions (PackageID, Quantity, UnitPrice, Amount, DateCreated, UserID, CashUpNumber) VALUES (1, 1, 50, 50, '2026-12-10 18:40:00', 5, 7)");
            // The package of 50 raises total sales from 500 to 550, while the drinks line stays
            // directly above the total.
            Assert.Contains("- Drinks                         R130.00\nTotal Sales                      R550.00", CashupSlip.GetCashUpSlip(7, 5, SdhTerminals.Load(1)).SlipText);
            // a cash-up that is not there gives the slip without its body
            Assert.Equal("", CashupSlip.GetCashUpSlip(99, 5, SdhTerminals.Load(1)).SlipText);
        }

        [Fact]
        public void DeliveryAndCreditNoteDocketsShowTheCustomerAndTheReturn()
        {
            // Tab 2 is a delivery with contact 1 and online order 9, and tab 3 is a credit note
            // returning one steak from tab 1; they take IDs 2 and 3 after the seeded tab.
            seedPos("INSERT INTO SdlLookupTitles (TitleID, Name, IsActive) VALUES (1, 'Mr', 1)",
                "INSERT INTO SdContacts (TitleID, Firstname, Lastname, TelNumberCell, AddressHomeAddress, AddressHomeCity) VALUES (1, 'Sipho', 'Dlamini', '082 555 0199', '12 Beach Road', 'Hermanus')",
                "INSERT INTO SdPosTabs (Name, Covers, TableTypeID, ContactID, DocketPrintCount, DateCreated, OnlineOrderID) VALUES ('Delivery 3', 0, 4, 1, 0, '2026-12-10 19:00:00', 9)",
                "INSERT INTO SdPosDeliveries (PosTabID, ContactID, SpecialRequirements) VALUES (2, 1, 'Ring twice')",
                "INSERT INTO OnlineOrders (OrderID, PaymentOption) VALUES (9, 2)",
                "INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Quantity, UnitPrice, Amount, Comments, DateCreated) VALUES (2, 1, 3, 1, 185, 185, 'Steak', '2026-12-10 19:05:00')",
                "INSERT INTO SdPosTabs (Name, Covers, TableTypeID, DocketPrintCount, DateCreated, CNOrigPosTabID) VALUES ('Table 7 (CN)', 0, 1, 0, '2026-12-10 21:00:00', 1)",
                "INSERT INTO SdPosReturns (PosTabID, OrigInvCode, OrigInvNumber, Reason) VALUES (3, 'C1', 'INV-9', 'Cold food')",
                "INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Quantity, UnitPrice, Amount, Comments, DateCreated) VALUES (3, 1, 3, -1, 185, -185, 'Steak', '2026-12-10 21:05:00')");
            string lDelivery = rawDocket(2, "Delivery 3");
            Assert.Contains("Mr Sipho Dlamini", lDelivery);
            Assert.Contains("12 Beach Road", lDelivery);
            // Payment option 2 on the online order prints as Card On Delivery.
            Assert.Contains("Payment : Card On Delivery", lDelivery);
            Assert.Contains("Ring twice", lDelivery);
            TestDatabase.Execute("UPDATE SdlLookupTitles SET IsActive=0");
            // The test resets SdlCache after each update, so that the next docket reads the
            // changed row.
            SdlCache.ResetAll();
            // With the title inactive, the name prints without it.
            Assert.Contains("\n             Sipho Dlamini ", rawDocket(2, "Delivery 3"));

            // With ESDDeviceID set to 2, the return tab prints as a credit note with its return
            // details and original invoice.
            TestDatabase.Execute("UPDATE SdlInterfaces SET ESDDeviceID=2");
            SdlCache.ResetAll();
            string lCreditNote = rawDocket(3, "Table 7 (CN)");
            Assert.Contains("\nCredit Note", lCreditNote);
            Assert.Contains("Return Details", lCreditNote);
            Assert.Contains("Original Invoice Number            INV-9", lCreditNote);
            Assert.Contains("Cold food", lCreditNote);
        }

        [Fact]
        public void LinesOfTheSameItemAndPriceAreSummarised()
        {
            // A third wine at the same price of 65 and a package line join the tab.
            seedPos("INSERT INTO SdTransactions (PosTabID, CategoryID, ProductID, Quantity, UnitPrice, Amount, Comments, DateCreated) VALUES (1, 2, 4, 1, 65, 65, 'House Wine', '2026-12-10 18:50:00')",
                "INSERT INTO SdTransactions (PosTabID, PackageID, Quantity, UnitPrice, Amount, Comments, DateCreated) VALUES (1, 1, 1, 250, 250, 'Sunday Lunch', '2026-12-10 18:55:00')");
            string lText = rawDocket(1, "Table 7");
            // Lines with equal item and price merge: 2 + 1 wines at 65.00 make 195.00, and charges
            // become 500 + 65 + 250 = 815.
            Assert.Contains("3   House Wine           65.00    195.00", lText);
            Assert.Contains("1   Sunday Lunch        250.00    250.00", lText);
            Assert.Contains("Total Charges                     815.00", lText);
            // Asking for transaction detail lists the added wine on its own line.
            Assert.Contains("1   House Wine           65.00     65.00", rawDocket(1, "Table 7", true));
            // The bar's order slip merges the wine too, as 3 X.
            Assert.Contains("3 X House Wine", orderSlips(orderDetails(), mInstalled)[1].SlipText);
        }
    }
}
