/*
 * Fills a purchase order's lines and totals into a Word table through BookmarkClass, using a
 * seeded database and an in-memory Document whose rows are string arrays.
 */
using System.Collections.Generic;
using System.Linq;
using DorraVan;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace Lordalia.Tests
{
    public class DorraVanTests
    {
        [Fact]
        public void APurchaseOrdersLinesAndTotalsFillTheDetailsTable()
        {
            // Only PO1 is requested below, so the PO2 line must not appear; Steak carries a remark
            // and Chips a NULL one.
            TestDatabase.Fresh("INSERT INTO SdVenues (VenueID, Name, CurrencySymbol) VALUES (1, 'Lordalia Lodge', 'R')",
                "INSERT INTO SdlProducts (Name, Description) VALUES ('Steak', '300g sirloin'), ('Chips', 'Frozen')",
                "INSERT INTO SdlPurchaseOrderDetails (OrderNumber, ProductID, UnitsOrdered, PriceIncl, ExcludeTax, Remarks) VALUES ('PO1', 1, 10, 1150, 0, 'Chilled'), ('PO1', 2, 5, 100, 1, NULL), ('PO2', 1, 1, 115, 0, '')");
            // Seven rows: two blank item rows, then five four-cell total rows with their label in
            // the third cell.
            Document lDocument = new Document(new List<string[]>
            {
                new[] { "", "", "", "", "" },
                new[] { "", "", "", "", "" },
                new[] { "", "", "Total (Excl)", "" },
                new[] { "", "", "Delivery", "" },
                new[] { "", "", "Discount", "" },
                new[] { "", "", "Tax", "" },
                new[] { "", "", "Total Due", "" }
            });
            lDocument.Bookmarks.Add(lDocument, "Details", 0, 0);

            new BookmarkClass().LoadPurchaseOrderBookMarks(new Application { ActiveDocument = lDocument }, null, 15, 15, 3, 23, 115, "PO1");
            // The table grows from seven rows to ten: a remark gets its own row marked with **, a
            // NULL remark adds none, and each total lands in the fourth cell beside its label.
            Assert.Equal(new[]
            {
                "Steak|300g sirloin|10|R150.00|R1,150.00",
                "| ** Chilled|||",
                "Chips|Frozen|5|R0.00|R100.00",
                "||||",
                "||||",
                "||Total (Excl)|R1,180.00",
                "||Delivery|R115.00",
                "||Discount|-R23.00",
                "||Tax|R162.00",
                "||Total Due|R1,342.00"
            }, lDocument.Rows.Select(R => string.Join("|", R)));
        }
    }
}
