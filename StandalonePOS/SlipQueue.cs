using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using POSSlipBuilder.Models;
using SBase;
using StandalonePOS.Slips.Models;

namespace StandalonePOS.Slips
{
    /// <summary>
    /// SdSlipQueue rows are written by Add, read by the Get methods, and closed by
    /// UpdatePOSPrinterQueue.
    /// </summary>
    public static class SlipQueue
    {
        internal static bool Add(SlipData pSlip, bool pPrintRaw)
        {
            return insert(pSlip.PrinterName, pSlip.SlipName, pSlip.SlipText, pPrintRaw, null);
        }

        internal static bool Add(DocketConstructionData pDocket)
        {
            // A docket is stored as JSON in DocketData with an empty SlipText. A non-null
            // DocketData is what sets it apart from plain slips when reading.
            return insert(pDocket.POSTerminal.Printer, "POS Docket", "", false, JsonConvert.SerializeObject(pDocket));
        }

        private static bool insert(string pPrinterName, string pSlipName, string pSlipText, bool pPrintRaw, string pDocketData)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // New rows start unprinted with a null FailureReason, exactly what waiting
                // selects.
                lDb.CreateCommand("INSERT INTO SdSlipQueue (PrinterName, SlipName, SlipText, PrintRaw, DocketData, Printed, DateCreated) VALUES (@PrinterName, @SlipName, @SlipText, " +
                    DatabaseHandler.SQLBoolean(pPrintRaw) + ", @DocketData, " + DatabaseHandler.SQLBoolean(false) + ", GETDATE())");
                lDb.AddParameter("@PrinterName", DbType.String, pPrinterName);
                lDb.AddParameter("@SlipName", DbType.String, pSlipName ?? "");
                lDb.AddParameter("@SlipText", DbType.String, pSlipText);
                lDb.AddParameter("@DocketData", DbType.String, pDocketData);
                return lDb.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Returns rows neither printed nor failed, oldest first. Column 0 is SlipQueueID, and
        /// pColumns follow it from index 1 in order.
        /// </summary>
        private static DataTable waiting(string pColumns, bool pDockets)
        {
            return SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT SlipQueueID, " + pColumns + " FROM SdSlipQueue WITH (NOLOCK) WHERE Printed=" + DatabaseHandler.SQLBoolean(false) +
                " AND FailureReason IS NULL AND DocketData IS " + (pDockets ? "NOT NULL" : "NULL") + " ORDER BY SlipQueueID"));
        }

        public static List<SlipData> GetSlipsToPrint(List<string> pInstalledPrinters)
        {
            // Keeps only slips whose printer name matches an installed printer, ignoring case. The
            // rest stay waiting for another reader.
            return waiting("PrinterName, SlipName, SlipText, PrintRaw", false).Rows.Cast<DataRow>()
                .Where(R => pInstalledPrinters.Any(P => string.Equals(P, Utils.SQLObjectGetString(R[1]), StringComparison.OrdinalIgnoreCase)))
                .Select(R => new SlipData(Utils.SQLObjectGetString(R[1]), Utils.SQLObjectGetString(R[3])) { SlipName = Utils.SQLObjectGetString(R[2]), PrintRaw = Convert.ToBoolean(R[4]), SlipQueueID = Utils.SQLObjectGetId(R[0]) })
                .ToList();
        }

        public static List<DocketConstructionData> GetFormattedDocketSlipsToPrint()
        {
            List<DocketConstructionData> lDockets = new List<DocketConstructionData>();
            foreach (DataRow lRow in waiting("DocketData", true).Rows)
            {
                DocketConstructionData lDocket = JsonConvert.DeserializeObject<DocketConstructionData>(Utils.SQLObjectGetString(lRow[1]));
                lDocket.SlipQueueID = Utils.SQLObjectGetId(lRow[0]);
                lDockets.Add(lDocket);
            }
            return lDockets;
        }

        /// <summary>
        /// Closes each row. Returns false if any QueueID matched no row, though every update still
        /// runs.
        /// </summary>
        public static bool UpdatePOSPrinterQueue(List<UpdateQueueModel> pUpdates)
        {
            bool lAllFound = true;
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (UpdateQueueModel lUpdate in pUpdates)
                {
                    lDb.CreateCommand("UPDATE SdSlipQueue SET Printed=" + DatabaseHandler.SQLBoolean(lUpdate.Printed) + ", FailureReason=@FailureReason, DatePrinted=GETDATE() WHERE SlipQueueID=" + lUpdate.QueueID.ToString());
                    // A failed row gets a non-null reason, empty if none was given, so waiting no
                    // longer selects it and it is not retried.
                    lDb.AddParameter("@FailureReason", DbType.String, lUpdate.Printed ? null : (lUpdate.FailureReason ?? ""));
                    // &= evaluates both sides, so an unmatched ID does not stop the remaining
                    // updates.
                    lAllFound &= lDb.ExecuteNonQuery() > 0;
                }
            }
            return lAllFound;
        }
    }
}
