/*
 * Prints plain text to a named printer. GetTextDocument builds a PrintDocument whose page handler
 * draws as much text as fits on each page and carries the rest to the next page. PrintToPrinter
 * checks the printer, then wraps the document's print controller so every page's Graphics works in
 * points, which is why page bounds pass through InPoints. UnformattedPrinting and
 * FormattedPrinting differ in font and in the end marker FormattedPrinting appends.
 * FormattedPrinting can also send a document built elsewhere through the same checks.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

namespace PrintingService.SlipPrinters
{
    public abstract class TextPrinting
    {
        protected static PrintDocument GetTextDocument(string pPrinterName, string pText, Font pFont, string pDocumentName)
        {
            // Null text is treated as empty, which prints one blank page.
            string lText = pText ?? "";
            PrintDocument lDocument = new PrintDocument();
            lDocument.PrinterSettings.PrinterName = pPrinterName;
            lDocument.DocumentName = pDocumentName;
            // Zero margins make MarginBounds cover the whole page.
            lDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
            lDocument.OriginAtMargins = false;
            lDocument.PrintPage += (sender, args) =>
            {
                int lCharactersOnPage;
                int lLinesPerPage;
                // MarginBounds is in hundredths of an inch, while the wrapping controller sets the
                // Graphics to points, so the bounds are converted first.
                RectangleF lBounds = PointUnitPrintController.InPoints(args.MarginBounds);
                // MeasureString reports how many characters of the remaining text fit in the
                // bounds.
                args.Graphics.MeasureString(lText, pFont, lBounds.Size, StringFormat.GenericTypographic, out lCharactersOnPage, out lLinesPerPage);
                args.Graphics.DrawString(lText, pFont, Brushes.Black, lBounds, StringFormat.GenericTypographic);
                // The drawn characters are cut off the text. Math.Max(1, ...) guarantees progress
                // when nothing fits, and Math.Min keeps the index inside the string. For example,
                // 1000 characters with 600 fitting leave 400 and ask for another page.
                lText = lText.Substring(Math.Min(Math.Max(1, lCharactersOnPage), lText.Length));
                args.HasMorePages = lText.Length > 0;
            };
            return lDocument;
        }

        protected static void PrintToPrinter(PrintDocument pDocument)
        {
            if (pDocument == null)
            {
                throw new ArgumentNullException("pDocument", "There is no document to print");
            }
            // An empty name, or a printer that is not installed, raises InvalidPrinterException
            // before anything is sent.
            if (string.IsNullOrEmpty(pDocument.PrinterSettings.PrinterName) || !pDocument.PrinterSettings.IsValid)
            {
                throw new InvalidPrinterException(pDocument.PrinterSettings);
            }
            // The document's existing controller is wrapped rather than replaced, so only the page
            // unit changes.
            pDocument.PrintController = new PointUnitPrintController(pDocument.PrintController);
            pDocument.Print();
        }
    }

    // Mono's printing (libgdiplus' PostScript pages) places text in points but lines, images and clipping in the page unit
    // (1/100 inch), so a slip drawn in page units comes out with its text out of place and cut: every page is drawn in points.
    public class PointUnitPrintController : PrintController
    {
        /// <summary>
        /// This is the controller that does the real work, and every override forwards to it.
        /// </summary>
        private readonly PrintController mInner;

        public PointUnitPrintController(PrintController pInner)
        {
            mInner = pInner;
        }

        public static RectangleF InPoints(Rectangle pBounds)
        {
            // A point is 1/72 inch and the bounds are in 1/100 inch, hence the factor 0.72. For
            // example, a page 850 wide becomes 612 points.
            return new RectangleF(pBounds.X * 0.72f, pBounds.Y * 0.72f, pBounds.Width * 0.72f, pBounds.Height * 0.72f);
        }

        public override void OnStartPrint(PrintDocument pDocument, PrintEventArgs pArgs)
        {
            mInner.OnStartPrint(pDocument, pArgs);
        }

        public override Graphics OnStartPage(PrintDocument pDocument, PrintPageEventArgs pArgs)
        {
            Graphics lGraphics = mInner.OnStartPage(pDocument, pArgs);
            // The unit is set on the Graphics the inner controller has just created, before the
            // page handler draws on it.
            lGraphics.PageUnit = GraphicsUnit.Point;
            return lGraphics;
        }

        public override void OnEndPage(PrintDocument pDocument, PrintPageEventArgs pArgs)
        {
            mInner.OnEndPage(pDocument, pArgs);
        }

        public override void OnEndPrint(PrintDocument pDocument, PrintEventArgs pArgs)
        {
            mInner.OnEndPrint(pDocument, pArgs);
        }
    }

    public class UnformattedPrinting : TextPrinting
    {
        public void Print(string pPrinterName, string pText)
        {
            // A 10-point monospace font, disposed only after Print has finished its pages.
            using (Font lFont = new Font(FontFamily.GenericMonospace, 10))
            {
                PrintToPrinter(GetTextDocument(pPrinterName, pText, lFont, "POS Slip"));
            }
        }
    }

    public class FormattedPrinting : TextPrinting
    {
        /// <summary>
        /// The caller's document gets the same checks and the same point-unit controller, so its
        /// PrintPage handler must draw in points.
        /// </summary>
        public void Print(PrintDocument pDocument)
        {
            PrintToPrinter(pDocument);
        }

        public void Print(string pPrinterName, string pText)
        {
            // A bold 18-pixel monospace font. The text gets three blank lines and an end marker
            // appended.
            using (Font lFont = new Font(FontFamily.GenericMonospace, 18, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                PrintToPrinter(GetTextDocument(pPrinterName, pText + "\n\n\n-- End of Report --", lFont, "POS Slip"));
            }
        }
    }
}
