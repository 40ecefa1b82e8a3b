/*
 * Prints order slips. The unformatted builder returns slips with a printer name and text, and each
 * slip is turned into a paged PrintDocument in bold monospace. PrintOrder splits the slips by
 * whether a printer name is set. It hands slips without a name back as plain text for local
 * printing and sends the rest to the shared print service unless the terminal prints raw.
 * GetPOSOrderSlips formats every slip without that split. Both paths reach the builder through
 * getPOSOrderSlips and format through getFormattedSlip.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using POSSlipBuilder.Models;
using BelraBex.Structs;
using PrintingService.SlipPrinters;

namespace POSSlipBuilder.Formatted
{
    public class ProcessOrderSlip : FormattedSlip
    {
        public ProcessOrderSlip()
        {
        }

        public bool PrintOrder(POSPrintDetails pPrintDetails, out bool pPrintError, out bool pCombinedPrinterNotFound,
            out List<string> outSlipsForLocalPrinting)
        {
            // Created before any early return, so the caller gets a list even when the builder
            // returns null.
            outSlipsForLocalPrinting = new List<string>();

            var lInstalledPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            var lSlips = getPOSOrderSlips(pPrintDetails, lInstalledPrinters, out pPrintError, out pCombinedPrinterNotFound);
            // Null from the builder means failure. Both error flags come straight from the
            // builder.
            if (lSlips == null)
            {
                return false;
            }

            // The two filters split the slips into those routed to a named printer and those
            // returned as text for local printing.
            var lPrintableSlips = lSlips.Where(S => !string.IsNullOrEmpty(S.PrinterName)).ToList();
            foreach (var lSlip in lSlips.Where(S => string.IsNullOrEmpty(S.PrinterName)).ToList())
            {
                outSlipsForLocalPrinting.Add(lSlip.SlipText);
            }

            // With PrintRaw set, only the local slips are returned, and slips for named printers
            // are not printed here.
            if (!pPrintDetails.PosTerminal.PrintRaw)
            {
                foreach (var lSlip in lPrintableSlips)
                {
                    var lPrintUnit = getFormattedSlip(lSlip);
                    mPrintingService.Print(lPrintUnit);
                }
            }
            // Returns true when the builder produced any slip, including slips that were only
            // returned for local printing.
            return lSlips.Count > 0;
        }

        private List<SlipData> getPOSOrderSlips(POSPrintDetails pPrintDetails, List<string> pInstalledPrinters,
            out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            return Unformatted.ProcessOrderSlip.GetPOSOrderSlips(pPrintDetails, pInstalledPrinters, out pPrintError,
                out pCombinedPrinterNotFound);
        }

        public List<PrintDocument> GetPOSOrderSlips(POSPrintDetails pPrintDetails, List<string> pInstalledPrinters,
            out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            var lToPrint = new List<PrintDocument>();
            var lSlips = getPOSOrderSlips(pPrintDetails, pInstalledPrinters, out pPrintError, out pCombinedPrinterNotFound);
            // Null is passed on, so callers can tell failure apart from an empty result.
            if (lSlips == null) return null;

            foreach (var lSlip in lSlips)
            {
                // Unlike PrintOrder, this does not filter out slips without a printer name; they
                // become null entries in the list.
                var lPrintUnit = getFormattedSlip(lSlip);

                lToPrint.Add(lPrintUnit);
            }
            return lToPrint;
        }

        private PrintDocument getFormattedSlip(SlipData pSlipData)
        {
            if (string.IsNullOrEmpty(pSlipData.PrinterName) || string.IsNullOrEmpty(pSlipData.SlipText))
            {
                return null;
            }

            try
            {
                // Each call disposes this instance's current mFont and creates a new bold
                // monospace font.
                SetFontBold();

                // The end marker is appended to the slip's own SlipText, which the page handler
                // then reads and shortens.
                pSlipData.SlipText += "\n\n\n-- End of Report --";
                var pd = new PrintDocument();

                pd.PrinterSettings.PrinterName = pSlipData.PrinterName;
                pd.DocumentName = "POS Order Slip";

                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.OriginAtMargins = false;
                pd.DefaultPageSettings.Landscape = false;

                pd.PrintPage += (sender, args) =>
                {
                    int charactersOnPage;
                    int linesPerPage;

                    var g = args.Graphics;
                    g.SmoothingMode = mSmoothingMode;

                    // MeasureString gives how many characters fit in the margin bounds. The text
                    // is drawn there, and that many characters are removed from the front. With
                    // 900 characters and 400 fitting, page two starts at character 400 with 500
                    // left, and HasMorePages turns false once the text is empty.
                    g.MeasureString(pSlipData.SlipText, mFont, PointUnitPrintController.InPoints(args.MarginBounds).Size,
                        StringFormat.GenericTypographic,
                        out charactersOnPage, out linesPerPage);

                    g.DrawString(pSlipData.SlipText, mFont, Brushes.Black, PointUnitPrintController.InPoints(args.MarginBounds),
                        StringFormat.GenericTypographic);

                    pSlipData.SlipText = pSlipData.SlipText.Substring(charactersOnPage);

                    args.HasMorePages = pSlipData.SlipText.Length > 0;
                };

                return pd;
            }
            catch (System.Exception ex)
            {
                // Build failures are rethrown with the original exception as InnerException.
                throw new System.Exception("Could not get formatted printing slip", ex);
            }
        }
    }
}
