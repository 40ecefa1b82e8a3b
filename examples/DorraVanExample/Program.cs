/*
 * Fills a purchase-order document from command-line amounts and prints its table.
 * PurchaseOrderTemplate builds an eight-row table with a "Details" bookmark, and Main sets it as
 * the active document of a Word Application. BookmarkClass.LoadPurchaseOrderBookMarks then fills
 * it, and each row is printed with every cell padded to 18 characters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DorraVan;
using Microsoft.Office.Interop.Word;

namespace DorraVanExample
{
    public static class Program
    {
        public static Document PurchaseOrderTemplate()
        {
            Document lDocument = new Document(new List<string[]>
            {
                new[] { "Product", "Description", "Units", "Tax", "Price (Incl)" },
                new[] { "", "", "", "", "" },
                new[] { "", "", "", "", "" },
                new[] { "", "", "Total (Excl)", "" },
                new[] { "", "", "Delivery", "" },
                new[] { "", "", "Discount", "" },
                new[] { "", "", "Tax", "" },
                new[] { "", "", "Total Due", "" }
            });
            lDocument.Bookmarks.Add(lDocument, "Details", 1, 0);
            return lDocument;
        }

        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 4)
            {
                Console.WriteLine("usage: DorraVanExample.exe ORDERNUMBER TAX% DELIVERY DISCOUNT   (amounts include tax)");
                return 1;
            }
            // Amounts are parsed with the invariant culture, so "15.5" always means fifteen and a
            // half whatever the machine's locale.
            decimal lTax = decimal.Parse(pArgs[1], CultureInfo.InvariantCulture);
            decimal lDelivery = decimal.Parse(pArgs[2], CultureInfo.InvariantCulture);
            decimal lDiscount = decimal.Parse(pArgs[3], CultureInfo.InvariantCulture);
            Application lWord = new Application { ActiveDocument = PurchaseOrderTemplate() };
            // The tax inside a tax-inclusive amount is amount - amount / (1 + rate / 100). For
            // example, a delivery of 115 at 15% gives 115 - 100 = 15. Both these tax parts and the
            // full inclusive amounts are passed.
            new BookmarkClass().LoadPurchaseOrderBookMarks(lWord, null, lTax, lDelivery - lDelivery / (1 + lTax / 100), lDiscount - lDiscount / (1 + lTax / 100), lDiscount, lDelivery, pArgs[0]);
            foreach (List<string> lRow in lWord.ActiveDocument.Rows)
            {
                Console.WriteLine(string.Join(" | ", lRow.ConvertAll(C => C.PadRight(18))));
            }
            return 0;
        }
    }
}
