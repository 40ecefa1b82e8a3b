using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Web;

using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SBase;

using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers.Sql;
using System.Data.Common;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Finds the mapped GUID for a GL code and payment or expense type within one export. It
        /// returns Guid.Empty when nothing matches or the query fails. Errors are logged, not
        /// thrown.
        /// </summary>
        static Guid getInternalGUID(string pGLCode, int pPaymentTypeID, int pExportID, bool pIsDeposit, bool pIsPaymentType)
        {
            Guid guidRet = Guid.Empty;
            try
            {
                // Doubles single quotes so the GL code can sit inside a SQL string literal. A null
                // code becomes an empty string.
                string safeGLCode = (pGLCode ?? string.Empty).Replace("'", "''");
                string qry = "SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.CloseID = " + pExportID.ToString();
                qry += " AND (";
                if (pIsPaymentType)
                {
                    // A mapping keyed by this payment type matches by ID. A mapping with no
                    // payment type falls back to matching on the GL account.
                    qry += "(SdlPastelMappings.PaymentTypeID IS NOT NULL AND SdlPastelMappings.PaymentTypeID=" + pPaymentTypeID.ToString() + ")";
                    qry += " OR (SdlPastelMappings.PaymentTypeID IS NULL AND SdlPastelMappings.GLAccount='" + safeGLCode + "')";
                }
                else
                {
                    // When pIsPaymentType is false, pPaymentTypeID is compared against
                    // ExpenseTypeID.
                    qry += "(SdlPastelMappings.ExpenseTypeID IS NOT NULL AND SdlPastelMappings.ExpenseTypeID=" + pPaymentTypeID.ToString() + ")";
                    qry += " OR (SdlPastelMappings.ExpenseTypeID IS NULL AND SdlPastelMappings.GLAccount='" + safeGLCode + "')";
                }

                // The closing parenthesis makes the IsDeposit filter apply to both alternatives of
                // the OR.
                qry += ") AND IsDeposit=" + DatabaseHandler.SQLBoolean(pIsDeposit);

                using (IDatabase dbAccounting = DatabaseHandler.GetDatabaseHandler(""))
                {
                    dbAccounting.CreateCommand(qry, null);
                    using (DbDataReader dv = dbAccounting.ExecuteReader())
                    {
                        if (dv.Read())
                        {
                            guidRet = dbAccounting.SQLGetGuid(dv, 0);
                        }
                    }
                }

            }
            catch (Exception ex){ Utils.WriteLog(ex, Utils.LogType.Error); }
            return guidRet;
        }

        /// <summary>
        /// Pastel looks up by InvoiceID and returns the integer ID. Sage looks up by Post_InvoiceID
        /// and returns the GUID text. Any other system returns empty without querying. A missing
        /// row, an ID of zero or less, or an empty GUID also yields an empty string.
        /// </summary>
        public static string TaxInvoiceNumber(int pInvoiceID, int pAccountingSystem)
        {
            string strRetInvoice = string.Empty;
            try
            {
                string qry = "";
                switch (pAccountingSystem)
                {
                    case (int)Enums.AccountingSystems.Pastel:
                        qry = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.InvoiceID = " + pInvoiceID.ToString();
                        break;
                    case (int)Enums.AccountingSystems.Sage:
                        qry = "SELECT TOP 1 SdlPastelMappings.InternalGuid FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.Post_InvoiceID = " + pInvoiceID.ToString();
                        break;
                    default:
                        return string.Empty;
                }

                using (IDatabase dbAccounting = DatabaseHandler.GetDatabaseHandler(""))
                {
                    dbAccounting.CreateCommand(qry, null);
                    using (DbDataReader dv = dbAccounting.ExecuteReader())
                    {
                        if (dv.Read())
                        {

                            // Must list the same systems as the first switch, since the column
                            // read depends on which query was built.
                            switch (pAccountingSystem)
                            {
                                case (int)Enums.AccountingSystems.Pastel:
                                    int invoiceID = dbAccounting.SQLGetId(dv, 0);
                                    strRetInvoice = invoiceID > 0 ? invoiceID.ToString() : string.Empty;
                                    break;
                                case (int)Enums.AccountingSystems.Sage:
                                    Guid invoiceGuid = dbAccounting.SQLGetGuid(dv, 0);
                                    strRetInvoice = !SdlCache.GuidIsNullOrEmpty(invoiceGuid) ? invoiceGuid.ToString() : string.Empty;
                                    break;
                            }

                        }
                    }
                }


            }
            catch (Exception ex) { Utils.WriteLog(ex, Utils.LogType.Error); }
            return strRetInvoice;
        }

        /// <summary>
        /// Builds one customer-return document whose lines are grouped by tax rate and GL account,
        /// and optionally posts it. Returns false with pMessage set on a failed post or an
        /// exception.
        /// </summary>
        public static bool CreditNotesNew(Structs.AccountingPostData pData, List<PastelMapping> pMappings, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            pMessage = "";
            JObject l_unit = new JObject();
            // The caller's list reference is replaced, not appended to.
            pObjList = new List<JObject>();
            try
            {
                // Only line items that carry credit-note transaction IDs take part.
                List<Structs.AccountingLineItem> creditNotesInitial = pData.LineItems.Where(c => c.CredNoteTransIds != null && c.CredNoteTransIds.Count > 0).ToList();
                List<Structs.AccountingLineItem> creditNotes = new List<Structs.AccountingLineItem>();
                if (!SdlCache.ListIsNullOrEmpty(creditNotesInitial))
                {
                    List<SdhTransaction> CredNoteTrans = new List<SdhTransaction>();

                    for (int i = 0; i < creditNotesInitial.Count; i++)
                    {
                        if (!SdlCache.ListIsNullOrEmpty<int>(creditNotesInitial[i].CredNoteTransIds))
                        {
                            // Builds a comma list for the SQL IN clause, e.g. IDs 12 and 15 give
                            // "12 , 15". The values are ints, so no quoting is needed.
                            string credids = string.Empty;
                            for (int l = 0; l < creditNotesInitial[i].CredNoteTransIds.Count; l++)
                            {
                                if (!string.IsNullOrEmpty(credids)) { credids += " , "; }
                                credids += creditNotesInitial[i].CredNoteTransIds[l];
                            }
                            // Selects the other live transactions on the invoices those
                            // credit-note transactions point to. It excludes the credit-note
                            // transactions themselves and cancelled rows. It keeps products,
                            // levies, and expense types that are not shown as refunds and are not
                            // among the five listed types. The string is a table hint plus WHERE
                            // clause handed to LoadTransactions.
                            string qryTrans = " (NOLOCK) WHERE TransactionID IN " +
                                              "(SELECT TransactionID FROM SxInvoiceTransaction (NOLOCK) WHERE InvoiceID IN " +
                                              "(SELECT CreditNote_InvoiceID FROM SdTransactions (NOLOCK) WHERE TransactionID IN ( "
                                              + credids + " ) AND Cancel_TransactionID IS NULL) AND IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")" +
                                              " AND TransactionID NOT IN ( " + credids + " ) AND Cancel_TransactionID IS NULL" +
                                              " AND ((ProductID IS NOT NULL) OR (LevyID IS NOT NULL) OR " +
                                              "((ExpenseTypeID IS NOT NULL) AND SdTransactions.ExpenseTypeID IN " +
                                              "(SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WHERE SdlExpenseTypes.ShowRefund=" +
                                              DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.ExpenseTypeID<>"
                                              + ((int)Enums.ExpenseTypes.CreditCardFees).ToString() + " AND SdTransactions.ExpenseTypeID<>"
                                              + ((int)Enums.ExpenseTypes.Discount).ToString() + " AND SdTransactions.ExpenseTypeID<>"
                                              + ((int)Enums.ExpenseTypes.Commission).ToString() + " AND SdTransactions.ExpenseTypeID<>"
                                              + ((int)Enums.ExpenseTypes.Comment).ToString() + " AND SdTransactions.ExpenseTypeID<>"
                                              + ((int)Enums.ExpenseTypes.Banking).ToString() + "))";

                            SdhTransaction tran = new SdhTransaction(Enums.TransactionTypes.Income);

                            List<SdhTransaction> tempTrans = tran.LoadTransactions(qryTrans, 0, null);
                            if (!SdlCache.ListIsNullOrEmpty(tempTrans))
                            {
                                for (int t = 0; t < tempTrans.Count; t++)
                                {
                                    // The same invoice can be reached from several line items, so
                                    // transactions are kept unique by TransactionID.
                                    if (!CredNoteTrans.Any(c => c.TransactionID == tempTrans[t].TransactionID))
                                    {
                                        CredNoteTrans.Add(tempTrans[t]);
                                    }
                                }
                            }
                        }
                    }

                    if (!SdlCache.ListIsNullOrEmpty(CredNoteTrans))
                    {
                        // If no line item has a rate of zero or below, a zero-rate item is added
                        // so that zero-tax transactions still get a group. Its TaxID of -1 marks
                        // it as not coming from the export data.
                        if (!creditNotesInitial.Any(c => c.TaxPerc <= 0))
                        {
                            creditNotesInitial.Add(new Structs.AccountingLineItem() { TaxPerc = 0, TaxTypeID = SdlCache.ActiveVenue.PastelZeroTaxItemID, TaxID = -1});
                        }
                        // Each tax rate is processed once. The first line item with that rate
                        // supplies the TaxID, TaxTypeID and TaxTypeCode for every line built at
                        // that rate.
                        List<double> taxPercTotal = new List<double>();
                        for (int k = 0; k < creditNotesInitial.Count; k++)
                        {
                            if (!taxPercTotal.Contains(creditNotesInitial[k].TaxPerc))
                            {
                                taxPercTotal.Add(creditNotesInitial[k].TaxPerc);
                                // Reset for each rate, so one GL account can produce one line per
                                // tax rate but never two at the same rate.
                                List<string> productGLAdded = new List<string>();
                                for (int i = 0; i < CredNoteTrans.Count; i++)
                                {
                                    List<PastelMapping> tmp = null;
                                    // Exact double comparison, so a transaction rate must equal
                                    // the line item rate bit for bit to be grouped.
                                    if (CredNoteTrans[i].Tax1Perc == creditNotesInitial[k].TaxPerc)
                                    {
                                        if (CredNoteTrans[i].ProductID > 0)
                                        {
                                            tmp = pMappings.Where(c => c.ExpenseTypeID == 0 && c.PaymentTypeID == 0 && c.ProductID == CredNoteTrans[i].ProductID).ToList();
                                            if (SdlCache.ListIsNullOrEmpty(tmp) || productGLAdded.Contains(tmp[0].GLAccount)) { continue; }
                                        }
                                        else if (CredNoteTrans[i].LevyID > 0)
                                        {
                                            tmp = pMappings.Where(c => c.ExpenseTypeID == 0 && c.PaymentTypeID == 0 && c.LevyID == CredNoteTrans[i].LevyID).ToList();
                                            if (SdlCache.ListIsNullOrEmpty(tmp) || productGLAdded.Contains(tmp[0].GLAccount)) { continue; }
                                        }
                                        else if (CredNoteTrans[i].ExpenseTypeID > 0)
                                        {
                                            tmp = pMappings.Where(c => c.ExpenseTypeID == CredNoteTrans[i].ExpenseTypeID && c.PaymentTypeID == 0 && c.ProductID == 0 && c.LevyID == 0).ToList();
                                            if (SdlCache.ListIsNullOrEmpty(tmp) || productGLAdded.Contains(tmp[0].GLAccount)) { continue; }
                                        }
                                        else
                                        {
                                            // Transactions with no product, levy or expense type
                                            // produce no line.
                                            continue;
                                        }
                                        productGLAdded.Add(tmp[0].GLAccount);

                                        List<SdhTransaction> products = null;
                                        if (CredNoteTrans[i].ProductID > 0)
                                        {
                                            // Collects every transaction of the same kind and rate
                                            // whose mapping resolves to the same GL account, so
                                            // several products sharing one account become one
                                            // line.
                                            products = CredNoteTrans.Where(c => c.ProductID > 0 && c.Tax1Perc == creditNotesInitial[k].TaxPerc && pMappings.FirstOrDefault(m => m.ExpenseTypeID == 0 && m.PaymentTypeID == 0 && m.ProductID == c.ProductID).GLAccount == tmp[0].GLAccount).ToList();
                                        }
                                        else if (CredNoteTrans[i].LevyID > 0)
                                        {
                                            products = CredNoteTrans.Where(c => c.LevyID > 0 && c.Tax1Perc == creditNotesInitial[k].TaxPerc && pMappings.FirstOrDefault(m => m.ExpenseTypeID == 0 && m.PaymentTypeID == 0 && m.LevyID == c.LevyID).GLAccount == tmp[0].GLAccount).ToList();
                                        }
                                        else if (CredNoteTrans[i].ExpenseTypeID > 0)
                                        {
                                            products = CredNoteTrans.Where(c => c.ExpenseTypeID > 0 && c.Tax1Perc == creditNotesInitial[k].TaxPerc && pMappings.FirstOrDefault(m => m.ExpenseTypeID == c.ExpenseTypeID && m.PaymentTypeID == 0 && m.ProductID == 0 && m.LevyID == 0).GLAccount == tmp[0].GLAccount).ToList();
                                        }

                                        if (!SdlCache.ListIsNullOrEmpty(products))
                                        {
                                            // A default struct, so every field not set below keeps
                                            // its default value.
                                            Structs.AccountingLineItem l_AccItem = default(Structs.AccountingLineItem);
                                            l_AccItem.Amount = 0;
                                            l_AccItem.TaxAmount = 0;
                                            l_AccItem.TaxID = creditNotesInitial[k].TaxID;
                                            l_AccItem.TaxTypeID = creditNotesInitial[k].TaxTypeID;
                                            l_AccItem.TaxTypeCode = creditNotesInitial[k].TaxTypeCode;
                                            l_AccItem.GLCode = tmp[0].GLAccount;
                                            l_AccItem.Pastel_InternalID = tmp[0].Pastel_InternalID;
                                            l_AccItem.InternalGuid = tmp[0].InternalGuid;
                                            l_AccItem.TaxPerc = CredNoteTrans[i].Tax1Perc;
                                            l_AccItem.ExpenseTypeID = tmp[0].ExpenseTypeID;

                                            for (int p = 0; p < products.Count; p++)
                                            {
                                                l_AccItem.TaxAmount += products[p].Tax1;
                                                l_AccItem.Amount += products[p].Amount;
                                            }

                                            // Exclusive is derived from the inclusive sum, e.g.
                                            // Amount 115 with TaxAmount 15 gives 100.
                                            l_AccItem.AmountExl = l_AccItem.Amount - l_AccItem.TaxAmount;

                                            creditNotes.Add(l_AccItem);
                                        }


                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Returns true with an empty pObjList and empty message when the credit
                        // notes lead to no transactions.
                        return true; // do not do anything if there are no transactions
                    }

                    JArray JSONLines = new JArray();
                    JObject l_credITot = new JObject();
                    l_credITot["Date"] = pData.ExportDate;
                    // The due date is always the export date.
                    l_credITot["DueDate"] = l_credITot["Date"];
                    l_credITot["Reference"] = trimName(pData.ExportID.ToString());
                    l_credITot["CustomerId"] = SdlCache.ActiveVenue.PastelGuestControlID;
                    l_credITot["Debtor"] = SdlCache.ActiveVenue.PastelDebtorControlAccount;
                    l_credITot["CustomerGuid"] = SdlCache.ActiveVenue.PastelDebtorControlGuid;
                    l_credITot["ID"] = 0;
                    // Line amounts are sent tax-inclusive.
                    l_credITot["Inclusive"] = true;
                    l_credITot["Lines"] = new JArray();

                    #region for lines
                    for (int i = 0; i < creditNotes.Count; i++)
                    {
                        l_unit = new JObject();

                        l_unit["LineType"] = 1; // detail
                        l_unit["Description"] = creditNotes[i].GLCode;
                        if (string.IsNullOrEmpty(l_unit["Description"].ToString()))
                        {
                            l_unit["Description"] = "Undefined";
                        }
                        l_unit["Quantity"] = 1;

                        int taxid = creditNotes[i].TaxTypeID;

                        l_unit["SelectionId"] = creditNotes[i].Pastel_InternalID;
                        l_unit["SelectionGuid"] = creditNotes[i].InternalGuid;
                        l_unit["UnitPriceInclusive"] = creditNotes[i].Amount;
                        l_unit["Total"] = l_unit["UnitPriceInclusive"];

                        l_unit["UnitPriceExclusive"] = creditNotes[i].AmountExl;
                        l_unit["Exclusive"] = l_unit["UnitPriceExclusive"];

                        l_unit["Tax"] = creditNotes[i].TaxAmount;

                        l_unit["TaxPercentageNonDivided"] = creditNotes[i].TaxPerc;
                        // The API takes the rate as a fraction, e.g. 15 becomes 0.15.
                        l_unit["TaxPercentage"] = Convert.ToDouble(l_unit["TaxPercentageNonDivided"]) / 100;

                        l_unit["TaxTypeId"] = getTaxTypeID(taxid, Convert.ToDouble(l_unit["TaxPercentageNonDivided"]));
                        l_unit["TaxTypeCode"] = creditNotes[i].TaxTypeCode;

                        l_unit["Code"] = creditNotes[i].GLCode;
                        l_unit["ExpenseTypeID"] = creditNotes[i].ExpenseTypeID;
                        // Product and levy mappings have ExpenseTypeID 0, so they match here
                        // through the GL account.
                        var match = pMappings.FirstOrDefault(c => c.ExpenseTypeID == creditNotes[i].ExpenseTypeID && c.PaymentTypeID == 0 && c.GLAccount == creditNotes[i].GLCode);
                        l_unit["pIsAccom"] = match.ProductID > 0 && !SdlCache.IsNonAccommodation(match.ProductID);
                        l_unit["IsCharge"] = true;

                        l_unit["TaxID"] = taxid;

                        // Zero-tax lines send the inclusive amount as exclusive and clear all tax
                        // fields. This depends on what getTaxTypeID returned, not on the rate
                        // alone.
                        if ((int)l_unit["TaxTypeId"] == SdlCache.ActiveVenue.PastelZeroTaxItemID)
                        {
                            l_unit["UnitPriceExclusive"] = l_unit["UnitPriceInclusive"];
                            l_unit["Exclusive"] = l_unit["UnitPriceExclusive"];
                            l_unit["Tax"] = 0m;
                            l_unit["TaxPercentageNonDivided"] = 0d;
                            l_unit["TaxPercentage"] = 0d;
                            l_unit["TaxTypeCode"] = "NONE";
                        }
                        if (string.IsNullOrEmpty(l_unit["Code"].ToString()))
                        {
                            l_unit["Code"] = "Undefined";
                        }
                        JSONLines.Add(l_unit);
                    }
                    l_credITot["Lines"] = JSONLines;
                    pObjList.Add(l_credITot);
                    // With Sage, or when pDoPost is false, nothing is posted but pObjList is still
                    // filled for the caller.
                    if (pDoPost && SdlCache.ActiveVenue.AccountingSystem != (int)Enums.AccountingSystems.Sage)
                    {
                        foreach (JObject tmp in pObjList)
                        {
                            // Objects with no lines are not posted.
                            if (((JArray)tmp["Lines"]).Count > 0)
                            {
                                string objResponse = "";
                                // Stops at the first failed post and returns the response text as
                                // the message.
                                if (!getWebResponse("CustomerReturn/Save", fixSageQTYBug(tmp), ref objResponse, pData.ExportID, false))
                                {
                                    pMessage = objResponse;
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion
                }
                
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }

            return true;
        }
         
        /// <summary>
        /// pFieldName is placed in the SQL as a column name, so it must be a column of
        /// SdlPastelMappings.
        /// </summary>
        private static int getSageID(int pExportID, string pFieldName)
        {
            int iRet = -1;
            try
            {
                using (IDatabase dbAccounting = DatabaseHandler.GetDatabaseHandler(""))
                {

                    string qry = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WHERE SdlPastelMappings." + pFieldName + " = " + pExportID.ToString();
                    dbAccounting.CreateCommand(qry, null);
                    using (DbDataReader dv = dbAccounting.ExecuteReader())
                    {
                        if (dv.Read())
                        {
                            iRet = dbAccounting.SQLGetId(dv, 0);
                        }
                    }
                }
            }
            catch (Exception ex) { Utils.WriteLog(ex, Utils.LogType.Error); }
            // Maps the -1 sentinel for no row or an error, and any negative ID, to 0.
            return iRet < 0 ? 0 : iRet;
        }

    }
            
}
