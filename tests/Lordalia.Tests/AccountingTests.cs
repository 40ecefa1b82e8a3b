/*
 * Tests of the accounting export code. They cover how DoSummaryTotals groups transactions into
 * line items, and how a summary is posted to the accounting server as tax invoices, customer
 * returns and supplier invoices. They also cover the refusal of an unmapped GL account, repost
 * detection, invoice number lookup and the reset done by ClearMBO. Each test rebuilds the database
 * with TestDatabase.Fresh from SQL statements before calling the code under test, and the posting
 * tests read back the documents that the shared SageAccountingServer recorded. Documents pile up
 * on that server across tests, so the tests compare counts taken before and after rather than
 * fixed totals.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using Newtonsoft.Json.Linq;
using SageAccountingStandIn;
using Xunit;

namespace Lordalia.Tests
{
    /// <summary>
    /// xUnit makes one instance of this fixture for every test in AccountingTests and disposes it
    /// when they are done, so all those tests talk to the same server.
    /// </summary>
    public class AccountingServer : IDisposable
    {
        public SageAccountingServer Server { get; private set; }

        public AccountingServer()
        {
            // The server's address comes from the AccountingURL app setting.
            Server = new SageAccountingServer(ConfigurationManager.AppSettings["AccountingURL"]);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class AccountingTests : IClassFixture<AccountingServer>
    {
        private readonly SageAccountingServer mServer;

        public AccountingTests(AccountingServer pServer)
        {
            mServer = pServer.Server;
        }

        /// <summary>
        /// This venue row is shared by the posting and ClearMBO tests. Guest control 40 is the
        /// CustomerId the posting test expects on the invoice, DEBCTRL is the debtor control
        /// account, and item 9 is the TaxTypeId expected on untaxed lines. postingDatabase later
        /// sets PastelExludeSuppliersGRVs to 0 so that supplier invoices are posted.
        /// </summary>
        private const string mVenue = "INSERT INTO SdVenues (VenueID, Name, AccountingSystem, PastelCompanyID, PastelGuestControlID, PastelDebtorControlAccount, PastelZeroTaxItemID, PastelExcludePayments, PastelExludeSuppliersGRVs) " +
            "VALUES (1, 'Lodge', 0, 77, 40, 'DEBCTRL', 9, 1, 1)";

        /// <summary>
        /// Builds a transaction whose description is its GL code plus " description". TaxID is 1
        /// when a tax percentage is given and 2 otherwise, so tran(3, "1000", 50, 0, 0, 5) gets
        /// TaxID 2 and recon 5.
        /// </summary>
        private static AccountingTransStruct tran(int pID, string pGLCode, decimal pAmount, decimal pTax, double pTaxPerc, int pReconID = 0)
        {
            return new AccountingTransStruct { TransactionID = pID, GLCode = pGLCode, GLDescription = pGLCode + " description", Amount = pAmount, TaxAmount = pTax, TaxPercentage = pTaxPerc, TaxID = pTaxPerc > 0 ? 1 : 2, ReconID = pReconID };
        }

        /// <summary>
        /// Renders a line item as "GL amount/tax@rate" with its payment, deposit and credit-note
        /// flags, so a whole result list can be checked in one assertion, for example "8400
        /// 400.00/0.00@0 payment".
        /// </summary>
        private static string line(AccountingLineItem pLine)
        {
            return pLine.GLCode + " " + pLine.Amount.ToString("0.00") + "/" + pLine.TaxAmount.ToString("0.00") + "@" + pLine.TaxPerc + (pLine.IsPayment ? " payment" : "") +
                (pLine.IsDepositPayment ? " deposit" : "") + (pLine.IsCreditNote ? " credit " + string.Join(",", pLine.CredNoteTransIds) : "");
        }

        [Fact]
        public void DoSummaryTotalsTotalsEachGLAccountPerTaxAndSortsPaymentsDepositsAndCreditNotes()
        {
            // Expense type 24 is the one given to transaction 6 below. It is what makes that
            // transaction a credit note.
            TestDatabase.Fresh("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, ShowRefund) VALUES (24, 'Credit Note', 0), (30, 'Refund', 1)");
            // Payment dates are set relative to this close time: two hours before it, or two days
            // after it.
            DateTime lClose = new DateTime(2026, 12, 10, 23, 0, 0);
            // All of these belong to recon 5 except transaction 5 (999), which belongs to recon 4.
            // The day end for recon 5 therefore leaves it out, while the close and post adds it
            // in.
            List<AccountingTransStruct> lTrans = new List<AccountingTransStruct>
            {
                tran(1, "1000", 115, 15, 15, 5), tran(2, "1000", 230, 30, 15, 5), tran(3, "1000", 50, 0, 0, 5), tran(4, "1010", 57.5m, 7.5m, 15, 5),
                tran(5, "1000", 999, 0, 15, 4),
                tran(6, "1000 (Credit Note)", -115, -15, 15, 5), tran(7, "8400", -300, 0, 0, 5), tran(8, "8400", -100, 0, 0, 5), tran(9, "8500", -200, 0, 0, 5)
            };
            // This is rebuilt by hand because tran does not set ExpenseTypeID.
            lTrans[5] = new AccountingTransStruct { TransactionID = 6, GLCode = "1000 (Credit Note)", Amount = -115, TaxAmount = -15, TaxPercentage = 15, TaxID = 1, ReconID = 5, ExpenseTypeID = 24 };
            // Indices 6 to 8 (GL 8400, 8400, 8500) become payments with TaxID 0 and payment type
            // 2. Only the 8500 payment is dated after the close, and the expected output reports
            // it as a deposit.
            for (int i = 6; i < 9; i++)
            {
                // The element is changed through a local variable and then stored back at its
                // index.
                AccountingTransStruct lPay = lTrans[i];
                lPay.TaxID = 0;
                lPay.PaymentTypeID = 2;
                lPay.EffectiveDate = i == 8 ? lClose.AddDays(2) : lClose.AddHours(-2);
                lTrans[i] = lPay;
            }
            AccountingExportStruct lExport = new AccountingExportStruct { Transactions = lTrans, Balances = new AccountingBalances { Debtor = "DEBCTRL", CloseDate = lClose } };

            // Day end of recon 5. The two 15% food sales merge (115+230 = 345, tax 15+30 = 45),
            // the 0% sale of 50 stays on its own line, and the payments come out positive (8400:
            // 300+100 = 400). The credit note lists transaction 6, and the deposit comes before
            // the payments.
            List<AccountingLineItem> lDayEnd = GarletorAccountingExports.DoSummaryTotals(lExport, ReportAccountingType.DayEnd, 5);
            Assert.Equal(new[] { "1000 345.00/45.00@15", "1000 50.00/0.00@0", "1010 57.50/7.50@15", "1000 (Credit Note) -115.00/-15.00@15 credit 6",
                "8500 200.00/0.00@0 payment deposit", "8400 400.00/0.00@0 payment" }, lDayEnd.Select(line));
            // Every line takes its debtor from Balances.Debtor, whatever its GL code.
            Assert.All(lDayEnd, L => Assert.Equal("DEBCTRL", L.Debtor));

            // A close and post with recon 0 takes every recon. Recon 4's 999 raises the food line
            // to 345+999 = 1344, but its tax stays 45 because transaction 5 carries no tax amount.
            // Payments keep their negative sign, and the credit note moves to the end.
            List<AccountingLineItem> lClosePost = GarletorAccountingExports.DoSummaryTotals(lExport, ReportAccountingType.CloseAndPost, 0);
            Assert.Equal(new[] { "1000 1344.00/45.00@15", "1000 50.00/0.00@0", "1010 57.50/7.50@15",
                "8500 -200.00/0.00@0 payment deposit", "8400 -400.00/0.00@0 payment", "1000 (Credit Note) -115.00/-15.00@15 credit 6" }, lClosePost.Select(line));
        }

        /// <summary>
        /// Sets up the data for posting. Products 3, 4 and 1 map to accounting IDs 501, 502 and
        /// 503, and only the room (1) is accommodation. Tax 1 maps to 11 with code VAT15. Invoice 8
        /// holds transactions 1, 2 and 4, and credit note transaction 3 refers to invoice 8. Export
        /// 2 has two GRVs with a discount of 23 including tax (PO-1) and 20 before tax (PO-2).
        /// </summary>
        private static void postingDatabase()
        {
            TestDatabase.Fresh(mVenue,
                "INSERT INTO SdlTaxes (TaxID, Name, Percentage) VALUES (1, 'VAT', 15)",
                "INSERT INTO SdlProducts (ProductID, Name, IsAccommodation) VALUES (3, 'Steak', 0), (4, 'Salad', 0), (1, 'Room', 1)",
                "INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, ShowRefund) VALUES (24, 'Credit Note', 0)",
                "INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID) VALUES ('1000', 'Food', 3), ('1010', 'Salads', 4), ('1100', 'Rooms', 1)",
                "INSERT INTO SdlPastelMappings (ProductID, Pastel_InternalID) VALUES (3, 501), (4, 502), (1, 503)",
                "INSERT INTO SdlPastelMappings (TaxID, Pastel_InternalID, InternalCode) VALUES (1, 11, 'VAT15')",
                "INSERT INTO SdlAccountingExports (AccountingExportID) VALUES (2)",
                "INSERT INTO SdTransactions (TransactionID, ProductID, Amount, Tax1, Tax1Perc) VALUES (1, 3, 230, 30, 15), (2, 1, 50, 0, 0), (4, 4, 115, 15, 15)",
                "INSERT INTO SdTransactions (TransactionID, ExpenseTypeID, CreditNote_InvoiceID, Amount, Tax1, Tax1Perc) VALUES (3, 24, 8, -230, -30, 15)",
                "INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (8, 1, 0), (8, 2, 0), (8, 4, 0)",
                "UPDATE SdVenues SET PastelExludeSuppliersGRVs = 0, PastelSupplierTaxID = 1",
                "INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID, InvoiceTaxPerc, DiscountAmount, DiscountincTax, Pastel_ExportID) VALUES ('PO-1', 4, 15, 23, 1, 2), ('PO-2', 4, 15, 20, 0, 2)",
                "INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, TaxPerc, UnitPrice, NumUnitsReceived) VALUES ('PO-1', 3, 15, 100, 1), ('PO-2', 3, 15, 100, 1)");
        }

        /// <summary>
        /// Wraps the given lines as a close and post of export 2. The tests expect the invoice
        /// reference "Post 2" and the InvoiceID 2 to come from this export ID.
        /// </summary>
        private static AccountingPostData postData(params AccountingLineItem[] pLines)
        {
            return new AccountingPostData { ExportID = 2, ExportDate = new DateTime(2026, 12, 10), ReportAccountingType = ReportAccountingType.CloseAndPost, LineItems = pLines.ToList() };
        }

        /// <summary>
        /// Renders a posted document line as "id total exclusive tax rate taxtype". The rate is
        /// sent as a fraction, so 15% prints as 0.15.
        /// </summary>
        private static string documentLine(JToken pLine)
        {
            return pLine["SelectionId"] + " " + ((decimal)pLine["Total"]).ToString("0.00") + " " + ((decimal)pLine["Exclusive"]).ToString("0.00") + " " + ((decimal)pLine["Tax"]).ToString("0.00") + " " +
                ((double)pLine["TaxPercentage"]).ToString("0.##") + " " + pLine["TaxTypeId"];
        }

        [Fact]
        public void ATaxInvoiceAndACreditNoteArePostedAndTheInvoiceIsLinkedToTheExport()
        {
            postingDatabase();
            // Three lines: food at 15%, untaxed rooms, and a credit note of -230 that names
            // transaction 3.
            AccountingPostData lData = postData(
                new AccountingLineItem { GLCode = "1000", GLDescription = "Food", Amount = 345, AmountExl = 300, TaxAmount = 45, TaxPerc = 15, TaxID = 1 },
                new AccountingLineItem { GLCode = "1100", GLDescription = "Rooms", Amount = 50, AmountExl = 50, TaxPerc = 0 },
                new AccountingLineItem { GLCode = "1000 (Credit Note)", Amount = -230, AmountExl = -200, TaxAmount = -30, TaxPerc = 15, TaxID = 1, IsCreditNote = true, ExpenseTypeID = 24, CredNoteTransIds = new List<int> { 3 } });
            // PostToSummary fills this by ref with the posted TaxInvoices, SupplierInvoices and
            // the IsRepost flag.
            JObject lPosted = new JObject();
            string lMessage;

            // The message returned by PostToSummary becomes the failure text when posting does not
            // succeed.
            Assert.True(SdlAccountingExports.PostToSummary(lData, ref lPosted, out lMessage), lMessage);

            // The newest TaxInvoice is the one just posted, because earlier tests may have left
            // documents on the shared server.
            JObject lInvoice = mServer.Documents("TaxInvoice").Last();
            Assert.Equal(new object[] { 40, "Post 2", 2 }, new object[] { (int)lInvoice["CustomerId"], (string)lInvoice["Reference"], (int)lInvoice["InvoiceID"] });
            // GL 1000 reaches item 501 through product 3, and GL 1100 reaches 503 through the room
            // product, which is accommodation. The untaxed line gets tax type 9, the venue's
            // zero-tax item.
            Assert.Equal(new[] { "501 345.00 300.00 45.00 0.15 11 False", "503 50.00 50.00 0.00 0 9 True" }, lInvoice["Lines"].Select(L => documentLine(L) + " " + L["pIsAccom"]));
            Assert.Equal("VAT15", (string)lInvoice["Lines"][0]["TaxTypeCode"]);
            // This count is kept so the repost further down can show that no second invoice is
            // sent.
            int lInvoices = mServer.Documents("TaxInvoice").Count;
            Assert.Equal((int)lInvoice["ID"], (int)lPosted["TaxInvoices"][0]["ID"]);
            Assert.False((bool)lPosted["IsRepost"]);
            // The posted invoice's ID is stored in SdlPastelMappings against Post_InvoiceID 2.
            Assert.Equal((int)lInvoice["ID"], Convert.ToInt32(GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT Pastel_InternalID FROM SdlPastelMappings WHERE Post_InvoiceID=2")).Rows[0][0]));

            JObject lReturn = mServer.Documents("CustomerReturn").Last();
            Assert.Equal("2", (string)lReturn["Reference"]);
            // each GL account at a rate returns its own lines only, with its tax code and whether it is accommodation
            Assert.Equal(new[] { "501 230.00 200.00 30.00 0.15 11 VAT15 False", "502 115.00 100.00 15.00 0.15 11 VAT15 False", "503 50.00 50.00 0.00 0 9 NONE True" },
                lReturn["Lines"].Select(L => documentLine(L) + " " + L["TaxTypeCode"] + " " + L["pIsAccom"]));
            // a GRV's discount with tax (PO-1) and before tax (PO-2) is a line of 23 with 3 tax at the invoice's rate
            Assert.Equal(new[] { "0 -23.00 -20.00 -3.00 0.15 11", "0 -23.00 -20.00 -3.00 0.15 11" }, lPosted["SupplierInvoices"].Select(I => documentLine(I["Lines"].Last())));
            // Once export 2 has been posted, CheckIsRepost reports it as already exported.
            Assert.True(SdlAccountingExports.CheckIsRepost(ReportAccountingType.CloseAndPost, 2));

            // posted again, the export is a repost: its invoice is saved again under its ID, and no credit note is sent
            int lReturns = mServer.Documents("CustomerReturn").Count;
            // The same data is posted a second time.
            Assert.True(SdlAccountingExports.PostToSummary(lData, ref lPosted, out lMessage), lMessage);
            Assert.True((bool)lPosted["IsRepost"]);
            Assert.Equal((int)lInvoice["ID"], (int)lPosted["TaxInvoices"][0]["ID"]);
            // The invoice count is unchanged, so no new TaxInvoice document was created.
            Assert.Equal(lInvoices, mServer.Documents("TaxInvoice").Count);
            Assert.Equal(lReturns, mServer.Documents("CustomerReturn").Count);
        }

        [Fact]
        public void AnUnmappedGLAccountIsRefusedWithItsMessageAndNothingIsPosted()
        {
            postingDatabase();
            // The count taken before the call shows that nothing is posted when the call is
            // refused.
            int lInvoices = mServer.Documents("TaxInvoice").Count;
            JObject lInvoice = new JObject();
            string lMessage;

            // The mapping is fetched first. Its message is replaced by the one TaxInvoicesNew
            // gives back. GL 4444 has no row in SdlGLCodes.
            bool lDone = SdlAccountingExports.TaxInvoicesNew(postData(new AccountingLineItem { GLCode = "1000", Amount = 10, TaxPerc = 15 }, new AccountingLineItem { GLCode = "4444", Amount = 5 }),
                SdlAccountingExports.GetMapping(out lMessage), ref lInvoice, out lMessage);

            // The whole post is refused, including the mapped 1000 line: the invoice count is
            // unchanged.
            Assert.False(lDone);
            Assert.Equal("Could not post data, GlAccount (4444) not mapped to accounting system", lMessage);
            Assert.Equal(lInvoices, mServer.Documents("TaxInvoice").Count);
        }

        [Fact]
        public void CheckIsRepostTellsWhetherAnExportMonthEndOrDayEndWasExported()
        {
            // For each report type, one row has a DateExported and one does not: exports 1 and 2,
            // month ends 3 and 4, recons 5 and 6.
            TestDatabase.Fresh("INSERT INTO SdlAccountingExports (AccountingExportID, DateExported) VALUES (1, '2026-12-01'), (2, NULL)",
                "INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, DateExported) VALUES (3, '2026-11-30', '2026-12-01'), (4, '2026-12-31', NULL)",
                "INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, DateExported) VALUES (5, '2026-12-09', '2026-12-09'), (6, '2026-12-10', NULL)");

            // An ID counts as a repost only when its row in the table for that report type has an
            // export date. The last case asks the day-end table for ID 3, which exists only as a
            // month end, so the answer is false.
            Assert.Equal(new[] { true, false, true, false, true, false, false }, new[]
            {
                SdlAccountingExports.CheckIsRepost(ReportAccountingType.CloseAndPost, 1), SdlAccountingExports.CheckIsRepost(ReportAccountingType.CloseAndPost, 2),
                SdlAccountingExports.CheckIsRepost(ReportAccountingType.MonthEnd, 3), SdlAccountingExports.CheckIsRepost(ReportAccountingType.MonthEnd, 4),
                SdlAccountingExports.CheckIsRepost(ReportAccountingType.DayEnd, 5), SdlAccountingExports.CheckIsRepost(ReportAccountingType.DayEnd, 6),
                SdlAccountingExports.CheckIsRepost(ReportAccountingType.DayEnd, 3)
            });
        }

        [Fact]
        public void TaxInvoiceNumberIsTheAccountingSystemsIdOrGuidOfTheInvoice()
        {
            // Invoice 12 maps to 345 and invoice 13 maps to 0. Invoice 12 also has a GUID stored
            // under Post_InvoiceID.
            TestDatabase.Fresh("INSERT INTO SdlPastelMappings (InvoiceID, Pastel_InternalID) VALUES (12, 345), (13, 0)",
                "INSERT INTO SdlPastelMappings (Post_InvoiceID, InternalGuid) VALUES (12, '6f9619ff-8b86-d011-b42d-00c04fc964ff')");

            // Pastel returns Pastel_InternalID, or an empty string when it is 0 or there is no
            // row. Sage returns InternalGuid. Any other system gives an empty string.
            Assert.Equal(new[] { "345", "", "", "6f9619ff-8b86-d011-b42d-00c04fc964ff", "", "" }, new[]
            {
                SdlAccountingExports.TaxInvoiceNumber(12, (int)AccountingSystems.Pastel), SdlAccountingExports.TaxInvoiceNumber(13, (int)AccountingSystems.Pastel),
                SdlAccountingExports.TaxInvoiceNumber(14, (int)AccountingSystems.Pastel), SdlAccountingExports.TaxInvoiceNumber(12, (int)AccountingSystems.Sage),
                SdlAccountingExports.TaxInvoiceNumber(13, (int)AccountingSystems.Sage), SdlAccountingExports.TaxInvoiceNumber(12, 0)
            });
        }

        [Fact]
        public void ClearMBOResetsTheAccountingLinksAndExportDates()
        {
            // Every table that ClearMBO resets gets a row linked to export 2 or marked as
            // exported.
            TestDatabase.Fresh(mVenue,
                "INSERT INTO SdTransactions (ProductID, Amount, TaxTypeID, Pastel_ExportID) VALUES (3, 10, 11, 2)",
                "INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Pastel_ExportID) VALUES (8, 1, 2)",
                "INSERT INTO SdInvoices (PrintCount, Pastel_ExportID) VALUES (1, 2)",
                "INSERT INTO SdlGoodsReceivedHeader (OrderNumber, SupplierID, Pastel_ExportID) VALUES ('PO-1', 4, 2)",
                "INSERT INTO SdlPastelMappings (Post_InvoiceID, Pastel_InternalID) VALUES (2, 345)",
                "INSERT INTO SdlAccountingExports (AccountingExportID, DateExported) VALUES (2, '2026-12-01')",
                "INSERT INTO SdlMonthEnds (MonthEndID, DateExported, DepStillToAllocate) VALUES (3, '2026-12-01', 12)",
                "INSERT INTO SdSalesRecon (SalesReconID, DateExported, DepStillToAllocate) VALUES (5, '2026-12-01', 7)");
            // The venue cache is read before the clear, so the checks after it show that the cache
            // was refreshed.
            Assert.Equal(40, SdlCache.ActiveVenue.PastelGuestControlID);

            SdlAccountingExports.ClearMBO();

            // Runs a single-value COUNT query and returns the result as an int.
            Func<string, int> lCount = pSql => Convert.ToInt32(GarletorCache.GetDataTable(GarletorCache.GetDataSet(pSql)).Rows[0][0]);
            // All counts are expected to be zero: the venue's accounting IDs and every
            // Pastel_ExportID link are null, the mappings and exports are deleted, and the
            // month-end and recon export dates and DepStillToAllocate are null.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 0 }, new[]
            {
                lCount("SELECT COUNT(*) FROM SdVenues WHERE PastelCompanyID IS NOT NULL OR PastelGuestControlID IS NOT NULL OR PastelZeroTaxItemID IS NOT NULL"),
                lCount("SELECT COUNT(*) FROM SdTransactions WHERE TaxTypeID IS NOT NULL OR Pastel_ExportID IS NOT NULL"),
                lCount("SELECT COUNT(*) FROM SxInvoiceTransaction WHERE Pastel_ExportID IS NOT NULL"), lCount("SELECT COUNT(*) FROM SdInvoices WHERE Pastel_ExportID IS NOT NULL"),
                lCount("SELECT COUNT(*) FROM SdlGoodsReceivedHeader WHERE Pastel_ExportID IS NOT NULL"), lCount("SELECT COUNT(*) FROM SdlPastelMappings") + lCount("SELECT COUNT(*) FROM SdlAccountingExports"),
                lCount("SELECT COUNT(*) FROM SdlMonthEnds WHERE DateExported IS NOT NULL OR DepStillToAllocate IS NOT NULL"),
                lCount("SELECT COUNT(*) FROM SdSalesRecon WHERE DateExported IS NOT NULL OR DepStillToAllocate IS NOT NULL")
            });
            // The cached venue loses its guest control account but keeps its debtor control
            // account.
            Assert.Equal(0, SdlCache.ActiveVenue.PastelGuestControlID);
            Assert.Equal("DEBCTRL", SdlCache.ActiveVenue.PastelDebtorControlAccount);
        }
    }
}
