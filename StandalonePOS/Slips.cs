using System.Collections.Generic;
using System.Linq;
using BelraBex;
using BelraBex.Structs;
using POSSlipBuilder.Models;
using StandalonePOS.Slips.Interfaces;
using Formatted = POSSlipBuilder.Formatted;
using Unformatted = POSSlipBuilder.Unformatted;

namespace StandalonePOS.Slips
{
    public static class Docket
    {
        /// <summary>
        /// False when the tab has no transactions or the terminal is not found.
        /// </summary>
        public static bool Process(IDocket pDocket)
        {
            List<SdhTransaction> lTrans = new SdhTransaction().LoadTransactions(" WITH (NOLOCK) WHERE PosTabID=" + pDocket.PosTabID.ToString() + " ORDER BY TransactionID", 0, null);
            SdhTerminal lTerminal = SdhTerminals.Load(pDocket.POSTerminalID);
            if (lTrans.Count == 0 || lTerminal == null)
            {
                return false;
            }
            string lUserName = SdlUsers.getUserFirstLastName(pDocket.ActiveUserID);
            // Raw terminals queue a plain-text slip with the raw flag. All others queue docket
            // data for formatted printing.
            if (lTerminal.PrintRaw)
            {
                SlipData lSlip = Unformatted.DocketSlip.GetDocketSlip(lTrans, lTerminal, pDocket.TableName, pDocket.ShowDeleted, lUserName, pDocket.RoomName, pDocket.ReservationID, pDocket.SiteID,
                    pDocket.InvoiceID, pDocket.TranDetail, pDocket.ExcludeResSystem, pDocket.SupervisorID, pDocket.ActiveUserID);
                return lSlip != null && SlipQueue.Add(lSlip, true);
            }

            // as Formatted.DocketSlip.PrintDocket counts its prints
            if (pDocket.InvoiceID > 0 && !pDocket.ShowDeleted)
            {
                // The counts are updated with true before the data is built and again with false
                // after it is queued. If building or queueing fails, only the first update has
                // happened.
                Unformatted.DocketSlip.UpdateDocketPrintCount(pDocket.PosTabID, true);
                SdhInvoice.UpdatePrintCount(pDocket.InvoiceID, true);
            }
            DocketConstructionData lData = new Formatted.DocketSlip().GetDocketSlipData(lTrans, lTerminal, pDocket.TableName, pDocket.ShowDeleted, lUserName, pDocket.RoomName, pDocket.ReservationID,
                pDocket.SiteID, pDocket.InvoiceID, pDocket.TranDetail, pDocket.ExcludeResSystem, pDocket.SupervisorID, pDocket.ActiveUserID);
            if (lData == null || !SlipQueue.Add(lData))
            {
                return false;
            }
            // Runs for every queued docket, even when InvoiceID is -1 or ShowDeleted is set.
            Unformatted.DocketSlip.UpdateDocketPrintCount(pDocket.PosTabID, false);
            SdhInvoice.UpdatePrintCount(pDocket.InvoiceID, false);
            return true;
        }
    }

    public static class Payout
    {
        /// <summary>
        /// Queues one slip per transaction. An empty list or an unknown terminal gives false.
        /// </summary>
        public static bool Process(List<int> pTransactionsIDs, int pActiveUserID, int pPOSTerminalID)
        {
            SdhTerminal lTerminal = SdhTerminals.Load(pPOSTerminalID);
            if (lTerminal == null || pTransactionsIDs.Count == 0)
            {
                return false;
            }
            string lUserName = SdlUsers.getUserFirstLastName(pActiveUserID);
            bool lAllQueued = true;
            foreach (int lTransactionID in pTransactionsIDs)
            {
                SdhTransaction lTran = new SdhTransaction();
                SlipData lSlip = lTran.Load(lTransactionID) ? Unformatted.PayoutSlip.GetPayOutSlip(lTran, lTerminal, lUserName) : null;
                // A transaction that fails to load or queue makes the result false, but the loop
                // carries on with the rest.
                lAllQueued &= lSlip != null && SlipQueue.Add(lSlip, lTerminal.PrintRaw);
            }
            return lAllQueued;
        }
    }

    public static class Order
    {
        public static bool Process(POSPrintDetails pPrintDetails)
        {
            // Gathers both category printers and the combined printer, drops empty names, and
            // removes exact duplicates (case-sensitive).
            List<string> lPrinters = pPrintDetails.PosTerminal.CategoryStoragePrinterList.SelectMany(C => new[] { C.Printer, C.Printer2 })
                .Concat(new[] { pPrintDetails.CombinedPrinter }).Where(P => !string.IsNullOrEmpty(P)).Distinct().ToList();
            bool lPrintError, lCombinedPrinterNotFound;
            List<SlipData> lSlips = Unformatted.ProcessOrderSlip.GetPOSOrderSlips(pPrintDetails, lPrinters, out lPrintError, out lCombinedPrinterNotFound);
            if (lSlips == null)
            {
                return false;
            }
            bool lAllQueued = true;
            // Slips with no printer name are skipped without counting as a failure.
            foreach (SlipData lSlip in lSlips.Where(S => !string.IsNullOrEmpty(S.PrinterName)))
            {
                lAllQueued &= SlipQueue.Add(lSlip, pPrintDetails.PosTerminal.PrintRaw);
            }
            // No slips at all also gives false.
            return lAllQueued && lSlips.Count > 0;
        }
    }
}

namespace StandalonePOS
{
    public static class Transactions
    {
        /// <summary>
        /// Deleting before inserting keeps at most one return row per tab. A null text is stored as
        /// an empty string.
        /// </summary>
        public static bool DoPOSReturns(POSReturnsStruct pReturns, int pActiveUserID, int pPosTerminalID)
        {
            if (pReturns.PosTabID <= 0)
            {
                return false;
            }
            using (DatabaseHandlers.DatabaseInterface.IDatabase lDb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("DELETE FROM SdPosReturns WHERE PosTabID=" + pReturns.PosTabID.ToString());
                lDb.ExecuteNonQuery();
                lDb.CreateCommand("INSERT INTO SdPosReturns (PosTabID, OrigInvCode, OrigInvNumber, Reason) VALUES (" + pReturns.PosTabID.ToString() + ", @OrigInvCode, @OrigInvNumber, @Reason)");
                lDb.AddParameter("@OrigInvCode", System.Data.DbType.String, pReturns.OrigInvCode ?? "");
                lDb.AddParameter("@OrigInvNumber", System.Data.DbType.String, pReturns.OrigInvNumber ?? "");
                lDb.AddParameter("@Reason", System.Data.DbType.String, pReturns.Reason ?? "");
                return lDb.ExecuteNonQuery() > 0;
            }
        }
    }
}
