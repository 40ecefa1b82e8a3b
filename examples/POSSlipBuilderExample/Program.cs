/*
 * Builds POS slips from database rows, including dockets, kitchen orders, plate-now, payouts,
 * credit limits and cash-ups, prints their text, and then sends them to print; alternatively, it
 * loads a SQL script into the database. The numeric arguments after the slip name are collected
 * into lIds, and the terminal is loaded from one of them. Dockets, orders and plate slips use the
 * raw slip classes or the Formatted ones depending on the terminal's PrintRaw flag. The helpers
 * read a tab's transactions and name and assemble the POSPrintDetails that order slips need. The
 * exit code is 0 when something printed, 2 when nothing did, and 1 for usage errors or an unknown
 * slip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelraBex;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Models;
using POSSlipBuilder.Unformatted;

namespace POSSlipBuilderExample
{
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 2)
            {
                Console.WriteLine("usage: POSSlipBuilderExample.exe load FILE.sql | docket TAB TERMINAL USER [INVOICE] | orders TAB TERMINAL USER [void] | plate TAB TERMINAL USER\n" +
                    "       | payout TRANSACTION TERMINAL USER | creditlimit ACCOUNT TERMINAL USER | cashup CASHUP USER TERMINAL");
                return 1;
            }
            if (pArgs[0] == "load")
            {
                load(pArgs[1]);
                return 0;
            }
            // Only whole numbers, optionally negative, are kept, so words such as "void" drop out:
            // "orders 5 3 7 void" gives {5, 3, 7}. For cashup the order is CASHUP USER TERMINAL,
            // so the terminal is lIds[2]; for the other slips it is TAB TERMINAL USER, so the
            // terminal is lIds[1].
            int[] lIds = pArgs.Skip(1).Where(A => Regex.IsMatch(A, @"^-?\d+$")).Select(int.Parse).ToArray();
            SdhTerminal lTerminal = SdhTerminals.Load(pArgs[0] == "cashup" ? lIds[2] : lIds[1]);
            string lText;
            bool lDone = false;
            // A terminal that fails to load maps to the empty case, so nothing prints and the exit
            // code is 2, even when the slip name is unknown.
            switch (lTerminal == null ? "" : pArgs[0])
            {
                case "":
                    break;
                case "docket":
                    List<SdhTransaction> lTrans = tabTransactions(lIds[0]);
                    string lTable = tabName(lIds[0]);
                    // The optional invoice ID is the fourth number; it is -1 when absent.
                    int lInvoiceID = lIds.Length > 3 ? lIds[3] : -1;
                    // The raw builder hands back the slip text in lText for the console, while the
                    // Formatted builder returns only whether it printed.
                    if (lTerminal.PrintRaw)
                    {
                        lDone = DocketSlip.PrintDocket(out lText, lTrans, lTerminal, lTable, false, SdlUsers.getUserFirstLastName(lIds[2]), "", -1, 0, lInvoiceID, false, false, -1, lIds[2]);
                        Console.WriteLine(lText);
                    }
                    else
                    {
                        lDone = new POSSlipBuilder.Formatted.DocketSlip().PrintDocket(lTrans, lTerminal, lTable, false, SdlUsers.getUserFirstLastName(lIds[2]), "", -1, 0, lInvoiceID, false, false, -1, lIds[2]);
                    }
                    break;
                case "orders":
                    bool lPrintError, lNoCombinedPrinter;
                    List<string> lLocal;
                    POSPrintDetails lDetails = orderDetails(lIds[0], lTerminal, lIds[2], pArgs.Contains("void"));
                    List<SlipData> lSlips = ProcessOrderSlip.GetPOSOrderSlips(lDetails, System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList(), out lPrintError, out lNoCombinedPrinter);
                    // A null slip list ends the case with lDone still false, so PrintOrder is
                    // never called.
                    if (lSlips == null)
                    {
                        break;
                    }
                    lSlips.ForEach(S => Console.WriteLine("[" + S.PrinterName + "]" + S.SlipText));
                    lDone = lTerminal.PrintRaw ? ProcessOrderSlip.PrintOrder(lDetails, out lPrintError, out lNoCombinedPrinter, out lLocal)
                        : new POSSlipBuilder.Formatted.ProcessOrderSlip().PrintOrder(lDetails, out lPrintError, out lNoCombinedPrinter, out lLocal);
                    break;
                case "plate":
                    PosPlateDetails lPlate = new PosPlateDetails { PosTerminal = lTerminal, PosTabID = lIds[0], ActiveUserID = lIds[2], AllTrans = tabTransactions(lIds[0]) };
                    // Only transactions whose Modifier_TransactionID is zero or negative are put
                    // on the plate, while AllTrans keeps the whole tab.
                    lPlate.TransToPlate = lPlate.AllTrans.Where(T => T.Modifier_TransactionID <= 0).ToList();
                    PlateControlSlip.GetPlateNowSlips(lPlate, System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList(), out lText).ForEach(S => Console.WriteLine("[" + S.PrinterName + "]" + S.SlipText));
                    lDone = lTerminal.PrintRaw ? PlateControlSlip.PlateNow(lPlate, out lText) : new POSSlipBuilder.Formatted.PlateControlSlip().PlateNow(lPlate, out lText);
                    break;
                case "payout":
                    SdhTransaction lPayout = new SdhTransaction();
                    lPayout.Load(lIds[0]);
                    // PrintPayOut runs first; GetPayOutSlip then builds the slip again for the
                    // console, and a null result prints an empty line.
                    lDone = PayoutSlip.PrintPayOut(lPayout, lTerminal, SdlUsers.getUserFirstLastName(lIds[2]), false, out lText);
                    SlipData lPayoutSlip = PayoutSlip.GetPayOutSlip(lPayout, lTerminal, SdlUsers.getUserFirstLastName(lIds[2]));
                    Console.WriteLine(lPayoutSlip == null ? "" : lPayoutSlip.SlipText);
                    break;
                case "creditlimit":
                    Console.WriteLine(CreditLimitSlip.GetCreditLimitSlip(lIds[0], lIds[2]));
                    // Printing also receives the terminal ID from lIds[1], while the console text
                    // is built from the account and user alone.
                    lDone = CreditLimitSlip.PrintCreditLimitSlip(lIds[0], lIds[1], lIds[2], false, out lText);
                    break;
                case "cashup":
                    SlipData lCashUp = CashupSlip.GetCashUpSlip(lIds[0], lIds[1], lTerminal);
                    Console.WriteLine(lCashUp.SlipText);
                    // Because && short-circuits, an empty cash-up text skips PrintCashUp and
                    // counts as nothing printed.
                    lDone = lCashUp.SlipText.Length > 0 && CashupSlip.PrintCashUp(lTerminal, new List<string> { lCashUp.SlipText });
                    break;
                default:
                    Console.WriteLine("unknown slip " + pArgs[0]);
                    return 1;
            }
            Console.WriteLine(lDone ? "Printed" : "Nothing printed");
            return lDone ? 0 : 2;
        }

        /// <summary>
        /// Every ';' in the file ends a statement wherever it appears; each trimmed, non-empty
        /// piece runs as its own non-query on one connection, which is disposed when the loop ends.
        /// </summary>
        private static void load(string pFile)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (string lStatement in File.ReadAllText(pFile).Split(';').Select(S => S.Trim()).Where(S => S.Length > 0))
                {
                    lDb.CreateCommand(lStatement);
                    lDb.ExecuteNonQuery();
                }
            }
        }

        private static List<SdhTransaction> tabTransactions(int pPosTabID)
        {
            // First the tab's transaction IDs are read in ascending order, then each is loaded
            // through its own SdhTransaction.Load call, so the list keeps ID order.
            return SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT TransactionID FROM SdTransactions WHERE PosTabID=" + pPosTabID + " ORDER BY TransactionID")).Rows.Cast<DataRow>()
                .Select(R => { SdhTransaction lTran = new SdhTransaction(); lTran.Load(Convert.ToInt32(R[0])); return lTran; }).ToList();
        }

        private static string tabName(int pPosTabID)
        {
            SdhPosTab lTab = new SdhPosTab();
            lTab.Load(pPosTabID);
            return lTab.Name;
        }

        private static POSPrintDetails orderDetails(int pPosTabID, SdhTerminal pTerminal, int pUserID, bool pIsVoid)
        {
            List<SdhTransaction> lTrans = tabTransactions(pPosTabID);
            // A separate query reads the POSPrinted flag for every transaction on the tab;
            // IsProcessed below is true only when a matching row's flag is non-null and true.
            DataTable lPrinted = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT TransactionID, POSPrinted FROM SdTransactions WHERE PosTabID=" + pPosTabID));
            // List-view entries are made only for transactions with ProductID above zero.
            // CombinedPrinter, SubItemsCount and the empty per-printer list are fixed values here.
            return new POSPrintDetails
            {
                PosTerminal = pTerminal,
                PosTabId = pPosTabID,
                UserId = pUserID,
                TableName = tabName(pPosTabID),
                IsVoid = pIsVoid,
                CombinedPrinter = "< None >",
                Trans = lTrans,
                TransactionListViewDetails = lTrans.Where(T => T.ProductID > 0).Select(T => new PosTransactionListViewDetails
                {
                    Text = T.Comments,
                    TransactionId = T.TransactionID,
                    Quantity = T.Quantity,
                    SubItemsCount = 2,
                    IsProcessed = lPrinted.Rows.Cast<DataRow>().Any(R => Convert.ToInt32(R[0]) == T.TransactionID && !(R[1] is DBNull) && Convert.ToBoolean(R[1]))
                }).ToList(),
                PosProductsPerPrinterList = new List<POSProductsPerPrinter>()
            };
        }
    }
}
