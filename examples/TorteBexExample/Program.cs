/*
 * Builds one of several TorteBex reports from command-line arguments and prints it as text, or
 * writes the GL code list to a file. Each report case produces a Report, and show prints its
 * title, date range, selection criteria and titles. Then, for each section, show prints a line of
 * column captions and one line per row, joined with " | ". The glcodes case instead reads GL codes
 * with their product names, fills GarletorGLCodesWeb and writes the bytes from ExportGLCodes. The
 * exit code is 0 on success and 1 for usage errors or an unknown report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BelraBex;
using SBase;
using TorteBex;
using TorteBex.Debtors;
using TorteBex.Other;
using TorteBex.Patron_and_Employee_Accounts;

namespace TorteBexExample
{
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 1)
            {
                Console.WriteLine("usage: TorteBexExample.exe patron DATE | patroncustom DATE | refunds START END processed|unprocessed all|guest|company|account [PAYBY [REFUNDTYPE]]\n" +
                    "       | uninvoiced START END [charges] [expenses] [payments] | employee USER [SECURITY...] | glcodes FILE.xlsx");
                return 1;
            }
            Report lReport;
            switch (pArgs[0])
            {
                case "patron":
                    lReport = new PatronAccounts().PatronAccountsReport(DateTime.Parse(pArgs[1]));
                    break;
                case "patroncustom":
                    lReport = new PatronAccountsCustom().PatronAccountsCustomReport(DateTime.Parse(pArgs[1]));
                    break;
                case "refunds":
                    // Any fourth word other than "unprocessed" selects processed refunds. The
                    // fifth word sets exactly one of the four scope flags when it is all, account,
                    // company or guest, and sets none otherwise. PAYBY and REFUNDTYPE default to
                    // -1.
                    bool lUnprocessed = pArgs[3] == "unprocessed";
                    lReport = new RefundsReport().GetRefundsReport(DateTime.Parse(pArgs[1]), DateTime.Parse(pArgs[2]), !lUnprocessed, lUnprocessed, pArgs[4] == "all", pArgs[4] == "account",
                        pArgs[4] == "company", pArgs[4] == "guest", pArgs.Length > 5 ? int.Parse(pArgs[5]) : -1, pArgs.Length > 6 ? int.Parse(pArgs[6]) : -1);
                    break;
                case "uninvoiced":
                    // With only START and END all three kinds are included; otherwise only the
                    // named ones are. For example, "uninvoiced START END payments" passes false,
                    // false, true.
                    bool lAll = pArgs.Length == 3;
                    lReport = new UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(DateTime.Parse(pArgs[1]), DateTime.Parse(pArgs[2]),
                        lAll || pArgs.Contains("charges"), lAll || pArgs.Contains("expenses"), lAll || pArgs.Contains("payments"));
                    break;
                case "employee":
                    // Every argument after the user ID is parsed as an int for the list, and with
                    // none the list is empty.
                    lReport = new EmployeeSettingsReport().GetEmployeeReport(int.Parse(pArgs[1]), pArgs.Skip(2).Select(int.Parse).ToList());
                    break;
                case "glcodes":
                    GarletorGLCodesWeb lCodes = glCodes();
                    File.WriteAllBytes(pArgs[1], new ExportGLCodes(lCodes).GetBytes());
                    Console.WriteLine("Wrote " + lCodes.TableData.Count + " GL codes to " + pArgs[1]);
                    return 0;
                default:
                    Console.WriteLine("unknown report " + pArgs[0]);
                    return 1;
            }
            show(lReport);
            return 0;
        }

        private static void show(Report pReport)
        {
            Console.WriteLine(pReport.Title + "  (" + pReport.StartDate.ToString("yyyy-MM-dd") + " - " + pReport.EndDate.ToString("yyyy-MM-dd") + ")");
            pReport.SelectionCriteria.Concat(pReport.Titles).ToList().ForEach(Console.WriteLine);
            foreach (Report.Section lSection in pReport.Sections)
            {
                Console.WriteLine();
                if (lSection.Columns.Count > 0)
                {
                    // TrimEnd strips trailing spaces and pipes, so empty trailing captions leave
                    // no dangling separators: "A | B |  | " becomes "A | B".
                    Console.WriteLine(string.Join(" | ", lSection.Columns.Select(C => C.Caption)).TrimEnd(' ', '|'));
                }
                lSection.Rows.ForEach(R => Console.WriteLine(string.Join(" | ", R.Cells.Select(C => C.Text)).TrimEnd(' ', '|')));
            }
        }

        private static GarletorGLCodesWeb glCodes()
        {
            GarletorGLCodesWeb lCodes = new GarletorGLCodesWeb();
            // The LEFT OUTER JOIN keeps GL codes that have no matching product, and rows are
            // sorted by product name.
            foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT SdlProducts.Name, SdlGLCodes.POSRevenueID, SdlGLCodes.GLAccount, SdlGLCodes.GLAccountDescription, SdlGLCodes.GLType " +
                "FROM SdlGLCodes LEFT OUTER JOIN SdlProducts ON SdlProducts.ProductID = SdlGLCodes.ProductID ORDER BY SdlProducts.Name")).Rows)
            {
                lCodes.TableData.Add(new GarletorGLCodesWeb.Row { Name = Utils.SQLObjectGetString(lRow[0]), PosRevenueID = Utils.SQLObjectGetId(lRow[1]), GLAccount = Utils.SQLObjectGetString(lRow[2]),
                    GLAccountDescription = Utils.SQLObjectGetString(lRow[3]), GLType = Utils.SQLObjectGetString(lRow[4]) });
            }
            return lCodes;
        }
    }
}
