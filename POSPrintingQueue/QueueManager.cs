/*
 * Pulls pending print jobs for one venue from the server, prints them on this machine and reports
 * each job's outcome back. PrintSlips runs two passes on a worker thread: ready-made slips first,
 * sent raw or formatted according to their flag, then docket data that is turned into a print
 * document locally. Each printed or failed job is followed by an UpdatePrinterQueue post keyed by
 * its queue ID. Each server call builds a fresh CommunicationWrapper on the /POSApp/Slips/ path,
 * so no request state carries between calls.
 */
using POSPrintingQueue.Communication;
using POSPrintingQueue.Models;
using POSSlipBuilder.Formatted;
using POSSlipBuilder.Models;
using SdlBase;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;

namespace POSPrintingQueue
{
    public class QueueManager
    {
        private string mServerURL = string.Empty;
        private int mVenueID = SdlCache.ActiveVenueID;

        public QueueManager(string pAPIUrl) 
        {
            // The venue is read once from the cache when the manager is built. Later calls use
            // this copy even if the active venue changes.
            mVenueID = SdlCache.ActiveVenueID;
            mServerURL = pAPIUrl;
        }

        private CommunicationWrapper GetCommunicationWrapper()
        {
            // The URL is checked on every call, so an empty one surfaces as an ArgumentException
            // at the first server call, not in the constructor.
            if (string.IsNullOrEmpty(mServerURL))
            {
                throw new ArgumentException("Connection string not set");
            }

            // For venue 5, the slip query resolves to the base URL plus
            // /POSApp/Slips/GetSlips?pVenueID=5.
            return new CommunicationWrapper(mServerURL + "/POSApp/Slips/");
        }

        public Task PrintSlips()
        {
            // Slips are handled before dockets. If the slip pass throws, the docket pass is
            // skipped and the returned task faults with that exception.
            return Task.Run
            (() =>
                {
                    getSlipsToPrint();
                    getFormattedDocketsToPrint();
                }
            );
        }

        private void getSlipsToPrint()
        {
            try
            {
                // The names of the printers installed on this machine are posted with the slip
                // request.
                var lPrinters = PrinterSettings
                                     .InstalledPrinters
                                     .Cast<String>()
                                     .ToList();

                var lSlips = GetCommunicationWrapper().Post<List<SlipData>>("GetSlips?pVenueID=" + mVenueID.ToString(), lPrinters);

                if (lSlips == null || lSlips.Count <= 0)
                    return;

                foreach (var lSlip in lSlips)
                {
                    // When PrintRaw is set, the unformatted printer handles the slip text.
                    // Otherwise the same text goes to the formatted printer.
                    if (lSlip.PrintRaw)
                    {
                        try
                        {
                            new PrintingService.SlipPrinters.UnformattedPrinting().Print(lSlip.PrinterName, lSlip.SlipText);
                            updatePrintQueue(lSlip.SlipQueueID);
                        }
                        catch (Exception ex)
                        {
                            // A print failure is reported with the inner exception's message when
                            // there is one, so the server sees the underlying cause. The loop then
                            // moves on to the next slip.
                            updatePrintQueue(lSlip.SlipQueueID, (ex.InnerException ?? ex).Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            new PrintingService.SlipPrinters.FormattedPrinting().Print(lSlip.PrinterName, lSlip.SlipText);
                            updatePrintQueue(lSlip.SlipQueueID);
                        }
                        catch(Exception ex)
                        {
                            updatePrintQueue(lSlip.SlipQueueID, (ex.InnerException ?? ex).Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single print, such as the fetch or a failed status report, are
                // logged and rethrown, which faults the task.
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }

        private void getFormattedDocketsToPrint()
        {
            try
            {
                var lDocketData = GetCommunicationWrapper().Get<List<DocketConstructionData>>("GetDocketData?pVenueID=" + mVenueID.ToString());

                if (lDocketData == null || lDocketData.Count <= 0)
                    return;

                foreach (var lDocket in lDocketData)
                {
                    try
                    {
                        // Dockets arrive as construction data, so the print document is built here
                        // before printing.
                        var lPrintDocument = new DocketSlip().GetPrintDocument(lDocket);
                        new PrintingService.SlipPrinters.FormattedPrinting().Print(lPrintDocument);
                        updatePrintQueue(lDocket.SlipQueueID);
                    }
                    catch (Exception ex)
                    {
                        updatePrintQueue(lDocket.SlipQueueID, (ex.InnerException ?? ex).Message);
                    }
                }
            }
            catch (Exception ex)
            {
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }

        private void updatePrintQueue(int pQueueID, string pReason = "")
        {
            try
            {
                // Printed is true only when no reason is given. The default empty reason reports
                // success, while a message such as "Paper out" reports failure with that text.
                var lModel = new UpdateQueueModel() { QueueID = pQueueID, Printed = string.IsNullOrEmpty(pReason), FailureReason = pReason };
                // The bool the server returns is not used. A non-200 reply still throws from the
                // wrapper, and the catch below logs and rethrows it.
                GetCommunicationWrapper().Post<bool>("UpdatePrinterQueue?pVenueID=" + mVenueID.ToString(), lModel);
            }
            catch (Exception ex)
            {
                SdlDB.WriteLog(ex, SdlDB.LogType.Error);
                throw;
            }
        }
    }
}
