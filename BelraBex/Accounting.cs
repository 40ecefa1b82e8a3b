/*
 * Builds JSON records for an accounting web service from local data, and records in
 * SdlPastelMappings which remote id belongs to each local tax, supplier, item or payment. Tax
 * types, receipts, suppliers and items follow one path: a JObject is built, and unless the venue's
 * AccountingSystem is AccountingType_Sage300 (or posting is off), it is POSTed through
 * getWebResponse, the returned ID is parsed, and initStruct plus addLink store the link. Later
 * queries leave out rows that already have a link, so each record is sent once. Venue settings
 * come from GarletorCache.ActiveVenue, filled by loadAccounting. Failures come back as false, with
 * the reason in the message parameter.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BelraBex.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBase;

namespace BelraBex
{
    public partial class SdlAccountingExports : GarletorAccountingExports
    {
        static bool mRePost;
        static bool mIsPost;

        /// <summary>
        /// Formatting.None gives compact JSON on one line with no indentation.
        /// </summary>
        static string ConvertJsonToString(JObject pJson)
        {
            return pJson.ToString(Formatting.None);
        }

        /// <summary>
        /// For each distinct positive TaxID on the line items that getSageID reports as unmapped,
        /// and only when pSave is set and the venue is not Sage300, a tax type is saved remotely
        /// and linked. Then every taxed line item gets its TaxTypeID and TaxTypeCode from the
        /// mappings, and pTaxes is rebuilt by Taxes.
        /// </summary>
        static bool setTaxTypeID(ref Structs.AccountingPostData pData, bool pSave, ref JArray pTaxes, ref string pMessage)
        {
            foreach (int lTaxID in pData.LineItems.Where(L => L.TaxID > 0).Select(L => L.TaxID).Distinct().ToList())
            {
                if (pSave && GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300 && getSageID(lTaxID, "TaxID") <= 0)
                {
                    TaxInfo lTax = GarletorCache.GetTaxInfo(lTaxID);
                    JObject lTaxType = new JObject();
                    lTaxType["ID"] = 0;
                    lTaxType["Name"] = lTax.mName;
                    lTaxType["Percentage"] = lTax.mPercentage;
                    string lResponse = "";
                    if (!getWebResponse("TaxType/Save", lTaxType, ref lResponse, pData.ExportID, false))
                    {
                        pMessage = lResponse;
                        return false;
                    }
                    AddLinkStruct lLink = initStruct();
                    lLink.UpdateFieldName = "Pastel_InternalID";
                    // JObject.Parse throws on a body that isn't JSON, and there is no catch in
                    // this method, so the exception reaches the caller.
                    lLink.Pastel_InternalID = (int)JObject.Parse(lResponse)["ID"];
                    lLink.TaxID = lTaxID;
                    // The tax name is stored as InternalCode; getInternalCode reads it back as
                    // TaxTypeCode below.
                    lLink.InternalCode = lTax.mName;
                    if (!addLink(lLink))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            // AccountingLineItem is a struct, so a foreach copy can't be changed; each item is
            // copied, edited and written back by index.
            for (int i = 0; i < pData.LineItems.Count; i++)
            {
                Structs.AccountingLineItem lItem = pData.LineItems[i];
                if (lItem.TaxID > 0)
                {
                    // The lookups run after the save loop so that taxes mapped just above are
                    // found; lines with TaxID 0 keep their defaults.
                    lItem.TaxTypeID = getSageID(lItem.TaxID, "TaxID");
                    lItem.TaxTypeCode = getInternalCode(lItem.TaxID, "TaxID");
                    pData.LineItems[i] = lItem;
                }
            }
            return Taxes(ref pTaxes, ref pMessage);
        }

        /// <summary>
        /// Rebuilds pTaxes from scratch with one entry per mapped tax, ordered by TaxID; TaxTypeId
        /// holds the remote id and TaxTypeCode the stored code. The inner join leaves out taxes
        /// with no mapping row and mapping rows whose tax is gone. On an exception pTaxes keeps the
        /// entries added so far, the error is logged, and the result is false.
        /// </summary>
        static bool Taxes(ref JArray pTaxes, ref string pMessage)
        {
            pTaxes = new JArray();
            try
            {
                foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT SdlPastelMappings.TaxID, SdlPastelMappings.Pastel_InternalID, SdlPastelMappings.InternalCode, SdlTaxes.Name, SdlTaxes.Percentage " +
                    "FROM SdlPastelMappings WITH (NOLOCK) INNER JOIN SdlTaxes ON SdlTaxes.TaxID = SdlPastelMappings.TaxID ORDER BY SdlPastelMappings.TaxID")).Rows)
                {
                    JObject lTax = new JObject();
                    lTax["TaxID"] = Utils.SQLObjectGetId(lRow[0]);
                    lTax["TaxTypeId"] = Utils.SQLObjectGetId(lRow[1]);
                    lTax["TaxTypeCode"] = Utils.SQLObjectGetString(lRow[2]);
                    lTax["Name"] = Utils.SQLObjectGetString(lRow[3]);
                    lTax["Percentage"] = Utils.SQLObjectGetDecimal(lRow[4]);
                    pTaxes.Add(lTax);
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Accounting);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always gives a one-element list holding the venue's debtor control customer. When the
        /// venue has no PastelGuestControlID yet and isn't Sage300, the customer is saved first.
        /// The list then holds the service's reply and its ID is kept for later exports. A Sage300
        /// venue without an id gets the local object as it stands.
        /// </summary>
        static bool Debtors(int pExportID, ref List<JObject> pObjList, out string pMessage)
        {
            pMessage = "";
            pObjList = new List<JObject>();
            SdlVenueInfo lVenue = GarletorCache.ActiveVenue;
            JObject lCustomer = new JObject();
            lCustomer["ID"] = lVenue.PastelGuestControlID;
            lCustomer["Name"] = lVenue.PastelDebtorControlAccount;
            lCustomer["CustomerGuid"] = lVenue.PastelDebtorControlGuid;
            if (lVenue.PastelGuestControlID <= 0 && lVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
            {
                string lResponse = "";
                if (!getWebResponse("Customer/Save", lCustomer, ref lResponse, pExportID, false))
                {
                    pMessage = lResponse;
                    return false;
                }
                lCustomer = JObject.Parse(lResponse);
                // The new id goes on the venue object from ActiveVenue and into the SdVenues row,
                // so the next export takes the branch above no longer.
                lVenue.PastelGuestControlID = (int)lCustomer["ID"];
                GarletorCache.ExecuteNonQuery("UPDATE SdVenues SET PastelGuestControlID=" + lVenue.PastelGuestControlID.ToString() + " WHERE VenueID=" + lVenue.VenueID.ToString());
            }
            pObjList.Add(lCustomer);
            return true;
        }

        /// <summary>
        /// Builds one receipt per payment line with a nonzero amount. The mapping is found by
        /// GLCode. PastelMapping is a struct, so with no match FirstOrDefault yields a default
        /// mapping: zero ids and an empty guid.
        /// </summary>
        static bool PaymentsNew(Structs.AccountingPostData pData, List<PastelMapping> pMappings, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            pMessage = "";
            pObjList = new List<JObject>();
            try
            {
                foreach (Structs.AccountingLineItem lItem in pData.LineItems.Where(L => L.IsPayment && L.Amount != 0))
                {
                    PastelMapping lMap = pMappings.FirstOrDefault(M => M.GLAccount == lItem.GLCode);
                    // A mapping with a payment type is treated as a payment type; otherwise its
                    // expense type id is used for the GUID lookup.
                    bool lIsPaymentType = lMap.PaymentTypeID > 0;
                    JObject lReceipt = new JObject();
                    lReceipt["ID"] = 0;
                    lReceipt["InternalGuid"] = getInternalGUID(lItem.GLCode, lIsPaymentType ? lMap.PaymentTypeID : lMap.ExpenseTypeID, pData.ExportID, lItem.IsDepositPayment, lIsPaymentType);
                    lReceipt["Date"] = pData.ExportDate;
                    lReceipt["Reference"] = "Post " + pData.ExportID.ToString();
                    lReceipt["Description"] = lItem.GLDescription;
                    lReceipt["CustomerId"] = GarletorCache.ActiveVenue.PastelGuestControlID;
                    lReceipt["CustomerGuid"] = GarletorCache.ActiveVenue.PastelDebtorControlGuid;
                    lReceipt["BankAccountId"] = lMap.Pastel_InternalID;
                    lReceipt["BankAccountGuid"] = lMap.InternalGuid;
                    // summary payments of a close and post keep the transactions' sign (payments negative)
                    lReceipt["Total"] = Math.Round(pData.ReportAccountingType == Enums.ReportAccountingType.CloseAndPost ? -lItem.Amount : lItem.Amount, 2, MidpointRounding.AwayFromZero);
                    lReceipt["Code"] = lItem.GLCode;
                    lReceipt["PaymentTypeID"] = lMap.PaymentTypeID;
                    lReceipt["ExpenseTypeID"] = lMap.ExpenseTypeID;
                    lReceipt["IsDeposit"] = lItem.IsDepositPayment;
                    lReceipt["IsPaymentMade"] = lItem.IsPaymentMade;
                    // With pDoPost false or a Sage300 venue, the receipt is only built and listed,
                    // with ID 0.
                    if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                    {
                        string lResponse = "";
                        if (!getWebResponse("CustomerReceipt/Save", lReceipt, ref lResponse, pData.ExportID, false))
                        {
                            pMessage = lResponse;
                            return false;
                        }
                        // From here the list holds the service's version of the receipt, not the
                        // one sent.
                        lReceipt = JObject.Parse(lResponse);
                        AddLinkStruct lLink = initStruct();
                        lLink.UpdateFieldName = "Pastel_InternalID";
                        lLink.Pastel_InternalID = (int)lReceipt["ID"];
                        // Setting CloseID makes addLink key the row on CloseID and IsDeposit too,
                        // so deposit and other receipts of one export get separate rows.
                        lLink.CloseID = pData.ExportID;
                        lLink.GLAccount = lItem.GLCode;
                        lLink.PaymentTypeID = lMap.PaymentTypeID;
                        lLink.ExpenseTypeID = lMap.ExpenseTypeID;
                        lLink.IsDeposit = lItem.IsDepositPayment;
                        if (!addLink(lLink))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                    pObjList.Add(lReceipt);
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Accounting);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty list at once when the venue excludes supplier GRVs. Otherwise it lists
        /// each distinct goods-received supplier except the venue's own account and those that
        /// already have a supplier id mapped. When posting, each supplier is saved remotely and
        /// linked by AccountID.
        /// </summary>
        static bool Suppliers(bool pDoPost, ref List<JObject> pObjList, int pFromExportID, int pToExportID, out string pMessage, Enums.ReportAccountingType pType)
        {
            pMessage = "";
            pObjList = new List<JObject>();
            if (GarletorCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                return true;
            }
            try
            {
                string lSql = "SELECT DISTINCT SdlGoodsReceivedHeader.SupplierID, A.Name, A.AccountNumber FROM SdlGoodsReceivedHeader WITH (NOLOCK) INNER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") +
                    " A ON A.AccountID = SdlGoodsReceivedHeader.SupplierID WHERE SdlGoodsReceivedHeader.SupplierID <> " + GarletorCache.ActiveVenue.AccountID.ToString() +
                    " AND SdlGoodsReceivedHeader.SupplierID NOT IN (SELECT AccountID FROM SdlPastelMappings WHERE AccountID IS NOT NULL AND Pastel_Supplier_InternalID IS NOT NULL)";
                // CloseAndPost limits by export id, with both ends included by BETWEEN; DayEnd and
                // MonthEnd take everything received up to the date of recon or month end
                // pToExportID, and pFromExportID is not used.
                switch (pType)
                {
                    case Enums.ReportAccountingType.CloseAndPost:
                        lSql += " AND SdlGoodsReceivedHeader.Pastel_ExportID BETWEEN " + pFromExportID.ToString() + " AND " + pToExportID.ToString();
                        break;
                    case Enums.ReportAccountingType.DayEnd:
                        lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID = " + pToExportID.ToString() + ")";
                        break;
                    case Enums.ReportAccountingType.MonthEnd:
                        lSql += " AND SdlGoodsReceivedHeader.DateTimeReceived <= (SELECT MonthEndDate FROM SdlMonthEnds WHERE MonthEndID = " + pToExportID.ToString() + ")";
                        break;
                }
                foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet(lSql)).Rows)
                {
                    JObject lSupplier = new JObject();
                    lSupplier["ID"] = 0;
                    lSupplier["Name"] = Utils.SQLObjectGetString(lRow[1]);
                    lSupplier["AccountNumber"] = Utils.SQLObjectGetString(lRow[2]);
                    if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                    {
                        string lResponse = "";
                        // Errors are tagged with pToExportID, the last export of the range.
                        if (!getWebResponse("Supplier/Save", lSupplier, ref lResponse, pToExportID, false))
                        {
                            pMessage = lResponse;
                            return false;
                        }
                        lSupplier = JObject.Parse(lResponse);
                        AddLinkStruct lLink = initStruct();
                        // This name makes addLink write the supplier id column rather than
                        // Pastel_InternalID.
                        lLink.UpdateFieldName = "Pastel_Supplier_InternalID";
                        lLink.Pastel_Supplier_InternalID = (int)lSupplier["ID"];
                        lLink.AccountID = Utils.SQLObjectGetId(lRow[0]);
                        if (!addLink(lLink))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                    pObjList.Add(lSupplier);
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Accounting);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends to pItems without clearing it, so the caller must pass a non-null array. It
        /// gives one item per GL account whose purchase products appear on goods-received details
        /// and which has no mapping yet. MIN picks a single description and product id per account.
        /// </summary>
        static bool Products(ref JArray pItems, ref string pMessage, bool pDoPost)
        {
            try
            {
                foreach (DataRow lRow in GarletorCache.GetDataTable(GarletorCache.GetDataSet("SELECT SdlGLCodes.GLAccount, MIN(SdlGLCodes.GLAccountDescription), MIN(SdlGLCodes.Purchase_ProductID) FROM SdlGLCodes WITH (NOLOCK) " +
                    "INNER JOIN SdlGoodsReceivedDetail ON SdlGoodsReceivedDetail.ProductID = SdlGLCodes.Purchase_ProductID " +
                    "WHERE SdlGLCodes.GLAccount NOT IN (SELECT GLAccount FROM SdlPastelMappings WHERE GLAccount IS NOT NULL) GROUP BY SdlGLCodes.GLAccount")).Rows)
                {
                    JObject lItem = new JObject();
                    lItem["ID"] = 0;
                    lItem["Code"] = Utils.SQLObjectGetString(lRow[0]);
                    lItem["Description"] = Utils.SQLObjectGetString(lRow[1]);
                    if (pDoPost && GarletorCache.ActiveVenue.AccountingSystem != ConstantsManager.AccountingType_Sage300)
                    {
                        string lResponse = "";
                        // Export id 0 is passed, as items don't belong to one export.
                        if (!getWebResponse("Item/Save", lItem, ref lResponse, 0, false))
                        {
                            pMessage = lResponse;
                            return false;
                        }
                        lItem = JObject.Parse(lResponse);
                        AddLinkStruct lLink = initStruct();
                        lLink.UpdateFieldName = "Pastel_InternalID";
                        lLink.Pastel_InternalID = (int)lItem["ID"];
                        lLink.Purchase_ProductID = Utils.SQLObjectGetId(lRow[2]);
                        lLink.GLAccount = Utils.SQLObjectGetString(lRow[0]);
                        if (!addLink(lLink))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                    pItems.Add(lItem);
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Accounting);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stamps DateExported with the database server's time on the row matching the export type.
        /// Errors are only logged, so a failed stamp never fails the caller.
        /// </summary>
        static void SavePostingDate(int pExportID, Enums.ReportAccountingType pType)
        {
            try
            {
                switch (pType)
                {
                    case Enums.ReportAccountingType.CloseAndPost:
                        GarletorCache.ExecuteNonQuery("UPDATE SdlAccountingExports SET DateExported=GETDATE() WHERE AccountingExportID=" + pExportID.ToString());
                        break;
                    case Enums.ReportAccountingType.MonthEnd:
                        GarletorCache.ExecuteNonQuery("UPDATE SdlMonthEnds SET DateExported=GETDATE() WHERE MonthEndID=" + pExportID.ToString());
                        break;
                    case Enums.ReportAccountingType.DayEnd:
                        GarletorCache.ExecuteNonQuery("UPDATE SdSalesRecon SET DateExported=GETDATE() WHERE SalesReconID=" + pExportID.ToString());
                        break;
                }
            }
            catch (Exception ex) { Utils.WriteLog(ex, Utils.LogType.Accounting); }
        }

        /// <summary>
        /// Exact compare: (12, 0) gives the venue's PastelZeroTaxItemID, (12, 15) gives 12.
        /// </summary>
        static int getTaxTypeID(int pTaxTypeID, double pTaxPercentage)
        {
            return pTaxPercentage == 0 ? GarletorCache.ActiveVenue.PastelZeroTaxItemID : pTaxTypeID;
        }

        /// <summary>
        /// Gives Guid.Empty when no mapping row exists or the read fails.
        /// </summary>
        private static Guid getInternalGuid(int pID, string pFieldName)
        {
            return readMapping("InternalGuid", pID, pFieldName, (D, R) => D.SQLGetGuid(R, 0), Guid.Empty);
        }

        /// <summary>
        /// Gives an empty string when no mapping row exists or the read fails.
        /// </summary>
        private static string getInternalCode(int pID, string pFieldName)
        {
            return readMapping("InternalCode", pID, pFieldName, (D, R) => D.SQLGetString(R, 0), "");
        }

        /// <summary>
        /// Reads pColumn from the first SdlPastelMappings row whose pFieldName equals pID. TOP 1
        /// has no ORDER BY, so with several matching rows the row chosen is not fixed. Errors are
        /// logged under LogType.Error and pDefault is returned, so a caller can't tell a missing
        /// row from a failed read.
        /// </summary>
        private static T readMapping<T>(string pColumn, int pID, string pFieldName, Func<IDatabase, DbDataReader, T> pRead, T pDefault)
        {
            T lRet = pDefault;
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDb.CreateCommand("SELECT TOP 1 SdlPastelMappings." + pColumn + " FROM SdlPastelMappings WHERE SdlPastelMappings." + pFieldName + " = " + pID.ToString());
                    using (DbDataReader lRdr = lDb.ExecuteReader())
                    {
                        if (lRdr.Read())
                        {
                            lRet = pRead(lDb, lRdr);
                        }
                    }
                }
            }
            catch (Exception ex) { Utils.WriteLog(ex, Utils.LogType.Error); }
            return lRet;
        }

        /// <summary>
        /// On success returns true with the response body in pResponse. On any failure pResponse
        /// gets the error body or the exception message, is logged only when pLogError is set, and
        /// the result is false. Every call in this code passes false, so the text goes into the
        /// caller's message instead.
        /// </summary>
        static bool getWebResponse(string pServiceMethod, JObject pBody, ref string pResponse, int pExportID, bool pLogError = true)
        {
            try
            {
                // The method name is appended right after AccountingURL, so that setting must end
                // with a slash: a base ending in "/api/" with "TaxType/Save" and company 5 gives
                // "/api/TaxType/Save?CompanyId=5".
                HttpWebRequest lRequest = (HttpWebRequest)WebRequest.Create(ConfigurationManager.AppSettings["AccountingURL"] + pServiceMethod + "?CompanyId=" + GarletorCache.ActiveVenue.PastelCompanyID.ToString());
                lRequest.Method = "POST";
                lRequest.ContentType = "application/json";
                byte[] lBody = Encoding.UTF8.GetBytes(pBody.ToString(Formatting.None));
                using (Stream lStream = lRequest.GetRequestStream())
                {
                    lStream.Write(lBody, 0, lBody.Length);
                }
                using (WebResponse lAnswer = lRequest.GetResponse())
                using (StreamReader lReader = new StreamReader(lAnswer.GetResponseStream()))
                {
                    pResponse = lReader.ReadToEnd();
                }
                return true;
            }
            catch (WebException ex)
            {
                // For an HTTP error status the WebException carries the response, whose body is
                // the service's error text; with no response, as on a connection failure, the
                // exception message is used.
                using (WebResponse lAnswer = ex.Response)
                {
                    pResponse = lAnswer == null ? ex.Message : new StreamReader(lAnswer.GetResponseStream()).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                pResponse = ex.Message;
            }
            if (pLogError)
            {
                Utils.WriteLog("Export " + pExportID.ToString() + ", " + pServiceMethod + ": " + pResponse, Utils.LogType.Accounting);
            }
            return false;
        }

        // a line with a negative total goes as quantity -1 with positive prices
        static JObject fixSageQTYBug(JObject pDoc)
        {
            // Works on a deep clone so the caller's document stays unchanged. Each entry of
            // "Lines" must carry Total and both unit prices.
            JObject lDoc = (JObject)pDoc.DeepClone();
            foreach (JObject lLine in (JArray)lDoc["Lines"])
            {
                // A line with Total -50 and UnitPriceInclusive -50 becomes Quantity -1 and
                // UnitPriceInclusive 50; lines with Total 0 or more are left alone.
                if ((decimal)lLine["Total"] < 0)
                {
                    lLine["Quantity"] = -1;
                    lLine["UnitPriceInclusive"] = -(decimal)lLine["UnitPriceInclusive"];
                    lLine["UnitPriceExclusive"] = -(decimal)lLine["UnitPriceExclusive"];
                }
            }
            return lDoc;
        }

        /// <summary>
        /// -1 on every id marks it as not set, since addLink only uses ids above zero as keys;
        /// strings stay null and InternalGuid empty.
        /// </summary>
        static AddLinkStruct initStruct()
        {
            return new AddLinkStruct { UpdateFieldName = "", Pastel_InternalID = -1, Pastel_Supplier_InternalID = -1, Post_InvoiceID = -1, TaxID = -1, AccountID = -1, Purchase_ProductID = -1, CloseID = -1, PaymentTypeID = -1, ExpenseTypeID = -1 };
        }

        /// <summary>
        /// Upserts one SdlPastelMappings row. Each set id, order number or GL account is a key; the
        /// values are the UpdateFieldName column plus InternalGuid and InternalCode when present. A
        /// tax link with TaxID 7, Pastel_InternalID 42 and code 'VAT' runs UPDATE ... SET
        /// Pastel_InternalID=42, InternalCode='VAT' WHERE TaxID=7. When that changes no rows, it
        /// inserts (TaxID, Pastel_InternalID, InternalCode) VALUES (7, 42, 'VAT'). With no keys the
        /// WHERE is empty, the SQL fails, and the method logs it and returns false.
        /// </summary>
        static bool addLink(AddLinkStruct pLink)
        {
            try
            {
                Dictionary<string, string> lKeys = new Dictionary<string, string>();
                if (pLink.Post_InvoiceID > 0) { lKeys["Post_InvoiceID"] = pLink.Post_InvoiceID.ToString(); }
                if (!string.IsNullOrEmpty(pLink.OrderNumber)) { lKeys["OrderNumber"] = sqlString(pLink.OrderNumber); }
                if (pLink.TaxID > 0) { lKeys["TaxID"] = pLink.TaxID.ToString(); }
                if (pLink.AccountID > 0) { lKeys["AccountID"] = pLink.AccountID.ToString(); }
                if (pLink.Purchase_ProductID > 0) { lKeys["Purchase_ProductID"] = pLink.Purchase_ProductID.ToString(); }
                if (pLink.CloseID > 0) { lKeys["CloseID"] = pLink.CloseID.ToString(); lKeys["IsDeposit"] = DatabaseHandler.SQLBoolean(pLink.IsDeposit); }
                if (!string.IsNullOrEmpty(pLink.GLAccount)) { lKeys["GLAccount"] = sqlString(pLink.GLAccount); }
                if (pLink.PaymentTypeID > 0) { lKeys["PaymentTypeID"] = pLink.PaymentTypeID.ToString(); }
                if (pLink.ExpenseTypeID > 0) { lKeys["ExpenseTypeID"] = pLink.ExpenseTypeID.ToString(); }

                Dictionary<string, string> lValues = new Dictionary<string, string>();
                // Only "Pastel_Supplier_InternalID" takes the supplier id; any other column name
                // takes Pastel_InternalID.
                lValues[pLink.UpdateFieldName] = (pLink.UpdateFieldName == "Pastel_Supplier_InternalID" ? pLink.Pastel_Supplier_InternalID : pLink.Pastel_InternalID).ToString();
                if (pLink.InternalGuid != Guid.Empty) { lValues["InternalGuid"] = sqlString(pLink.InternalGuid.ToString()); }
                if (pLink.InternalCode != null) { lValues["InternalCode"] = sqlString(pLink.InternalCode); }

                if (GarletorCache.ExecuteNonQuery("UPDATE SdlPastelMappings SET " + string.Join(", ", lValues.Select(V => V.Key + "=" + V.Value)) +
                    " WHERE " + string.Join(" AND ", lKeys.Select(K => K.Key + "=" + K.Value))) == 0)
                {
                    // For the insert, values are merged into the keys so one column list and one
                    // value list cover both.
                    foreach (KeyValuePair<string, string> lValue in lValues)
                    {
                        lKeys[lValue.Key] = lValue.Value;
                    }
                    GarletorCache.ExecuteNonQuery("INSERT INTO SdlPastelMappings (" + string.Join(", ", lKeys.Keys) + ") VALUES (" + string.Join(", ", lKeys.Values) + ")");
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Accounting);
                return false;
            }
        }

        /// <summary>
        /// Wraps in single quotes and doubles any quote inside: A'B becomes 'A''B'.
        /// </summary>
        static string sqlString(string pValue)
        {
            return "'" + pValue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Trims whitespace, then cuts to at most 100 characters.
        /// </summary>
        static string trimName(string pName)
        {
            string lName = pName.Trim();
            return lName.Length > 100 ? lName.Substring(0, 100) : lName;
        }

        /// <summary>
        /// Returns a fragment starting with " AND ", so it must follow an existing WHERE.
        /// excludeUploaded("TaxID", "T.TaxID") leaves out local rows whose TaxID already has a
        /// mapping with a Pastel_InternalID.
        /// </summary>
        static string excludeUploaded(string pMapColumn, string pLocalColumn)
        {
            return " AND " + pLocalColumn + " NOT IN (SELECT " + pMapColumn + " FROM SdlPastelMappings WHERE " + pMapColumn + " IS NOT NULL AND Pastel_InternalID IS NOT NULL)";
        }
    }

    public partial class GarletorAccountingExports
    {
        /// <summary>
        /// Sums Amount and TaxAmount of non-payment transactions on the GL code whose tax id and
        /// percentage equal the Tax pair. Outside CloseAndPost a transaction counts only when it
        /// has the same ReconID or is a reversal. IsExpenseType picks expense or non-expense lines.
        /// IsLevies keeps levy lines for which isDateMinValue(ReturnedDate) holds. Lines marked
        /// ExcludeFromOthers count only when ExcludeOthers is set.
        /// </summary>
        static void getBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            balance = new decimal();
            taxBalance = new decimal();
            foreach (Structs.AccountingTransStruct lTran in pBalanceStruct.Transactions)
            {
                if ((pBalanceStruct.AccountingType == Enums.ReportAccountingType.CloseAndPost || lTran.ReconID == pBalanceStruct.ReconID || lTran.IsReversal) &&
                    lTran.PaymentTypeID <= 0 && lTran.GLCode == pBalanceStruct.GLCode &&
                    lTran.TaxPercentage == pBalanceStruct.Tax.Value && lTran.TaxID == pBalanceStruct.Tax.Key &&
                    (pBalanceStruct.IsExpenseType ? lTran.ExpenseTypeID > 0 : lTran.ExpenseTypeID <= 0) &&
                    (!pBalanceStruct.IsLevies || (lTran.LevyID > 0 && isDateMinValue(lTran.ReturnedDate))) &&
                    (pBalanceStruct.ExcludeOthers || !lTran.ExcludeFromOthers))
                {
                    balance = balance + lTran.Amount;
                    taxBalance = taxBalance + lTran.TaxAmount;
                }
            }
        }

        /// <summary>
        /// Payment overload: sums payment transactions on the GL code whose EffectiveDate is
        /// strictly after CloseDate; SalesInvoice payments count only when they carry an InvoiceID,
        /// and tax is not considered.
        /// </summary>
        static void getBalances(BalanceStruct pBalanceStruct, out decimal balance)
        {
            balance = new decimal();
            foreach (Structs.AccountingTransStruct lTran in pBalanceStruct.Transactions)
            {
                if ((pBalanceStruct.AccountingType == Enums.ReportAccountingType.CloseAndPost || lTran.ReconID == pBalanceStruct.ReconID || lTran.IsReversal) &&
                    lTran.PaymentTypeID > 0 && lTran.GLCode == pBalanceStruct.GLCode && (lTran.PaymentTypeID != (int)Enums.PaymentTypes.SalesInvoice || lTran.InvoiceID > 0) &&
                    lTran.EffectiveDate > pBalanceStruct.CloseDate)
                {
                    balance = balance + lTran.Amount;
                }
            }
        }
    }

    public partial class GarletorCache
    {
        /// <summary>
        /// Null means not loaded; both lists are passed by ref to cachedList by the lookups below,
        /// and resetAccounting sets them back to null.
        /// </summary>
        private static List<int> mRefundExpenseTypes;
        private static List<int> mAccommodationProducts;

        /// <summary>
        /// Assigning any list clears mActiveVenue.
        /// </summary>
        public static List<SdlVenueInfo> Venues
        {
            set
            {
                mActiveVenue = null;
            }
        }

        private static void resetAccounting()
        {
            mRefundExpenseTypes = null;
            mAccommodationProducts = null;
        }

        /// <summary>
        /// True when the expense type has ShowRefund set.
        /// </summary>
        public static bool IsRefund(int pExpenseTypeID)
        {
            return cachedList(ref mRefundExpenseTypes, "SELECT ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" + DatabaseHandler.SQLBoolean(true), R => Utils.SQLObjectGetId(R[0])).Contains(pExpenseTypeID);
        }

        /// <summary>
        /// Also true for an id that isn't in SdlProducts at all, since only accommodation products
        /// are listed.
        /// </summary>
        public static bool IsNonAccommodation(int pProductID)
        {
            return !cachedList(ref mAccommodationProducts, "SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE IsAccommodation=" + DatabaseHandler.SQLBoolean(true), R => Utils.SQLObjectGetId(R[0])).Contains(pProductID);
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static bool GuidIsNullOrEmpty(Guid pGuid)
        {
            return pGuid == Guid.Empty;
        }

        /// <summary>
        /// Tax inside a tax-inclusive amount: 115 at 15% gives 115*15/115 = 15.00, and 100 at 15%
        /// gives 13.043, rounded to 13.04.
        /// </summary>
        public static decimal CalcTax(decimal pAmount, decimal pTaxPerc)
        {
            return Math.Round(pAmount * pTaxPerc / (100 + pTaxPerc), 2, MidpointRounding.AwayFromZero);
        }
    }

    public partial class SdlVenueInfo
    {
        public int AccountingSystem { get; set; }
        public int AccountID { get; set; }
        public int PastelCompanyID { get; set; }
        public int PastelCreateItemID { get; set; }
        public Guid PastelCreateItemGuid { get; set; }
        public int PastelGuestControlID { get; set; }
        public string PastelDebtorControlAccount { get; set; }
        public Guid PastelDebtorControlGuid { get; set; }
        public bool PastelExcludePayments { get; set; }
        public bool PastelExludeSuppliersGRVs { get; set; }
        public int PastelZeroTaxItemID { get; set; }
        public int PastelSupplierTaxID { get; set; }
        public int PastelDeliveryID { get; set; }
        public Guid PastelDeliveryGuid { get; set; }
        public string PastelDeliveryCode { get; set; }
        public string PastelDeliveryDescription { get; set; }
        public int PastelSupDiscID { get; set; }
        public Guid PastelSupDiscGuid { get; set; }
        public string PastelSupDiscCode { get; set; }
        public string PastelSupDiscDescription { get; set; }

        /// <summary>
        /// Fills the accounting settings of pVenue from its SdVenues row and returns the same
        /// object. The reader ordinals 0 to 20 follow the SELECT column order, so adding or moving
        /// a column means changing both.
        /// </summary>
        private static SdlVenueInfo loadAccounting(SdlVenueInfo pVenue)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT AccountingSystem, AccountID, PastelCompanyID, PastelCreateItemID, PastelCreateItemGuid, PastelGuestControlID, PastelDebtorControlAccount, PastelDebtorControlGuid, " +
                    "PastelExcludePayments, PastelExludeSuppliersGRVs, PastelZeroTaxItemID, PastelSupplierTaxID, PastelDeliveryID, PastelDeliveryGuid, PastelDeliveryCode, PastelDeliveryDescription, " +
                    "PastelSupDiscID, PastelSupDiscGuid, PastelSupDiscCode, PastelSupDiscDescription, PastelDepositCode FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + pVenue.VenueID.ToString());
                using (DbDataReader lRdr = lDb.ExecuteReader())
                {
                    lRdr.Read();
                    pVenue.AccountingSystem = lDb.SQLGetId(lRdr, 0);
                    pVenue.AccountID = lDb.SQLGetId(lRdr, 1);
                    pVenue.PastelCompanyID = lDb.SQLGetId(lRdr, 2);
                    pVenue.PastelCreateItemID = lDb.SQLGetId(lRdr, 3);
                    pVenue.PastelCreateItemGuid = lDb.SQLGetGuid(lRdr, 4);
                    pVenue.PastelGuestControlID = lDb.SQLGetId(lRdr, 5);
                    pVenue.PastelDebtorControlAccount = lDb.SQLGetString(lRdr, 6);
                    pVenue.PastelDebtorControlGuid = lDb.SQLGetGuid(lRdr, 7);
                    pVenue.PastelExcludePayments = lDb.SQLGetBoolean(lRdr, 8);
                    pVenue.PastelExludeSuppliersGRVs = lDb.SQLGetBoolean(lRdr, 9);
                    pVenue.PastelZeroTaxItemID = lDb.SQLGetId(lRdr, 10);
                    pVenue.PastelSupplierTaxID = lDb.SQLGetId(lRdr, 11);
                    pVenue.PastelDeliveryID = lDb.SQLGetId(lRdr, 12);
                    pVenue.PastelDeliveryGuid = lDb.SQLGetGuid(lRdr, 13);
                    pVenue.PastelDeliveryCode = lDb.SQLGetString(lRdr, 14);
                    pVenue.PastelDeliveryDescription = lDb.SQLGetString(lRdr, 15);
                    pVenue.PastelSupDiscID = lDb.SQLGetId(lRdr, 16);
                    pVenue.PastelSupDiscGuid = lDb.SQLGetGuid(lRdr, 17);
                    pVenue.PastelSupDiscCode = lDb.SQLGetString(lRdr, 18);
                    pVenue.PastelSupDiscDescription = lDb.SQLGetString(lRdr, 19);
                    pVenue.PastelDepositCode = lDb.SQLGetString(lRdr, 20);
                }
            }
            return pVenue;
        }
    }

    public partial class SdhTransaction
    {
        public SdhTransaction(Enums.TransactionTypes pTransactionType) : this()
        {
        }

        public double Tax1Perc { get; set; }

        /// <summary>
        /// Tax as a percentage of the exclusive amount: tax 15 on 115 gives 15/100*100 = 15. When
        /// pAmount equals pTax the decimal division by zero throws DivideByZeroException.
        /// </summary>
        public static double calcTaxPercentage(decimal pTax, decimal pAmount)
        {
            return Math.Round(Convert.ToDouble(pTax / (pAmount - pTax) * 100), 2);
        }
    }

    public class SdlDB
    {
        /// <summary>
        /// Adds tax to an exclusive amount: 100 at 15% gives 115.00. The float percentage is
        /// converted to decimal before the math.
        /// </summary>
        public static decimal CalcInclAmounts(decimal pAmount, float pTaxPerc)
        {
            return Math.Round(pAmount * (100 + (decimal)pTaxPerc) / 100, 2, MidpointRounding.AwayFromZero);
        }
    }
}
