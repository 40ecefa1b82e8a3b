/*
 * Turns goods-received (GRV) records for one accounting period into supplier invoice JSON objects,
 * and can post each one to the accounting web service. SupplierInvoicesNew works in steps: it
 * checks that GL accounts are mapped, sums GRV detail lines per order, GL account and tax rate,
 * then reads the GRV headers. For each header it builds one invoice from those sums plus optional
 * delivery and discount lines. The same period filter is rebuilt in three queries and must stay
 * identical in each. ClearMBO resets the stored accounting links so a later export starts from
 * scratch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SPMS2CRS;
using Structs;
using BelraBex.Enums;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;


namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true when there is nothing to export or all invoices were built and, if pDoPost
        /// is set, posted. On failure it returns false with the reason in pMessage. pObjList
        /// receives the built invoices even when pDoPost is false, so a caller can inspect them
        /// without posting.
        /// </summary>
        public static bool SupplierInvoicesNew(Structs.AccountingPostData pData, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            // Assigned before the early exit so the out parameter always has a value.
            pMessage = "";
            //If we exclude suppliers and GRVs then just accept that all is well with the world and return true
            if (SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                // On this path pObjList is left as the caller passed it, not reset to an empty
                // list.
                return true;
            }

            string lSql = "";
            try
            {
                JObject lPost;
                JObject lPostLine;
                List<SupplierItem> lSDLs;

                // Any list passed in is replaced, not appended to.
                pObjList = new List<JObject>();

                // Counts GRV detail rows whose GL account has no entry in SdlPastelMappings.
                // Detail rows with no GL code fail the NOT IN test and are not counted, because a
                // NULL never satisfies NOT IN.
                string lIncTrans = " LEFT OUTER JOIN SdlGLCodes ON SdlGLCodes.Purchase_ProductID = SdlGoodsReceivedDetail.ProductID INNER JOIN SdlGoodsReceivedHeader ON SdlGoodsReceivedHeader.OrderNumber = SdlGoodsReceivedDetail.OrderNumber WHERE SdlGLCodes.GLAccount NOT IN (SELECT GLAccount FROM SdlPastelMappings) AND SdlGoodsReceivedHeader.OrderNumber IS NOT NULL";
                // Selects the period. CloseAndPost takes headers already tagged with this export
                // ID. DayEnd and MonthEnd take GRVs received after the closest earlier recon or
                // month-end date (or from the start if there is none) and up to this one's date.
                // Example: with recon IDs 5 and 6 and ExportID 6, the window runs from after recon
                // 5's date up to recon 6's date. Any other type adds no filter.
                switch (pData.ReportAccountingType)
                {
                    case ReportAccountingType.CloseAndPost:
                        lIncTrans += " AND SdlGoodsReceivedHeader.Pastel_ExportID = " + pData.ExportID.ToString();
                        break;
                    case ReportAccountingType.DayEnd:
                        lIncTrans += " AND (((SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC)))";
                        lIncTrans += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = " + pData.ExportID.ToString() + ")";
                        break;
                    case ReportAccountingType.MonthEnd:
                        lIncTrans += " AND (((SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC)))";
                        lIncTrans += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID = " + pData.ExportID.ToString() + ")";
                        break;
                    default:
                        break;
                }
                //Make sure the products are mapped
                if (SBase.Utils.CountRows("SdlGoodsReceivedDetail", lIncTrans) > 0)
                {
                    // Only runs when unmapped GL accounts exist. If Products fails, the export
                    // stops before any invoice is built.
                    JArray lMP = new JArray();
                    if (!Products(ref lMP, ref pMessage, true))
                    {
                        // Keeps a message set by Products and only supplies a generic one when it
                        // left none.
                        if (String.IsNullOrEmpty(pMessage))
                        {
                            pMessage = "Could not map GRV products";
                        }
                        return false;
                    }
                }

                lSDLs = new List<SupplierItem>();

                //First get our GRV detail
                using (DatabaseHandlers.DatabaseInterface.IDatabase lDb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // One row per order, GL account and tax percentage. The amount is unit price
                    // times (received minus returned), plus the discount as stored. Example: price
                    // 10, received 5, returned 1, discount -2 gives 38. The mapping GUID and ID
                    // come from a mapping for any product that shares the GL account and has no
                    // CloseID. The tax mapping columns use the venue's PastelSupplierTaxID.
                    lSql = "SELECT SdlGoodsReceivedDetail.OrderNumber,SdlGLCodes.GLAccount, SdlGoodsReceivedDetail.TaxPerc, " +
                        "SUM((ISNULL(SdlGoodsReceivedDetail.UnitPrice,0) * (ISNULL(SdlGoodsReceivedDetail.NumUnitsReceived,0) - ISNULL(SdlGoodsReceivedDetail.NumUnitsReturned,0))) + ISNULL(SdlGoodsReceivedDetail.Discount,0))," +
                        "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WHERE SdlPastelMappings.Purchase_ProductID IN (SELECT G.Purchase_ProductID FROM SdlGLCodes G WITH (NOLOCK) WHERE G.GLAccount=SdlGLCodes.GLAccount) AND SdlPastelMappings.CloseID IS NULL)," +
                        "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings.Purchase_ProductID IN (SELECT G.Purchase_ProductID FROM SdlGLCodes G WITH (NOLOCK) WHERE G.GLAccount=SdlGLCodes.GLAccount) AND SdlPastelMappings.CloseID IS NULL)," +
                        "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings.TaxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString() + ")," +
                        "(SELECT TOP 1 SdlPastelMappings.InternalCode FROM SdlPastelMappings WHERE SdlPastelMappings.TaxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString() + ")," +
                        "SdlGLCodes.GLAccountDescription FROM SdlGoodsReceivedDetail LEFT OUTER JOIN SdlGLCodes ON SdlGLCodes.Purchase_ProductID = SdlGoodsReceivedDetail.ProductID INNER JOIN SdlGoodsReceivedHeader ON SdlGoodsReceivedHeader.OrderNumber = SdlGoodsReceivedDetail.OrderNumber WHERE SdlGoodsReceivedDetail.OrderNumber IS NOT NULL";

                    // Must match the period filter built for the mapping check, or invoices could
                    // include GL accounts that were never checked.
                    switch (pData.ReportAccountingType)
                    {
                        case ReportAccountingType.CloseAndPost:
                            lSql += " AND SdlGoodsReceivedHeader.Pastel_ExportID = " + pData.ExportID.ToString();
                            break;
                        case ReportAccountingType.DayEnd:
                            lSql += " AND (((SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC)))";
                            lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = " + pData.ExportID.ToString() + ")";
                            break;
                        case ReportAccountingType.MonthEnd:
                            lSql += " AND (((SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC)))";
                            lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID = " + pData.ExportID.ToString() + ")";
                            break;
                        default:
                            break;
                    }

                    // Because tax percentage is a grouping column, one order with the same GL
                    // account at two tax rates yields two detail items.
                    lSql += " GROUP BY SdlGoodsReceivedDetail.OrderNumber, SdlGLCodes.GLAccount, SdlGLCodes.GLAccountDescription, SdlGoodsReceivedDetail.TaxPerc";

                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    using (System.Data.Common.DbDataReader lRdr = lDb.ExecuteReader())
                    {
                        while (lRdr.Read())
                        {
                            SupplierItem lS;
                            lS = new SupplierItem();
                            // Column order here must follow the SELECT list above: 0 order, 1 GL
                            // account, 2 tax percent, 3 summed amount, 4 and 5 product mapping, 6
                            // and 7 tax mapping, 8 GL description.
                            lS.OrderNumber = lDb.SQLGetString(lRdr, 0);             //SdlGoodsReceivedDetail
                            lS.GLAccount = lDb.SQLGetString(lRdr, 1);               //SdlGLCodes
                            lS.TaxPerc = SBase.Utils.SQLGetDouble(lRdr[2]);         //SdlGoodsReceivedDetail
                            lS.AmountExcl = Convert.ToDecimal(SBase.Utils.SQLGetDouble(lRdr[3]));     //Sum of SdlGoodsReceivedDetail
                            // Gross amount from the exclusive sum. Example: 100 at 15 percent
                            // gives 100 * 115 / 100 = 115.
                            lS.Amount = lS.AmountExcl * (Decimal)((100 + lS.TaxPerc) / 100.00);
                            lS.InternalGuid = lDb.SQLGetGuid(lRdr, 4);              //SdlPastelMappings
                            lS.Pastel_InternalID = lDb.SQLGetId(lRdr, 5);           //SdlPastelMappings
                            lS.TaxID = lDb.SQLGetId(lRdr, 6);                       //SdlPastelMappings
                            lS.TaxInternalCode = lDb.SQLGetString(lRdr, 7);         //SdlPastelMappings
                            lS.GLDescription = lDb.SQLGetString(lRdr, 8);           //SdlGLCodes 
                            lSDLs.Add(lS);
                        }
                    }
                    // With no detail rows, nothing is built or posted and the method succeeds with
                    // an empty pObjList.
                    if (lSDLs == null || lSDLs.Count <= 0)
                    {
                        return true;
                    }

                    //Now lets go grab the GRVs inclusive of the mapped GUID
                    lSql =
                        "SELECT OrderNumber,DateTimeReceived,InvoiceNumber," +
                        "(SELECT SdlPastelMappings.Pastel_Supplier_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings.Pastel_Supplier_InternalID IS NOT NULL AND SdlPastelMappings.AccountID=SdlGoodsReceivedHeader.supplierid)," +
                        "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings.OrderNumber=SdlGoodsReceivedHeader.OrderNumber)," +
                        "InvoiceAmount," +
                        "InvTaxTotal," +
                        "InvoiceTaxPerc," +
                        "(SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings.TaxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString() + ")," +
                        "(SELECT AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdlGoodsReceivedHeader.SupplierID)," +
                        "SdlGoodsReceivedHeader.SupplierID," +
                        "DeliveryCost," +
                        "DiscountAmount," +
                        "(SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WHERE SdlPastelMappings.OrderNumber=SdlGoodsReceivedHeader.OrderNumber)," +
                        "(SELECT SdlPastelMappings.InternalGuid FROM SdlPastelMappings WHERE SdlPastelMappings.InternalGuid IS NOT NULL AND SdlPastelMappings.AccountID=SdlGoodsReceivedHeader.supplierid)," +
                        "(SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdlGoodsReceivedHeader.SupplierID)," +
                        "DeliveryCost,DeliveryCostTaxAmount,DiscountAmount,DiscountincTax" +
                        " FROM SdlGoodsReceivedHeader WHERE SupplierID IS NOT NULL AND SupplierID <> " + SdlCache.ActiveVenue.AccountID.ToString();

                    // The header query's columns include: 0 order, 1 date, 2 invoice number, 3
                    // supplier mapping ID, 4 order mapping ID, 7 invoice tax percent, 8 tax
                    // mapping ID, 9 account number, 10 supplier, 11/16 delivery cost, 12/18
                    // discount, 13 order mapping GUID, 14 supplier GUID, 15 name, 17 delivery tax,
                    // 19 discount-includes-tax flag. The SQL already excludes the venue's own
                    // account as supplier.
                    switch (pData.ReportAccountingType)
                    {
                        case ReportAccountingType.CloseAndPost:
                            lSql += " AND SdlGoodsReceivedHeader.Pastel_ExportID = " + pData.ExportID.ToString();
                            break;
                        case ReportAccountingType.DayEnd:
                            lSql += " AND (((SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 SalesReconDate FROM SdSalesRecon WHERE SalesReconID < " + pData.ExportID.ToString() + " ORDER BY SalesReconID DESC)))";
                            lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = " + pData.ExportID.ToString() + ")";
                            break;
                        case ReportAccountingType.MonthEnd:
                            lSql += " AND (((SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC) IS NULL) OR (SdlGoodsReceivedHeader.DateTimeReceived > (SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WHERE MonthEndID < " + pData.ExportID.ToString() + " ORDER BY MonthEndID DESC)))";
                            lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID = " + pData.ExportID.ToString() + ")";
                            break;
                        default:
                            break;
                    }

                    // The clause returned by excludeUploaded is appended after the period filter,
                    // applied to the header order number.
                    lSql += excludeUploaded("OrderNumber", "SdlGoodsReceivedHeader.OrderNumber");

                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    using (System.Data.Common.DbDataReader lRdr = lDb.ExecuteReader())
                    {
                        while (lRdr.Read())
                        {
                            // Column 10 is SupplierID, checked again against the venue account
                            // before any invoice is built.
                            if (lDb.SQLGetId(lRdr, 10) != SdlCache.ActiveVenue.AccountID)
                            {
                                string lOrderNumber = lDb.SQLGetString(lRdr, 0);
                                // Headers with no summed detail rows produce no invoice.
                                List<SupplierItem> lSDetails = lSDLs.Where(I => I.OrderNumber == lOrderNumber).ToList();
                                if (lSDetails != null && lSDetails.Count > 0)
                                {
                                    lPost = new JObject();
                                    lPost["OrderNumber"] = lDb.SQLGetString(lRdr, 0);
                                    lPost["Date"] = lDb.SQLGetDateTime(lRdr, 1);
                                    // Due date is set equal to the receipt date, and the order
                                    // number doubles as the reference.
                                    lPost["DueDate"] = lPost["Date"];
                                    lPost["Reference"] = lPost["OrderNumber"];
                                    lPost["InvoiceNumber"] = lDb.SQLGetString(lRdr, 2);
                                    lPost["SupplierId"] = lDb.SQLGetId(lRdr, 3);
                                    lPost["SupplierGuid"] = lDb.SQLGetGuid(lRdr, 14);
                                    lPost["SupplierName"] = lDb.SQLGetString(lRdr, 15);
                                    lPost["AccountNumber"] = lDb.SQLGetString(lRdr, 9);
                                    // When the supplier has an account number, it overwrites the
                                    // name sent as SupplierName.
                                    if (!String.IsNullOrEmpty(lPost["AccountNumber"].ToString()))
                                    {
                                        lPost["SupplierName"] = lPost["AccountNumber"];
                                    }
                                    lPost["DeliveryFee"] = lDb.SQLGetDecimal(lRdr, 11);
                                    // The header discount is sent negated, so a stored 20 becomes
                                    // -20.
                                    lPost["Discount"] = lDb.SQLGetDecimal(lRdr, 12) * -1;
                                    int lPastelID = lDb.SQLGetId(lRdr, 4);
                                    // An order with no mapped ID is sent with ID 0; otherwise the
                                    // existing mapped ID is sent.
                                    lPost["ID"] = lPastelID > 0 ? lPastelID : 0;
                                    lPost["InternalGuid"] = lDb.SQLGetGuid(lRdr, 13);
                                    lPost["Inclusive"] = true;
                                    //For each GRV we have some invoice lines that we must add to every system
                                    lPost["Lines"] = new JArray();
                                    for (int i = 0; i < lSDetails.Count; i++)
                                    {
                                        lPostLine = new JObject();
                                        // Each detail item becomes one line with quantity 1, so
                                        // the unit prices equal the line totals.
                                        lPostLine["LineType"] = 1;
                                        lPostLine["Description"] = lSDetails[i].GLDescription;
                                        lPostLine["Quantity"] = 1;
                                        lPostLine["SelectionId"] = lSDetails[i].Pastel_InternalID;
                                        lPostLine["SelectionGuid"] = lSDetails[i].InternalGuid;
                                        lPostLine["GLAccount"] = lSDetails[i].GLAccount;
                                        // Both amounts are rounded to cents first, and tax is
                                        // their difference. Example: exclusive 10.005 rounds to
                                        // 10.01 and gross 11.50575 rounds to 11.51, giving tax
                                        // 1.50.
                                        decimal lTotal = Math.Round(lSDetails[i].Amount, 2, MidpointRounding.AwayFromZero);
                                        decimal lEx = Math.Round(lSDetails[i].AmountExcl, 2, MidpointRounding.AwayFromZero);
                                        lPostLine["Total"] = lTotal;
                                        lPostLine["UnitPriceInclusive"] = lPostLine["Total"];
                                        lPostLine["Exclusive"] = lEx;
                                        lPostLine["UnitPriceExclusive"] = lPostLine["Exclusive"];
                                        lPostLine["Tax"] = lTotal - lEx;
                                        // No-tax defaults. They are replaced only when the rounded
                                        // tax is above zero, so zero or negative tax lines stay
                                        // coded NONE.
                                        lPostLine["TaxID"] = -1;
                                        lPostLine["TaxPercentageNonDivided"] = 0;
                                        lPostLine["TaxPercentage"] = 0;
                                        lPostLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                        lPostLine["TaxTypeCode"] = "NONE";
                                        //Do we need tax?
                                        if (((decimal)lPostLine["Tax"]) > Decimal.Zero)
                                        {
                                            lPostLine["TaxPercentageNonDivided"] = lSDetails[i].TaxPerc;
                                            // Sent both as a whole percentage and as a fraction,
                                            // for example 15 and 0.15.
                                            lPostLine["TaxPercentage"] = lSDetails[i].TaxPerc / 100;
                                            lPostLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                            lPostLine["TaxTypeId"] = getTaxTypeID(lSDetails[i].TaxID, Convert.ToDouble(lPostLine["TaxPercentageNonDivided"]));
                                            lPostLine["TaxTypeCode"] = lSDetails[i].TaxInternalCode;
                                        }
                                        ((JArray)lPost["Lines"]).Add(lPostLine);
                                    }
                                    //Add a line for the delivery fee if there is one
                                    decimal lAmt = Math.Round(lDb.SQLGetDecimal(lRdr, 16), 2, MidpointRounding.AwayFromZero);
                                    // A delivery line is added only when the rounded delivery cost
                                    // (column 16) is non-zero. The cost is treated as
                                    // tax-inclusive: exclusive is cost minus the column 17 tax, so
                                    // 115 with 15 tax gives 100.
                                    if (lAmt != Decimal.Zero)
                                    {
                                        decimal lTax = Math.Round(lDb.SQLGetDecimal(lRdr, 17), 2, MidpointRounding.AwayFromZero);
                                        lPostLine = new JObject();
                                        lPostLine["LineType"] = 1;
                                        lPostLine["Description"] = SdlCache.ActiveVenue.PastelDeliveryDescription;
                                        lPostLine["Quantity"] = 1;
                                        lPostLine["SelectionId"] = SdlCache.ActiveVenue.PastelDeliveryID;
                                        lPostLine["SelectionGuid"] = SdlCache.ActiveVenue.PastelDeliveryGuid;
                                        lPostLine["GLAccount"] = SdlCache.ActiveVenue.PastelDeliveryCode;
                                        lPostLine["Total"] = lAmt;
                                        lPostLine["UnitPriceInclusive"] = lPostLine["Total"];
                                        lPostLine["Exclusive"] = lAmt - lTax;
                                        lPostLine["UnitPriceExclusive"] = lPostLine["Exclusive"];
                                        lPostLine["Tax"] = lTax;
                                        lPostLine["TaxID"] = -1;
                                        lPostLine["TaxPercentageNonDivided"] = 0;
                                        lPostLine["TaxPercentage"] = 0;
                                        lPostLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                        lPostLine["TaxTypeCode"] = "NONE";
                                        //Do we need tax?
                                        if (((decimal)lPostLine["Tax"]) > Decimal.Zero)
                                        {
                                            // The delivery tax rate is not stored, so it is
                                            // derived by SdhTransaction.calcTaxPercentage from the
                                            // tax and the inclusive amount.
                                            double lPerc = SdhTransaction.calcTaxPercentage(lTax, lAmt);
                                            lPostLine["TaxPercentageNonDivided"] = lPerc;
                                            lPostLine["TaxPercentage"] = lPerc / 100;
                                            lPostLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                            // Column 8 is the mapped ID of the venue's supplier
                                            // tax entry.
                                            lPostLine["TaxTypeId"] = getTaxTypeID(lDb.SQLGetId(lRdr, 8), Convert.ToDouble(lPostLine["TaxPercentageNonDivided"]));
                                            lPostLine["TaxTypeCode"] = getInternalCode(SdlCache.ActiveVenue.PastelSupplierTaxID, "TaxID");
                                        }
                                        ((JArray)lPost["Lines"]).Add(lPostLine);
                                    }
                                    //Add a line for the discount if there is one
                                    lAmt = (decimal.MinusOne * Math.Round(lDb.SQLGetDecimal(lRdr, 18), 2, MidpointRounding.AwayFromZero));
                                    // The discount (column 18) is rounded and negated so it
                                    // reduces the invoice, for example 20 becomes -20. A zero
                                    // discount adds no line.
                                    if (lAmt != Decimal.Zero)
                                    {
                                        // Column 19 tells whether the stored discount already
                                        // includes tax.
                                        bool lDiscInclusive = lDb.SQLGetBoolean(lRdr, 19);
                                        decimal lTaxPerc = lDb.SQLGetDecimal(lRdr, 7);
                                        // For an inclusive discount, tax is taken out of the
                                        // amount with SdlCache.CalcTax. Otherwise, tax is the gap
                                        // between the result of SdlDB.CalcInclAmounts at the
                                        // header's tax percent (column 7) and the amount. Total
                                        // and exclusive below are chosen to match.
                                        decimal lTax = lDiscInclusive ? SdlCache.CalcTax(lAmt, lTaxPerc) : SdlDB.CalcInclAmounts(lAmt, (float)lTaxPerc) - lAmt;
                                        lPostLine = new JObject();
                                        lPostLine["LineType"] = 1;
                                        lPostLine["Description"] = SdlCache.ActiveVenue.PastelSupDiscDescription;
                                        lPostLine["Quantity"] = 1;
                                        lPostLine["SelectionId"] = SdlCache.ActiveVenue.PastelSupDiscID;
                                        lPostLine["SelectionGuid"] = SdlCache.ActiveVenue.PastelSupDiscGuid;
                                        lPostLine["GLAccount"] = SdlCache.ActiveVenue.PastelSupDiscCode;
                                        lPostLine["Total"] = lDiscInclusive ? lAmt : lAmt + lTax;
                                        lPostLine["UnitPriceInclusive"] = lPostLine["Total"];
                                        lPostLine["Exclusive"] = lDiscInclusive ? lAmt - lTax : lAmt;
                                        lPostLine["UnitPriceExclusive"] = lPostLine["Exclusive"];
                                        lPostLine["Tax"] = lTax;
                                        lPostLine["TaxID"] = -1;
                                        lPostLine["TaxPercentageNonDivided"] = 0;
                                        lPostLine["TaxPercentage"] = 0;
                                        lPostLine["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                        lPostLine["TaxTypeCode"] = "NONE";
                                        //Do we need tax?
                                        if (((decimal)lPostLine["Tax"]) != Decimal.Zero)
                                        {
                                            lPostLine["TaxPercentageNonDivided"] = lTaxPerc;
                                            lPostLine["TaxPercentage"] = lTaxPerc / 100;
                                            lPostLine["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                            lPostLine["TaxTypeId"] = getTaxTypeID(lDb.SQLGetId(lRdr, 8), Convert.ToDouble(lPostLine["TaxPercentageNonDivided"]));
                                            lPostLine["TaxTypeCode"] = getInternalCode(SdlCache.ActiveVenue.PastelSupplierTaxID, "TaxID");
                                        }
                                        ((JArray)lPost["Lines"]).Add(lPostLine);
                                    }
                                    // Only headers that have detail items reach this point, so
                                    // every invoice in the list has at least one GL line.
                                    pObjList.Add(lPost);
                                }
                            }
                        }
                    }
                }
                // When pDoPost is false, or the venue uses Sage300, the built list is returned
                // without any web call.
                if (pDoPost)
                {
                    if (SdlCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                    {
                        foreach (JObject lSInvoice in pObjList)
                        {
                            string lResponse = "";
                            // The first failed save returns false with the service response as the
                            // message. Invoices saved earlier in the loop have already been linked
                            // and stay that way.
                            if (!getWebResponse("SupplierInvoice/Save", fixSageQTYBug(lSInvoice), ref lResponse, pData.ExportID))
                            {
                                pMessage = lResponse;
                                return false;
                            }
                            // The response must be JSON with an ID field, which is stored against
                            // the invoice's order number.
                            lPost = JObject.Parse(lResponse);
                            // addLink gets the returned ID with field name Pastel_InternalID and
                            // the order number. Column 4 of the header query reads a mapping's
                            // Pastel_InternalID by order number.
                            AddLinkStruct lS = initStruct();
                            lS.UpdateFieldName = "Pastel_InternalID";
                            lS.Pastel_InternalID = Convert.ToInt32(lPost["ID"]);
                            lS.OrderNumber = lSInvoice["OrderNumber"].ToString();
                            if (!addLink(lS))
                            {
                                pMessage = "Could not map object";
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed response, becomes a false result with its
                // message and is logged under the accounting log type.
                pMessage = ex.Message;
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Accounting);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Always returns a new empty list.
        /// </summary>
        public static List<BankTransaction> GetBankTransactions()
        {
            return new List<BankTransaction>();
        }
        /// <summary>
        /// Blanks the venue's accounting IDs and export markers on transactions, invoices and GRVs.
        /// It then deletes all mappings and export records and clears the exported dates, then
        /// drops the cached venues. Each statement runs on its own, so an exception partway through
        /// leaves the earlier ones applied.
        /// </summary>
        public static void ClearMBO()
        {
            string lSql = "";
            try
            {
                using (DatabaseHandlers.DatabaseInterface.IDatabase lDb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Resets the venue-level accounting item, category and control identifiers, so
                    // they must be set up again before the next export.
                    lSql = "UPDATE SdVenues SET PastelCompanyID = NULL,PastelCreateItemID = NULL,PastelCashSaleID = NULL,PastelSupplierItemID = NULL,PastelCustomerCatCash = NULL,PastelCustomerCatGuest = NULL,PastelCustomerCatCompany = NULL,PastelGuestControlID = NULL,PastelZeroTaxItemID = NULL,PastelAccommodationTaxItemID = NULL,PastelCashSaleGuid= NULL,PastelCreateItemGuid= NULL,PastelSupplierItemGuid= NULL,PastelDebtorControlGuid= NULL,PastelAccommodationTaxItemCode= NULL,PastelPayoutSuppAccountID= NULL";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    // With Pastel_ExportID cleared, a CloseAndPost export finds no GRV headers
                    // until they are tagged again.
                    lSql = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "UPDATE SdInvoices SET Pastel_ExportID = NULL";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    // After this, the header query finds no order mappings, so a later
                    // SupplierInvoicesNew run sends every invoice with ID 0.
                    lSql = "DELETE FROM SdlPastelMappings";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "DELETE FROM SdlAccountingExports";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "UPDATE SdlMonthEnds SET DateExported = NULL, DepStillToAllocate = null";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                    lSql = "UPDATE SdSalesRecon SET DateExported = NULL, DepStillToAllocate = null";
                    lDb.CreateCommand(lSql);
                    lDb.SetCommandTimeout(0);
                    lDb.ExecuteNonQuery();
                }
                //Clear cache of venues
                SdlCache.Venues = null;

            }
            catch (Exception ex)
            {
                // Unlike SupplierInvoicesNew, failures here are logged and then rethrown wrapped,
                // so callers must catch.
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Accounting);
                throw new Exception("Could not update export info", ex);
            }
        }
    }
}
