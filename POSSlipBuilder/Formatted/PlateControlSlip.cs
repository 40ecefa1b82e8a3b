/*
 * Builds and prints plate control slips. The unformatted builder supplies a printer name and text
 * for each slip, and each slip becomes a PrintDocument that draws the text in bold monospace over
 * as many pages as needed. PlateNow reads the installed printer names, passes them to
 * GetPlateNowSlips, and sends each document to the shared print service unless the terminal is set
 * to print raw. The PrintPage handler set up in formatSlip consumes the text page by page, so the
 * captured text gets shorter as pages print.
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
    public class PlateControlSlip : FormattedSlip
    {
        public PlateControlSlip()
        {
        }

        public bool PlateNow(PosPlateDetails pPosPlateDetails, out string outPrintError)
        {
            // Installed printer names are passed down to the unformatted builder along with the
            // plate details.
            var lInstalledPrinters = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            var lPrintableSlips = GetPlateNowSlips(pPosPlateDetails, lInstalledPrinters, out outPrintError);
            // A null list from the builder means failure. outPrintError comes straight from the
            // builder.
            if (lPrintableSlips == null)
            {
                return false;
            }
            // With PrintRaw set, nothing is printed here, but the result still reports whether any
            // slips were produced.
            if (!pPosPlateDetails.PosTerminal.PrintRaw)
            {
                foreach (var lPrintableSlip in lPrintableSlips)
                {
                    mPrintingService.Print(lPrintableSlip);
                }
            }
            return lPrintableSlips.Count > 0;
        }

        public List<PrintDocument> GetPlateNowSlips(PosPlateDetails pPosPlateDetails,
            List<string> pInstalledPrinters, out string outPrintError)
        {
            var lToPrint = new List<PrintDocument>();
            var lSlips = Unformatted.PlateControlSlip.GetPlateNowSlips(pPosPlateDetails, pInstalledPrinters, out outPrintError);
            // Null from the builder is passed on as null, which is distinct from an empty list.
            if (lSlips == null)
            {
                return null;
            }

            foreach (var lSlip in lSlips)
            {
                // A slip that lacks a printer name or text yields null, and that null is added to
                // the list as it is.
                var lPrintUnit = formatSlip(lSlip.PrinterName, lSlip.SlipText);

                lToPrint.Add(lPrintUnit);
            }
            return lToPrint;
        }

        private PrintDocument formatSlip(string pPrinterName, string pPrintText)
        {
            if (string.IsNullOrEmpty(pPrinterName) || string.IsNullOrEmpty(pPrintText))
            {
                return null;
            }

            try
            {
                // Replaces this instance's mFont, so documents built after this call draw with the
                // bold monospace font.
                SetFontBold();

                // The end marker follows three line breaks and becomes part of the paged text.
                pPrintText += "\n\n\n-- End of Report --";
                var pd = new PrintDocument();

                pd.PrinterSettings.PrinterName = pPrinterName;
                pd.DocumentName = "POS Plate Control";

                // Zero margins make MarginBounds cover the whole page, and that area is what each
                // page is measured and drawn into.
                pd.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                pd.OriginAtMargins = false;
                pd.DefaultPageSettings.Landscape = false;
                
                pd.PrintPage += (sender, args) =>
                {
                    int charactersOnPage;
                    int linesPerPage;

                    var g = args.Graphics;
                    g.SmoothingMode = mSmoothingMode;

                    // MeasureString reports how many characters fit in the margin bounds on this
                    // page. The remaining text is drawn there, and that many characters are then
                    // cut off the front. With 1200 characters and 500 fitting, the next page
                    // starts at character 500 with 700 left, and HasMorePages stays true until
                    // nothing remains.
                    g.MeasureString(pPrintText, mFont, PointUnitPrintController.InPoints(args.MarginBounds).Size,
                        StringFormat.GenericTypographic,
                        out charactersOnPage, out linesPerPage);

                    g.DrawString(pPrintText, mFont, Brushes.Black, PointUnitPrintController.InPoints(args.MarginBounds),
                        StringFormat.GenericTypographic);

                    pPrintText = pPrintText.Substring(charactersOnPage);

                    args.HasMorePages = pPrintText.Length > 0;
                };

                return pd;
            }
            catch (System.Exception ex)
            {
                // Any failure while building the document is rethrown with the original exception
                // as InnerException.
                throw new System.Exception("Could not get formatted printing slip", ex);
            }
        }
    }
}
