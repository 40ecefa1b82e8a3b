using System;
using System.Drawing;
using System.Drawing.Printing;

namespace PrintingService.SlipPrinters
{
	/// <summary>What both slip printers share: a document that draws a text page after page, and printing it.</summary>
	public abstract class TextPrinting
	{
		protected static PrintDocument GetTextDocument(string pPrinterName, string pText, Font pFont, string pDocumentName)
		{
			string lText = pText ?? "";
			PrintDocument lDocument = new PrintDocument();
			lDocument.PrinterSettings.PrinterName = pPrinterName;
			lDocument.DocumentName = pDocumentName;
			lDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
			lDocument.OriginAtMargins = false;
			lDocument.PrintPage += (sender, args) =>
			{
				int lCharactersOnPage;
				int lLinesPerPage;
				args.Graphics.MeasureString(lText, pFont, args.MarginBounds.Size, StringFormat.GenericTypographic, out lCharactersOnPage, out lLinesPerPage);
				args.Graphics.DrawString(lText, pFont, Brushes.Black, args.MarginBounds, StringFormat.GenericTypographic);
				lText = lText.Substring(Math.Max(1, Math.Min(lCharactersOnPage, lText.Length)));
				args.HasMorePages = lText.Length > 0;
			};
			return lDocument;
		}

		/// <summary>Prints the document to its printer; throws when it cannot.</summary>
		protected static void PrintToPrinter(PrintDocument pDocument)
		{
			if (pDocument == null)
			{
				throw new ArgumentNullException("pDocument", "There is no document to print");
			}
			if (string.IsNullOrEmpty(pDocument.PrinterSettings.PrinterName) || !pDocument.PrinterSettings.IsValid)
			{
				throw new InvalidPrinterException(pDocument.PrinterSettings);
			}
			pDocument.Print();
		}
	}

	public class UnformattedPrinting : TextPrinting
	{
		/// <summary>Prints the text as it stands, in a fixed-width font.</summary>
		public void Print(string pPrinterName, string pText)
		{
			using (Font lFont = new Font(FontFamily.GenericMonospace, 10))
			{
				PrintToPrinter(GetTextDocument(pPrinterName, pText, lFont, "POS Slip"));
			}
		}
	}

	public class FormattedPrinting : TextPrinting
	{
		public void Print(PrintDocument pDocument)
		{
			PrintToPrinter(pDocument);
		}

		/// <summary>Lays the text out as the formatted slips do (bold monospace, "-- End of Report --") and prints it.</summary>
		public void Print(string pPrinterName, string pText)
		{
			using (Font lFont = new Font(FontFamily.GenericMonospace, 18, FontStyle.Bold, GraphicsUnit.Pixel))
			{
				PrintToPrinter(GetTextDocument(pPrinterName, pText + "\n\n\n-- End of Report --", lFont, "POS Slip"));
			}
		}
	}
}
