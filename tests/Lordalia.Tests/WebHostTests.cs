/*
 * Runs the self-hosted web server inside the test process, sends point-of-sale requests to it and
 * checks what lands in the slip queue and other tables. WebServer is an xUnit class fixture, so
 * one server is started before the first WebHostTests test and closed after the last. Send turns a
 * body into JSON, fails the test on any non-success status and returns the raw response text.
 * Because the server runs in the same process, its static caches are the same ones the tests read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Web.Http.SelfHost;
using BelraBex;
using BelraBex.Structs;
using Newtonsoft.Json;
using Xunit;

namespace Lordalia.Tests
{
    public class WebServer : IDisposable
    {
        private readonly HttpSelfHostServer mServer;
        public readonly string BaseAddress;

        public WebServer()
        {
            // Binding to port 0 makes the OS choose a free port. The port is read and the listener
            // stopped so the server can bind to it.
            TcpListener lListener = new TcpListener(IPAddress.Loopback, 0);
            lListener.Start();
            int lPort = ((IPEndPoint)lListener.LocalEndpoint).Port;
            lListener.Stop();
            BaseAddress = "http://127.0.0.1:" + lPort + "/LordaliaServer";
            // The database is seeded before the server starts, so it begins against seeded data.
            SlipTests.seedPos();
            mServer = WEBHOST.Program.Start(BaseAddress);
        }

        public string Send(HttpMethod pMethod, string pPath, object pBody = null)
        {
            using (HttpClient lClient = new HttpClient())
            {
                HttpRequestMessage lRequest = new HttpRequestMessage(pMethod, BaseAddress + "/" + pPath);
                if (pBody != null)
                {
                    lRequest.Content = new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json");
                }
                // Blocking on Result keeps each test sequential. The server answers in the same
                // process, on its own threads.
                HttpResponseMessage lResponse = lClient.SendAsync(lRequest).Result;
                string lContent = lResponse.Content.ReadAsStringAsync().Result;
                // The response body is the failure message, so a server error shows its text in
                // the test output.
                Assert.True(lResponse.IsSuccessStatusCode, lContent);
                return lContent;
            }
        }

        public void Dispose()
        {
            // The server is closed and awaited before it is disposed.
            mServer.CloseAsync().Wait();
            mServer.Dispose();
        }
    }

    public class WebHostTests : IClassFixture<WebServer>
    {
        private readonly WebServer mServer;

        public WebHostTests(WebServer pServer)
        {
            mServer = pServer;
        }

        private string post(string pPath, object pBody)
        {
            return mServer.Send(HttpMethod.Post, pPath, pBody);
        }

        [Fact]
        public void RawAndDrawnDocketsAreQueuedAndTheDrawnOneIsServedAsData()
        {
            SlipTests.seedPos();
            // The same tab is posted from terminal 1 and then from terminal 2. Each post returns
            // the JSON literal true.
            Assert.Equal("true", post("web/ProcessPOSDocket", new { PosTabID = 1, POSTerminalID = 1, ActiveUserID = 5, TableName = "Table 7" }));
            Assert.Equal("true", post("web/ProcessPOSDocket", new { PosTabID = 1, POSTerminalID = 2, ActiveUserID = 5, TableName = "Table 7" }));
            // Exactly one queued slip carries the balance line, and it is flagged for raw
            // printing.
            Assert.Equal(new[] { "True" }, SlipTests.column("SELECT PrintRaw FROM SdSlipQueue WHERE SlipText LIKE '%Balance Due                       100.00%'"));
            // Each post adds one to the tab's docket print count, giving 2.
            Assert.Equal(new[] { "2" }, SlipTests.column("SELECT DocketPrintCount FROM SdPosTabs"));

            List<POSSlipBuilder.Models.DocketConstructionData> lDockets = JsonConvert.DeserializeObject<List<POSSlipBuilder.Models.DocketConstructionData>>(
                mServer.Send(HttpMethod.Get, "POSApp/Slips/GetDocketData?pVenueID=1"));
            // The docket served as data has queue ID 2, the one queued by the second post.
            Assert.Equal(2, lDockets[0].SlipQueueID);
            Assert.Equal("SlipPrinter", lDockets[0].POSTerminal.Printer);
            Assert.Equal(100m, lDockets[0].FooterBalDue);
            Assert.Equal(new[] { "Steak", "House Wine" }, new[] { lDockets[0].PosTrans[0].Name, lDockets[0].PosTrans[1].Name });
        }

        [Fact]
        public void APayoutIsQueuedForTheTerminalsPrinter()
        {
            SlipTests.seedPos("INSERT INTO SdTransactions (PaymentTypeID, Amount, PayoutReason, DateCreated) VALUES (20, 150, 'Fresh fish', '2026-12-10 09:15:00')");
            // The body is the list of transaction IDs. ID 4 is the payout row added after the base
            // POS seed, while the user and terminal go in the query string.
            Assert.Equal("true", post("web/ProcessPOSPayoutSlip?pActiveUserID=5&pPOSTerminalID=1", new List<int> { 4 }));
            // The payout slip goes to the printer of terminal 1, the terminal passed in the query
            // string.
            Assert.Equal(new[] { "SlipPrinter" }, SlipTests.column("SELECT PrinterName FROM SdSlipQueue WHERE SlipText LIKE '%Payout%150.00%Fresh fish%'"));
        }

        [Fact]
        public void OrdersWithAReturnStoreTheReturnAndQueueEachPrintersSlip()
        {
            SlipTests.seedPos();
            List<SdhTransaction> lTrans = SlipTests.tabTransactions(1);
            POSPrintDetails lDetails = new POSPrintDetails
            {
                PosTerminal = SdhTerminals.Load(1), PosTerminalID = 1, PosTabId = 1, UserId = 5, ActiveUserID = 5, TableName = "Table 7", CombinedPrinter = "< None >", Trans = lTrans,
                TransactionListViewDetails = new List<PosTransactionListViewDetails>
                {
                    new PosTransactionListViewDetails { Text = "Steak", TransactionId = 1, Quantity = 2, SubItemsCount = 2 },
                    new PosTransactionListViewDetails { Text = "House Wine", TransactionId = 2, Quantity = 2, SubItemsCount = 2 }
                },
                PosProductsPerPrinterList = new List<POSProductsPerPrinter>(),
                ReturnsStruct = new POSReturnsStruct { PosTabID = 1, OrigInvCode = "C1", OrigInvNumber = "INV-9", Reason = "Cold food" }
            };
            // The whole print details object, with the return, is posted as JSON.
            Assert.Equal("true", post("web/ProcessPOSOrders", lDetails));
            // The return's original invoice number and reason are stored against the tab. The
            // query joins them with a space using SQL string concatenation.
            Assert.Equal(new[] { "INV-9 Cold food" }, SlipTests.column("SELECT OrigInvNumber + ' ' + Reason FROM SdPosReturns WHERE PosTabID=1"));
            // Slips are expected in queue order: one for the kitchen printer, then two for the bar
            // printer.
            Assert.Equal(new[] { "KitchenPrinter", "BarPrinter", "BarPrinter" }, SlipTests.column("SELECT PrinterName FROM SdSlipQueue ORDER BY SlipQueueID"));
        }

        [Fact]
        public void ARequestFromATrustedSitesOriginIsTrusted()
        {
            HttpRequestMessage lRequest = new HttpRequestMessage(HttpMethod.Post, mServer.BaseAddress + "/web/ProcessPOSDocket");
            lRequest.Headers.Add("Origin", "https://services.portal.example");
            // The trust check is called directly on the request object; no request is sent to the
            // server.
            Assert.True(WEBHOST.Attributes.TrustRequestActionFilterEvents.TrustedUserRequest(lRequest));
            // The first Origin value is removed before the second is added, because Add would
            // otherwise give the header both values.
            lRequest.Headers.Remove("Origin");
            lRequest.Headers.Add("Origin", "https://elsewhere.example");
            Assert.False(WEBHOST.Attributes.TrustRequestActionFilterEvents.TrustedUserRequest(lRequest));
        }

        [Fact]
        public void EachRequestDropsTheCachedLists()
        {
            SlipTests.seedPos();
            // The seed gives three payment types, and reading them fills the cache.
            Assert.Equal(3, SdlCache.PaymentTypes.Count);
            TestDatabase.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (11, 'Voucher', 1)");
            // A row inserted directly does not change the cached count.
            Assert.Equal(3, SdlCache.PaymentTypes.Count);
            mServer.Send(HttpMethod.Get, "POSApp/Slips/GetDocketData?pVenueID=1");
            // Any request handled by the server drops the cached lists, so the next read sees the
            // fourth type.
            Assert.Equal(4, SdlCache.PaymentTypes.Count);
        }
    }
}
