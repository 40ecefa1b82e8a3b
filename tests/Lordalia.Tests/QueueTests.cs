/*
 * Runs the POS printing queue against a shared web server fixture. Queued slips and dockets are
 * printed to PDF, and each result is reported back to SdSlipQueue. Server failures surface as
 * exceptions whose message is the JSON of LordaliaExceptionDetails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using POSPrintingQueue;
using POSPrintingQueue.Communication;
using POSSlipBuilder.Models;
using StandalonePOS.Slips;
using StandalonePOS.Slips.Models;
using Xunit;

namespace Lordalia.Tests
{
    public class QueueTests : IClassFixture<WebServer>
    {
        /// <summary>
        /// Shared by both tests through IClassFixture, so it is created once for the class.
        /// </summary>
        private readonly WebServer mServer;

        public QueueTests(WebServer pServer)
        {
            mServer = pServer;
        }

        [Fact]
        public void OneRunPrintsEachWaitingSlipAndDocketAndReportsEachResult()
        {
            // Terminal 3 names a printer this machine does not have; the three queued rows are a
            // raw slip, a drawn slip and an empty raw slip.
            SlipTests.seedPos("INSERT INTO SdPosTerminals (TerminalID, TermNo, TermName, Printer, PrintRaw) VALUES (3, 'T3', 'Patio', 'NoSuchPrinter', 0)",
                "INSERT INTO SdSlipQueue (PrinterName, SlipText, PrintRaw, Printed) VALUES ('KitchenPrinter', 'RAW KITCHEN SLIP', 1, 0), ('BarPrinter', 'DRAWN BAR SLIP', 0, 0), ('SlipPrinter', '', 1, 0)");
            // Each processed docket is queued as well, so the table ends with five rows, the fifth
            // being terminal 3's.
            Assert.True(Docket.Process(new DocketModel { PosTabID = 1, POSTerminalID = 2, ActiveUserID = 5, TableName = "Table 7" }));
            Assert.True(Docket.Process(new DocketModel { PosTabID = 1, POSTerminalID = 3, ActiveUserID = 5, TableName = "Table 7" }));

            string[] lBefore = PrintedPdfs.Existing();
            new QueueManager(mServer.BaseAddress).PrintSlips().Wait();
            // Four PDFs: the two text slips, the blank page of the empty slip and terminal 2's
            // docket with its balance.
            string lPrinted = PrintedPdfs.WaitForNew(lBefore, 4);
            Assert.Contains("RAW KITCHEN SLIP", lPrinted);
            Assert.Contains("DRAWN BAR SLIP", lPrinted);
            Assert.Contains("-- End of Report --", lPrinted);
            Assert.Matches(@"Balance Due\s+R 100\.00", lPrinted);

            string[] lResults = null;
            // The reports may land after PrintSlips returns, so this polls up to 40 times at 250
            // ms while any row still reads "0 ", unprinted with no reason; a failed row carries
            // its reason and does not hold up the wait.
            for (int i = 0; i < 40 && (lResults == null || lResults.Contains("0 ")); i++)
            {
                Thread.Sleep(250);
                lResults = SlipTests.column("SELECT Printed + ' ' + ISNULL(FailureReason, '') FROM SdSlipQueue ORDER BY SlipQueueID");
            }
            // an empty raw slip prints a blank page
            Assert.Equal(new[] { "1 ", "1 ", "1 ", "1 " }, lResults.Take(4));
            // the docket for a printer this machine lacks has no document to print
            Assert.StartsWith("0 There is no document to print", lResults[4]);
            // a reported slip is not served again; an unknown one is not found
            Assert.Equal("[]", mServer.Send(HttpMethod.Post, "POSApp/Slips/GetSlips?pVenueID=1", new List<string> { "KitchenPrinter", "BarPrinter" }));
            Assert.Equal("false", mServer.Send(HttpMethod.Post, "POSApp/Slips/UpdatePrinterQueue?pVenueID=1", new { QueueID = 99, Printed = true }));
        }

        [Fact]
        public void AFailingAnswerBecomesTheExceptionMessageItBuilds()
        {
            SlipTests.seedPos("INSERT INTO SdSlipQueue (PrinterName, SlipText, PrintRaw, Printed) VALUES ('KitchenPrinter', 'soup', 1, 0)");
            // GetSlips with a null body answers 500 here, and the wrapper turns that answer into
            // an exception whose message is the JSON of its details.
            Exception lError = Assert.ThrowsAny<Exception>(() => new CommunicationWrapper(mServer.BaseAddress + "/POSApp/Slips/").Post<List<SlipData>>("GetSlips?pVenueID=1", null));
            CommunicationWrapper.LordaliaExceptionDetails lDetails = JsonConvert.DeserializeObject<CommunicationWrapper.LordaliaExceptionDetails>(lError.Message);
            Assert.Equal(500, lDetails.Code);
            Assert.Equal("InternalServerError", lDetails.Type);
            Assert.Equal("An error has occurred.", lDetails.Exception.Message);

            // Port 1 has nothing listening, and the wrapper reports the failed connection as code
            // 400, BadRequest.
            lError = Assert.ThrowsAny<Exception>(() => new CommunicationWrapper("http://127.0.0.1:1/LordaliaServer/POSApp/Slips/").Get<List<DocketConstructionData>>("GetDocketData"));
            lDetails = JsonConvert.DeserializeObject<CommunicationWrapper.LordaliaExceptionDetails>(lError.Message);
            Assert.Equal(400, lDetails.Code);
            Assert.Equal("BadRequest", lDetails.Type);
            Assert.False(string.IsNullOrEmpty(lDetails.Exception.Message));
        }
    }
}
