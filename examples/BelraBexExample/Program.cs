/*
 * Reads an accounting export from a JSON file and either computes and posts its summary totals or
 * prints day-end reports for it. With "dayend" first and at least three arguments, dayEnd gets the
 * export from pArgs[1] along with a recon ID and an optional report type. Otherwise pArgs[0] is
 * the export file and pArgs[1] the export ID, and the summary lines from GarletorAccountingExports
 * are wrapped in AccountingPostData and handed to SdlAccountingExports.PostToSummary. The exit
 * code is 0 when posting succeeds or the trial balance balances, and 1 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelraBex;
using BelraBex.Enums;
using BelraBex.Structs;
using Newtonsoft.Json;

namespace BelraBexExample
{
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            // This test comes before the usage check so that "dayend EXPORT.json 42" reaches
            // dayEnd with recon 42 and type DayEnd. A fourth argument must match a
            // ReportAccountingType name exactly, because this Enum.Parse overload is
            // case-sensitive and throws on an unknown name.
            if (pArgs.Length > 2 && pArgs[0] == "dayend")
            {
                return dayEnd(JsonConvert.DeserializeObject<AccountingExportStruct>(File.ReadAllText(pArgs[1])), int.Parse(pArgs[2]),
                    pArgs.Length > 3 ? (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pArgs[3]) : ReportAccountingType.DayEnd);
            }
            if (pArgs.Length < 2)
            {
                Console.WriteLine("usage: BelraBexExample.exe EXPORT.json EXPORTID [CloseAndPost|MonthEnd|DayEnd]");
                Console.WriteLine("       BelraBexExample.exe dayend EXPORT.json RECONID [DayEnd|CloseAndPost]");
                return 1;
            }
            AccountingExportStruct lExport = JsonConvert.DeserializeObject<AccountingExportStruct>(File.ReadAllText(pArgs[0]));
            // Without a third argument the type is CloseAndPost, not the DayEnd default used by
            // the dayend branch.
            ReportAccountingType lType = pArgs.Length > 2 ? (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pArgs[2]) : ReportAccountingType.CloseAndPost;
            int lExportID = int.Parse(pArgs[1]);

            List<AccountingLineItem> lLines = GarletorAccountingExports.DoSummaryTotals(lExport, lType, lExportID);
            Console.WriteLine("Summary lines:\n" + JsonConvert.SerializeObject(lLines, Formatting.Indented));

            // Only the date part of the close date is sent, so a close at 23:30 still posts under
            // that day.
            AccountingPostData lData = new AccountingPostData { ExportID = lExportID, ExportDate = lExport.Balances.CloseDate.Date, ReportAccountingType = lType, LineItems = lLines };
            // PostToSummary can replace lJson through ref, and whatever it holds afterwards is
            // printed; lMessage is shown only when nothing was posted.
            string lJson = "";
            string lMessage;
            bool lDone = SdlAccountingExports.PostToSummary(lData, ref lJson, out lMessage);
            Console.WriteLine("Posted:\n" + lJson);
            Console.WriteLine(lDone ? "Export " + lExportID + " posted" : "Export " + lExportID + " not posted: " + lMessage);
            return lDone ? 0 : 1;
        }

        private static int dayEnd(AccountingExportStruct pExport, int pReconID, ReportAccountingType pType)
        {
            AccountingSummaryExportModel lSummary = DayEndAnalysisClass.AccountingSummaryExportPrintReport(pExport, pReconID, pType);
            Console.WriteLine("Accounting Summary Export " + lSummary.Labels.CloseNoLabel + ", " + lSummary.Labels.CloseDateLabel + ", opening balance " + lSummary.Labels.OpenBalanceLabel +
                ", closing balance " + lSummary.Labels.CloseBalanceLabel);
            // The header and the rows share one format: negative widths left-align text and
            // positive widths right-align numbers, so the columns line up.
            Console.WriteLine(string.Format("{0,-22} {1,-20} {2,10} {3,10} {4,10} {5,6} {6,10}", "", "GL", "Excl", "Tax", "Incl", "Tax%", "Credit"));
            foreach (AccountingSummaryExportRow lRow in lSummary.Rows)
            {
                Console.WriteLine(string.Format("{0,-22} {1,-20} {2,10} {3,10} {4,10} {5,6} {6,10}", lRow.Debtor, lRow.GLCode, lRow.ExclTax, lRow.Tax, lRow.InclTax, lRow.TaxPercentage, lRow.TotalCredit));
            }

            decimal lDeposits, lGuests, lDebtors;
            bool lBalancing;
            // Besides the report, TrailBalanceReport returns the deposit, in-house and debtor
            // movement totals and whether the balance holds; that last flag alone decides the exit
            // code.
            TrailBalanceModel lTrial = DayEndAnalysisClass.TrailBalanceReport(pExport, pReconID, pType, out lDeposits, out lGuests, out lDebtors, out lBalancing);
            Console.WriteLine("\nTrial Balance " + lTrial.Labels.CloseNumber + ", " + lTrial.Labels.Date);
            Console.WriteLine(string.Format("{0,-22} {1,-20} {2,10} {3,10} {4,10} {5,10} {6,10}", "", "GL", "Excl", "Tax", "Incl", "DR", "CR"));
            foreach (TrailBalanceRow lRow in lTrial.Rows)
            {
                Console.WriteLine(string.Format("{0,-22} {1,-20} {2,10} {3,10} {4,10} {5,10} {6,10}", lRow.Debtor, lRow.GLCode, lRow.ExclTax, lRow.Tax, lRow.InclTax, lRow.TrailBalanceDR, lRow.TrailBalanceCR));
            }
            Console.WriteLine("Movements: deposits " + lDeposits + ", in-house " + lGuests + ", debtors " + lDebtors + "; " + (lBalancing ? "balances" : "does not balance"));
            return lBalancing ? 0 : 1;
        }
    }
}
