/*
 * Reads a POS terminal's printing settings and its per-category printer routing from the database
 * into an SdhTerminal. Load runs two queries, one for the terminal row and one for its category
 * printers, and attaches the second result to the first.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelraBex.Structs;
using SBase;

namespace BelraBex
{
    public class SdhTerminal
    {
        public SdhTerminal()
        {
            // Starts with an empty list so a terminal built without Load never has a null printer
            // list.
            CategoryStoragePrinterList = new List<CategoryStoragePrinter>();
        }

        public string TermNo { get; set; }
        public string TermName { get; set; }
        public string Printer { get; set; }
        public bool PrintRaw { get; set; }
        public string FooterInvoice { get; set; }
        public string FooterProForma { get; set; }
        public bool ShowGratuityInvoice { get; set; }
        public bool ShowGratuityProForma { get; set; }
        public bool ShowSignatureInvoice { get; set; }
        public bool ShowSignatureProForma { get; set; }
        public List<CategoryStoragePrinter> CategoryStoragePrinterList { get; set; }
    }

    public static class SdhTerminals
    {
        public static SdhTerminal Load(int pTerminalID)
        {
            DataTable lTable = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT TermNo, TermName, Printer, PrintRaw, FooterInvoice, FooterProForma, ShowGratuityInvoice, ShowGratuityProForma, " +
                "ShowSignatureInvoice, ShowSignatureProForma FROM SdPosTerminals WITH (NOLOCK) WHERE TerminalID=" + pTerminalID.ToString()));
            if (lTable.Rows.Count == 0)
            {
                // With no terminal row the method returns null and the printer query is not run.
                return null;
            }
            DataRow lRow = lTable.Rows[0];
            SdhTerminal lTerminal = new SdhTerminal
            {
                TermNo = Utils.SQLObjectGetString(lRow[0]),
                TermName = Utils.SQLObjectGetString(lRow[1]),
                Printer = Utils.SQLObjectGetString(lRow[2]),
                PrintRaw = GarletorCache.SQLObjectGetBoolean(lRow[3]),
                FooterInvoice = Utils.SQLObjectGetString(lRow[4]),
                FooterProForma = Utils.SQLObjectGetString(lRow[5]),
                ShowGratuityInvoice = GarletorCache.SQLObjectGetBoolean(lRow[6]),
                ShowGratuityProForma = GarletorCache.SQLObjectGetBoolean(lRow[7]),
                ShowSignatureInvoice = GarletorCache.SQLObjectGetBoolean(lRow[8]),
                ShowSignatureProForma = GarletorCache.SQLObjectGetBoolean(lRow[9])
            };
            // One entry per category printer row, ordered by category ID. A terminal with no such
            // rows gets an empty list, which replaces the constructor's list.
            lTerminal.CategoryStoragePrinterList = GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT CategoryID, Printer, Printer2, CombinedPrint FROM SdPosTerminalPrinters WITH (NOLOCK) WHERE TerminalID=" +
                pTerminalID.ToString() + " ORDER BY CategoryID")).Rows.Cast<DataRow>()
                .Select(R => new CategoryStoragePrinter { CategoryID = Utils.SQLObjectGetId(R[0]), Printer = Utils.SQLObjectGetString(R[1]), Printer2 = Utils.SQLObjectGetString(R[2]), CombinedPrint = GarletorCache.SQLObjectGetBoolean(R[3]) }).ToList();
            return lTerminal;
        }
    }
}
