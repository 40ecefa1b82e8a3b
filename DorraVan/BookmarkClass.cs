/*
 * Fills a Word purchase order template by writing one table row per order line at the "Details"
 * bookmark, then writing the subtotal, delivery, discount, tax and grand total into cells further
 * down the table. The cursor moves one table cell at a time through the shared Word selection, so
 * every insert depends on the cell reached by the moves before it. getBalance separately sums
 * transaction amounts.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using SdlBase.SemperWCF.SupTrans;
using SdlBase.SemperWCF.SdhTransaction;
using SdlBase;
using SdlBase.SemperWCF.Structs;
using System.Data;
using SdlBase.SemperWCF.SdsTransactions;
namespace DorraVan
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Adds up mAmount over the list; a null or empty list gives 0.
        /// </summary>
        private decimal getBalance(List<sTransDispInfo> pTrans)
        {
            decimal v_totalBalance = 0;

            if (pTrans != null)
            {
                foreach (sTransDispInfo v_trans in pTrans)
                {
                    v_totalBalance += v_trans.mAmount;
                }
            }

            return v_totalBalance;
        }
        public Application LoadPurchaseOrderBookMarks(Application pWordApp, List<PurchaseOrderDetailsStruct> pProductDetailsList, decimal pTaxPercentage, decimal pDeliveryTaxAmount, decimal pDiscountTaxAmount, decimal pDiscountAmount, decimal pDeliveryAmount, string pOrderNo)
        {
            //--> Insert rows into the  [Details] ' section from PO
            object Unit = 1;
            // Count is the number of rows each InsertRowsBelow call adds; Unit is how many cells
            // each MoveRight moves.
            object Count = 1;
            object Cell = WdUnits.wdCell;
            object move = WdMovementType.wdMove;

            foreach (Bookmark eachBookmark in pWordApp.ActiveDocument.Bookmarks)
            {
                if (eachBookmark.Name == "Details")
                {
                    decimal v_TotalTax = 0;
                    decimal v_TotalAmtIncl = 0;
                    decimal v_LineTax = 0;

                    // The list passed in is replaced by the lines loaded for pOrderNo, so the
                    // caller's list has no effect on the output.
                    pProductDetailsList = getProductsList(pOrderNo);

                    eachBookmark.Select();


                    foreach (PurchaseOrderDetailsStruct detail in pProductDetailsList)
                    {
                        // Takes the tax out of a tax-inclusive price: at 15%, a PriceIncl of 115
                        // gives 115 - 115/1.15 = 15. Lines marked ExcludeTax count no tax.
                        v_LineTax = detail.ExcludeTax ? 0 : (detail.PriceIncl - (detail.PriceIncl / ((decimal)1.00 + pTaxPercentage / 100)));

                        pWordApp.Selection.InsertAfter(SdlCache.GetProductName(detail.ProductID));
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                        pWordApp.Selection.InsertAfter(SdlCache.GetProductDescription(detail.ProductID));
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                        pWordApp.Selection.InsertAfter(detail.UnitsOrdered.ToString());
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                        pWordApp.Selection.InsertAfter(v_LineTax.ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                        pWordApp.Selection.InsertAfter(detail.PriceIncl.ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));

                        // A non-empty remark gets its own row under the product, written two cells
                        // along and prefixed with " ** ".
                        if (detail.Remarks != string.Empty)
                        {
                            pWordApp.Selection.InsertRowsBelow(ref Count);
                            pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                            pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                            pWordApp.Selection.InsertAfter(" ** " + detail.Remarks);
                        }

                        // A new row is added for the next product before the running totals are
                        // updated.
                        pWordApp.Selection.InsertRowsBelow(ref Count);

                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);

                        v_TotalAmtIncl += detail.PriceIncl;
                        v_TotalTax += v_LineTax;

                    }

                    // Delivery tax is added to the tax total and discount tax is taken off; the
                    // amounts are handled the same way on the next line.
                    v_TotalTax += (pDeliveryTaxAmount - pDiscountTaxAmount);
                    v_TotalAmtIncl += (pDeliveryAmount - pDiscountAmount);


                    // The 13 and 4 cell moves match the template's summary cells, so adding or
                    // removing columns or rows in the template puts these values in the wrong
                    // cells.
                    for (int ictr = 0; ictr < 13; ictr++)
                    {
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                    }
                    // The subtotal is the total less tax; for example, 230 including 30 tax prints
                    // as 200.
                    pWordApp.Selection.InsertAfter((v_TotalAmtIncl - v_TotalTax).ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));


                    for (int ictr = 0; ictr < 4; ictr++)
                    {
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                    }
                    pWordApp.Selection.InsertAfter(pDeliveryAmount.ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));


                    for (int ictr = 0; ictr < 4; ictr++)
                    {
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                    }
                    // The discount is negated so that it prints as a deduction.
                    pWordApp.Selection.InsertAfter((-pDiscountAmount).ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));

                    for (int ictr = 0; ictr < 4; ictr++)
                    {
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                    }
                    pWordApp.Selection.InsertAfter(v_TotalTax.ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));

                    for (int ictr = 0; ictr < 4; ictr++)
                    {
                        pWordApp.Selection.MoveRight(ref Cell, ref Unit, ref move);
                    }
                    //totalAmountDue or grandTotalIncl,v_TotalAmtIncl
                    pWordApp.Selection.InsertAfter(v_TotalAmtIncl.ToString(SdlCache.ActiveVenueCurrencySymbol + "##,###0.00"));
                }
            }

            return pWordApp;

        }
    }
}
