/*
 * Builds the JSON package for posting an accounting export (close-and-post, month end or day end)
 * and loads the GL-account mappings that the package depends on. PostToSummary drives the work. It
 * collects taxes first, then works out from DateExported whether the export is a repost. It then
 * adds debtors and the tax invoice, and on a first post also adds payments, supplier data, credit
 * notes and the posting date, using helpers of the partial class. It shares the static flags
 * mIsPost and mRePost, and its catch blocks clear both. TaxInvoicesNew needs the list from
 * GetMapping: it rejects unmapped GL codes, builds the invoice lines and can post them and link
 * the returned ID.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.Common;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;


namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region SelectFrom
        /// <summary>
        /// Returns the mapping rows for the active venue's accounting type. On an exception
        /// pMessage gets the message and the list keeps only the rows read before the failure,
        /// which may be none.
        /// </summary>
        public static List<PastelMapping> GetMapping(out String pMessage)
        {
            List<PastelMapping> lData = new List<PastelMapping>();
            pMessage = String.Empty;

            try
            {
                String sSql = String.Empty;

                // For the two AccountingType_Pastel types only GarletorGLCodes is read, and NULL
                // is selected for the internal ID and guid columns.
                if (GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Pastel || GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Pastel_2023)
                {
                    sSql = "SELECT NULL, GarletorGLCodes.GLAccount, GarletorGLCodes.PaymentTypeID, GarletorGLCodes.ExpenseTypeID, GarletorGLCodes.ProductID, GarletorGLCodes.LevyID, NULL, GarletorGLCodes.Purchase_ProductID FROM GarletorGLCodes";
                }
                else
                {
                    // Otherwise only open mappings (CloseID IS NULL) are returned. Each is joined
                    // to the GL code whose payment type, expense type, levy, product or purchase
                    // product equals the mapping's non-null key. Product matches also need equal
                    // POSRevenueID values, or both null. The scalar subquery must yield at most
                    // one GLAccount per mapping, or SQL Server raises an error.
                    sSql = "SELECT GarletorPastelMappings.Pastel_InternalID, GarletorGLCodes.GLAccount, GarletorGLCodes.PaymentTypeID, GarletorGLCodes.ExpenseTypeID, GarletorGLCodes.ProductID, GarletorGLCodes.LevyID, GarletorPastelMappings.InternalGuid, GarletorGLCodes.Purchase_ProductID " +
                           "FROM GarletorPastelMappings " +
                           "INNER JOIN GarletorGLCodes ON GarletorGLCodes.GLAccount=(SELECT G2.GLAccount FROM GarletorGLCodes G2 WITH (NOLOCK) " +
                                                                         "WHERE (GarletorPastelMappings.PaymentTypeID IS NOT NULL AND G2.PaymentTypeID=GarletorPastelMappings.PaymentTypeID)" +
                                                                            " OR (GarletorPastelMappings.ExpenseTypeID IS NOT NULL AND G2.ExpenseTypeID=GarletorPastelMappings.ExpenseTypeID)" +
                                                                            " OR (GarletorPastelMappings.LevyID IS NOT NULL AND G2.LevyID=GarletorPastelMappings.LevyID)" +
                                                                            " OR (GarletorPastelMappings.ProductID IS NOT NULL AND G2.ProductID=GarletorPastelMappings.ProductID AND ((GarletorGLCodes.POSRevenueID IS NULL AND G2.POSRevenueID IS NULL) OR (GarletorGLCodes.POSRevenueID IS NOT NULL AND G2.POSRevenueID=GarletorGLCodes.POSRevenueID)))" +
                                                                            " OR (GarletorPastelMappings.Purchase_ProductID IS NOT NULL AND G2.Purchase_ProductID=GarletorPastelMappings.Purchase_ProductID)" +
                                                                        ") " +
                           "WHERE GarletorPastelMappings.CloseID IS NULL";
                }

                PastelMapping Mapping = new PastelMapping();

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sSql, null);
                    DB.SetCommandTimeout(0);

                    using (DbDataReader DR = DB.ExecuteReader())
                    {
                        // Reader ordinals follow the SELECT list order, so reordering either
                        // query's columns means changing these indexes too.
                        while (DR.Read())
                        {
                            Mapping = new PastelMapping();
                            Mapping.Pastel_InternalID = DB.SQLGetId(DR, 0);
                            Mapping.GLAccount = DB.SQLGetString(DR, 1);
                            Mapping.PaymentTypeID = DB.SQLGetId(DR, 2);
                            Mapping.ExpenseTypeID = DB.SQLGetId(DR, 3);
                            Mapping.ProductID = DB.SQLGetId(DR, 4);
                            Mapping.LevyID = DB.SQLGetId(DR, 5);
                            Mapping.InternalGuid = DB.SQLGetGuid(DR, 6);
                            Mapping.Purchase_ProductID = DB.SQLGetId(DR, 7);

                            lData.Add(Mapping);
                        }
                    }

                    // After the query rows, a catch-all "Undefined" entry carrying the venue's
                    // create-item ID and guid is appended. A successful query therefore never
                    // returns an empty list, and line items coded "Undefined" pass the mapping
                    // check in TaxInvoicesNew.
                    Mapping = new PastelMapping();
                    Mapping.Pastel_InternalID = GarletorCache.ActiveVenue.PastelCreateItemID;
                    Mapping.GLAccount = "Undefined";
                    Mapping.InternalGuid = GarletorCache.ActiveVenue.PastelCreateItemGuid;

                    lData.Add(Mapping);
                }
            }
            catch (Exception Ex)
            {
                pMessage = Ex.Message;
                Utils.WriteLog(Ex, Utils.LogType.GarletorHandlerError);
            }

            return lData;
        }
        #endregion

        #region Post
        
        /// <summary>
        /// Wraps the JObject overload and serialises its result with ConvertJsonToString. pAccData
        /// is left unchanged when that overload returns false.
        /// </summary>
        public static bool PostToSummary(Structs.AccountingPostData pData, ref String pAccData, out String pMessage)
        {
            JObject lJson = new JObject(); 
            if(PostToSummary(pData, ref lJson, out pMessage))
            {
                pAccData = ConvertJsonToString(lJson);
                return true;
            }

            return false;
        }

        public static bool PostToSummary(Structs.AccountingPostData pData, ref JObject pAccData, out String pMessage)
        {
            pMessage = String.Empty;

            // An ExportID of zero or below returns true at once, with pAccData untouched and an
            // empty message.
            if(pData.ExportID <= 0)
                return true;


            JArray lArr = new JArray();
            JObject lObj = new JObject();

            try
            {
                // Taxes are gathered in their own try block. A false return from setTaxTypeID
                // becomes an exception, so the catch logs it and clears the flags.
                if(!setTaxTypeID(ref pData, true, ref lArr, ref pMessage))
                    throw new Exception("Could not save taxes" + (String.IsNullOrEmpty(pMessage) ? "" : "\n" + pMessage));

                lObj["Taxes"] = lArr;
            }
            catch(Exception Ex)
            {
                pMessage = Ex.Message;

                mRePost = mIsPost = false;
                Utils.WriteLog(Ex, Utils.LogType.GarletorHandlerError);
                return false;
            }

            try
            {
                pMessage = "";
                // mIsPost is set before any helper runs and stays true after success. In this
                // method only the catch blocks clear it.
                mIsPost = true;

                // Same lookups as CheckIsRepost: an export counts as a repost once its row has a
                // DateExported value.
                switch(pData.ReportAccountingType)
                {
                    case Enums.ReportAccountingType.CloseAndPost:
                        mRePost = Utils.CountRows("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pData.ExportID.ToString()) > 0;
                        break;
                    case Enums.ReportAccountingType.MonthEnd:
                        mRePost = Utils.CountRows("GarletorMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + pData.ExportID.ToString()) > 0;
                        break;
                    case Enums.ReportAccountingType.DayEnd:
                        mRePost = Utils.CountRows("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + pData.ExportID.ToString()) > 0;
                        break;
                }
                    
                List<JObject> lParsedData = new List<JObject>();
                // Debtors are included on every post, repost or not.
                if(!Debtors(pData.ExportID, ref lParsedData, out pMessage))
                    return false;

                lArr = new JArray();
                foreach(var obj in lParsedData)
                    lArr.Add(obj);

                lObj["Debtors"] = lArr;

                // GetMapping overwrites pMessage. Because it appends its fallback entry, an empty
                // list here arises only when its query fails; the message then defaults if
                // GetMapping gave none.
                List<PastelMapping> lMappings = GetMapping(out pMessage);
                if(lMappings == null || lMappings.Count <= 0)
                {
                    if(String.IsNullOrEmpty(pMessage)) pMessage = "Error loading mapping codes";
                    return false;
                }

                JObject lObjClass = new JObject();
                // The tax invoice is one object wrapped in a one-element array. If it has no
                // lines, the object lacks ID and Lines but the post still continues.
                if(!TaxInvoicesNew(pData, lMappings, ref lObjClass, out pMessage, true))
                    return false;

                lArr = new JArray();
                lArr.Add(lObjClass);
                lObj["TaxInvoices"] = lArr;

                lObj["IsRepost"] = mRePost;

                // A repost carries only Taxes, Debtors, TaxInvoices and IsRepost. Payments,
                // supplier data, credit notes and the posting date are added only on a first post.
                if(!mRePost)
                {
                    // The same venue setting also makes TaxInvoicesNew skip IsPayment line items.
                    if(!GarletorCache.ActiveVenue.PastelExcludePayments)
                    {
                        lParsedData = new List<JObject>();
                        if(!PaymentsNew(pData, lMappings, ref lParsedData, out pMessage, true))
                            return false;


                        lArr = new JArray();
                        foreach(var obj in lParsedData)
                            lArr.Add(obj);

                        lObj["Payments"] = lArr;
                    }

                    // Supplier data is skipped only for CloseAndPost with ExportID 1, since IDs of
                    // zero or less have already returned. For example, CloseAndPost 1 skips it,
                    // while MonthEnd 1 or CloseAndPost 2 includes it.
                    if(pData.ExportID > 1 || pData.ReportAccountingType != Enums.ReportAccountingType.CloseAndPost)
                    {
                        lParsedData = new List<JObject>();
                        // ExportID is passed as both range bounds, so only this one export is
                        // read.
                        if(!Suppliers(true, ref lParsedData, pData.ExportID, pData.ExportID, out pMessage, pData.ReportAccountingType))
                            return false;

                        lArr = new JArray();
                        foreach(var obj in lParsedData)
                            lArr.Add(obj);

                        lObj["Suppliers"] = lArr;


                        lParsedData = new List<JObject>();
                        if(!SupplierInvoicesNew(pData, ref lParsedData, out pMessage, true))
                            return false;


                        lArr = new JArray();
                        foreach(var obj in lParsedData)
                            lArr.Add(obj);

                        lObj["SupplierInvoices"] = lArr;


                        lParsedData = new List<JObject>();
                        if(!CreditNotesNew(pData, lMappings, ref lParsedData, out pMessage, true))
                            return false;

                        lArr = new JArray();
                        foreach(var obj in lParsedData)
                            lArr.Add(obj);

                        lObj["CreditNotes"] = lArr;
                    }

                    // For AccountingType_Sage300 no posting date is saved here. Instead, the Taxes
                    // array built by setTaxTypeID is replaced with the one Taxes fills.
                    if(GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                        SavePostingDate(pData.ExportID, pData.ReportAccountingType);
                    else
                    {
                        lArr = new JArray();
                        Taxes(ref lArr, ref pMessage);

                        lObj["Taxes"] = lArr;
                    }
                }
            }
            catch(Exception Ex)
            {
                pMessage = Ex.Message;

                mRePost = mIsPost = false;
                Utils.WriteLog(Ex, Utils.LogType.GarletorHandlerError);
                return false;
            }

            // The caller's object is assigned only after both try blocks succeed, so on any
            // failure it keeps its previous value.
            pAccData = lObj;

            pAccData["SetExportDate"] = false;
            pAccData["ExportID"] = pData.ExportID;
            // The enum is stored as its integer value.
            pAccData["AccountingType"] = (int)pData.ReportAccountingType;

            return true;
        }

        /// <summary>
        /// Returns true once the matching export, month-end or sales-recon row has a DateExported
        /// value, and false for any other accounting type.
        /// </summary>
        public static bool CheckIsRepost(Enums.ReportAccountingType pReportAccountingType, int pExportID)
        {
            switch (pReportAccountingType)
            {
                case Enums.ReportAccountingType.CloseAndPost:
                    return Utils.CountRows("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pExportID.ToString()) > 0;
                case Enums.ReportAccountingType.MonthEnd:
                    return Utils.CountRows("GarletorMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + pExportID.ToString()) > 0;
                case Enums.ReportAccountingType.DayEnd:
                    return Utils.CountRows("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + pExportID.ToString()) > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works in four steps: check that every line item is mapped, filter the items to charge
        /// lines, build one JSON line per item, then optionally post and link the result. pObjClass
        /// is replaced with a new object early, so the caller sees it even when a later step fails.
        /// </summary>
        public static bool TaxInvoicesNew(Structs.AccountingPostData pData, List<PastelMapping> pMappings, ref JObject pObjClass, out String pMessage, bool pDoPost = true)
        {
            pMessage = String.Empty;

            try
            {
                // lID is written into the object as ID only when at least one line is built.
                int lID = getSageID(pData.ExportID, "Post_InvoiceID");

                pObjClass = new JObject();

                pObjClass["InvoiceID"] = pData.ExportID;
                pObjClass["InternalGuid"] = getInternalGuid(pData.ExportID, "Post_InvoiceID");
                pObjClass["DueDate"] = pData.ExportDate;
                pObjClass["Date"] = pObjClass["DueDate"];
                pObjClass["Reference"] = "Post " + pData.ExportID.ToString();
                            
                pObjClass["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                pObjClass["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                pObjClass["Debtor"] = GarletorCache.ActiveVenue.PastelDebtorControlAccount;

                // Every line item not skipped as a payment must match a mapping GLAccount, either
                // exactly or with " (Credit Note)" appended. For example, the code "4000 (Credit
                // Note)" passes if a mapping for "4000" exists. The first unmatched code fails the
                // whole invoice and is named in the message.
                foreach(Structs.AccountingLineItem lLineItem in pData.LineItems)
                {
                    if(lLineItem.IsPayment && GarletorCache.ActiveVenue.PastelExcludePayments)
                        continue;

                    Boolean lMapped = false;
                    foreach(PastelMapping lMap in pMappings)
                    {
                        if(lMap.GLAccount == lLineItem.GLCode || lMap.GLAccount + " (Credit Note)" == lLineItem.GLCode)
                            lMapped = true;
                    }

                    if (!lMapped)
                    {
                        pMessage = "Could not post data, GlAccount (" + lLineItem.GLCode + ") not mapped to accounting system";
                        return false;
                    }
                }

                // Only items that exactly match a mapping with no payment type become lines. That
                // mapping must have no expense type, or one that is not CreditNote, not one of the
                // listed numeric types and not a refund type. Codes ending in " (Credit Note)"
                // pass validation but never match here.
                List<Structs.AccountingLineItem> lData = pData.LineItems.Where(L => pMappings.Any(M => M.GLAccount == L.GLCode && M.PaymentTypeID <= 0 && (M.ExpenseTypeID <= 0 || (M.ExpenseTypeID != (int)Enums.ExpenseTypes.CreditNote && M.ExpenseTypeID != 19 && M.ExpenseTypeID != 17 && M.ExpenseTypeID != 18 && M.ExpenseTypeID != 6 && !GarletorCache.IsRefund(M.ExpenseTypeID))))).ToList();

                JArray lLines = new JArray();
                for(int i = 0; i < lData.Count; i++)
                { 
                    // Allocation items are left out for AccountingType_Sage300.
                    if(GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Sage300 && lData[i].IsAllocation) {
                        continue;
                    }    
                    // The filter above guarantees at least one match. When several mappings share
                    // a GL account, the first one supplies the IDs.
                    List<PastelMapping> lMapping = pMappings.Where(M => M.GLAccount == lData[i].GLCode.ToString()).ToList();
                    if(lMapping == null || lMapping.Count <= 0)
                    {
                        pMessage = "Could not post data, GlAccount not mapped to accounting system";
                        return false;
                    }
                
                    JObject lLine = new JObject();
                    lLine["LineType"] = 1;
                    lLine["Description"] = lData[i].GLDescription;
                    if(String.IsNullOrEmpty(lLine["Description"].ToString()))
                        lLine["Description"] = "Undefined";

                    lLine["Quantity"] = 1;
                    lLine["SelectionId"] = lMapping[0].Pastel_InternalID;
                    lLine["SelectionGuid"] = lMapping[0].InternalGuid;
                
                    // Amounts are rounded to two places with midpoints away from zero: 10.005
                    // becomes 10.01 and -10.005 becomes -10.01. With a quantity of 1, the unit
                    // prices are also the line totals.
                    lLine["UnitPriceInclusive"] = Math.Round(lData[i].Amount, 2, MidpointRounding.AwayFromZero);
                    lLine["Total"] = lLine["UnitPriceInclusive"];

                    lLine["UnitPriceExclusive"] = Math.Round(lData[i].AmountExl, 2, MidpointRounding.AwayFromZero);
                    lLine["Exclusive"] = lLine["UnitPriceExclusive"];

                    lLine["Tax"] = Math.Round(lData[i].TaxAmount, 2, MidpointRounding.AwayFromZero);
                
                    // TaxPerc is sent both as stored and divided by 100. With a decimal value of
                    // 15 the result is 0.15. The undivided value is used for the tax type lookup.
                    lLine["TaxPercentageNonDivided"] = lData[i].TaxPerc;
                    lLine["TaxPercentage"] = lData[i].TaxPerc / 100;
                    lLine["TaxTypeId"] = getTaxTypeID(lData[i].TaxTypeID, Convert.ToDouble(lLine["TaxPercentageNonDivided"]));

                    // The zero-tax test depends on the accounting type. AccountingType_Sage300
                    // uses a tax type code of NONE. The two Pastel types use an unrounded
                    // TaxAmount of exactly zero. Any other type compares the looked-up tax type ID
                    // with PastelZeroTaxItemID.
                    bool lZeroTax = false;
                
                    if (GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Sage300)
                    {
                        lZeroTax = lData[i].TaxTypeCode == ConstantsManager.AccountingTaxType_NONE;
                    }
                    else if (GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Pastel_2023 || (GarletorCache.ActiveVenue.AccountingSystem == ConstantsManager.AccountingType_Pastel))
                    {
                        lZeroTax = (lData[i].TaxAmount == decimal.Zero);
                    }
                    else
                    {
                        lZeroTax = ((int)lLine["TaxTypeId"] == GarletorCache.ActiveVenue.PastelZeroTaxItemID);
                    }

                    // A zero-tax line copies the inclusive price into the exclusive fields and
                    // zeroes the tax. For example, inclusive 115.00 and exclusive 100.00 are both
                    // sent as 115.00 with tax 0.
                    if (lZeroTax)
                    {
                        lLine["UnitPriceExclusive"] = lLine["UnitPriceInclusive"];
                        lLine["Exclusive"] = lLine["UnitPriceExclusive"];

                        lLine["Tax"] = decimal.Zero;
                        lLine["TaxPercentageNonDivided"] = 0.0;
                        lLine["TaxPercentage"] = 0.0;
                        lLine["TaxTypeCode"] = ConstantsManager.AccountingTaxType_NONE;
                    }
                    else
                        lLine["TaxTypeCode"] = lData[i].TaxTypeCode;
                    lLine["ExpenseTypeID"] = lMapping[0].ExpenseTypeID;
                    lLine["PaymentTypeID"] = lMapping[0].PaymentTypeID;
                    lLine["Code"] = lData[i].GLCode;
                    // True only when the mapping has a product ID that IsNonAccommodation does not
                    // flag.
                    lLine["pIsAccom"] = (lMapping[0].ProductID > 0 && !GarletorCache.IsNonAccommodation(lMapping[0].ProductID));
                    lLine["IsCharge"] = true;
                    lLine["TaxID"] = lData[i].TaxID;

                    // This catches both empty codes and items coded "Undefined", which pass
                    // through the fallback mapping from GetMapping.
                    if(String.IsNullOrEmpty(lLine["Code"].ToString()))
                        lLine["Code"] = "Undefined";
                
                    // An "Opening Balance" line with no real code is sent as "Open Bal" and
                    // flagged as the opening balance item.
                    if(lData[i].GLDescription == "Opening Balance" && lLine["Code"].ToString() == "Undefined")  
                {
                    lLine["Code"] = "Open Bal";
                    lLine["OpeningBalanceItem"] = true;
                }

                    lLines.Add(lLine);
                }

                // With no lines, the call succeeds without posting and without adding ID or Lines.
                if(lLines.Count <= 0)
                    return true;
                
                pObjClass["ID"] = lID;
                pObjClass["Lines"] = lLines; 

                string responseString = "";

                // The invoice is sent only when pDoPost is set and the type is not
                // AccountingType_Sage300. Otherwise the built object is returned for the caller's
                // package. On failure the response text becomes the message.
                if(pDoPost && GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                {
                    if(!getWebResponse("TaxInvoice/Save", fixSageQTYBug(pObjClass), ref responseString, (int) pObjClass["InvoiceID"], false))
                    {
                        pMessage = responseString;
                        return false;
                    }

                    // The service reply replaces the request object, so PostToSummary packages the
                    // reply rather than the lines built above.
                    pObjClass = JObject.Parse(responseString);

                    AddLinkStruct lMap = initStruct();
                    lMap.UpdateFieldName = "Pastel_InternalID";
                    lMap.Pastel_InternalID = (int)pObjClass["ID"]; 
                    lMap.Post_InvoiceID = pData.ExportID;                                            
                
                    // If the link cannot be saved the call fails, even though the save request has
                    // already returned success.
                    if(!addLink(lMap))
                    { 
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            catch(Exception Ex)
            {
                // Any exception, including a failed cast of the reply's ID, is logged and turned
                // into false with its message.
                pMessage = Ex.Message;
                Utils.WriteLog(Ex, Utils.LogType.GarletorHandlerError);
                return false;
            }

            return true;
        }
        #endregion
    }
}
