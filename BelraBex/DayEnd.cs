/*
 * Filters and totals an accounting export's transactions and GRV invoices for the day-end
 * analysis. Small predicates decide whether a transaction belongs to a recon (its own recon, any
 * reversal, or a transfer into it). Others classify it as a sale, expense, payment, deposit,
 * debtor or refund row. The list helpers combine these tests with exact GL-code and tax-percentage
 * matches, and the getBalances and getGRVBalances overloads sum the selected rows into out
 * parameters. The GarletorAccountingExports part only packs or reorders arguments before
 * forwarding them to other overloads of the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelraBex.Enums;
using BelraBex.Structs;

namespace BelraBex
{
    public partial class DayEndAnalysisClass : GarletorAccountingExports
    {
        static string mSuppliersGLCode = "Suppliers";

        /// <summary>
        /// Two decimal places in the current culture, e.g. 12.5 gives '12.50' and -3 gives '-3.00'.
        /// </summary>
        static string formatStringForDayEnd(decimal pValue)
        {
            return pValue.ToString("0.00");
        }

        static bool isDateMinValue(DateTime pDate)
        {
            return dateIsMinValue(pDate);
        }

        /// <summary>
        /// Sums amount and tax over the GRVs chosen by grvInvoices. With pGeneralExpenses, only
        /// general-expense invoices count. Otherwise only other invoices count, and only those
        /// whose zero-tax state equals pCOSExcl: true picks untaxed invoices and false picks taxed
        /// ones. The conditional operator binds last, so the whole &amp;&amp; test is the else
        /// branch.
        /// </summary>
        static void getGRVBalances(bool pGeneralExpenses, AccountingExportStruct pData, ReportAccountingType pType, int pReconID, bool pCOSExcl, string pSupplierName, out decimal pBalance, out decimal pTaxBalance)
        {
            pBalance = decimal.Zero;
            pTaxBalance = decimal.Zero;
            foreach (GRVInvoiceStruct lGRV in grvInvoices(pSupplierName, pData, pType, pReconID))
            {
                if (pGeneralExpenses ? lGRV.IsGeneralExpense : !lGRV.IsGeneralExpense && (lGRV.TaxAmount == 0) == pCOSExcl)
                {
                    pBalance += lGRV.Amount;
                    pTaxBalance += lGRV.TaxAmount;
                }
            }
        }

        /// <summary>
        /// Adds the delivery costs and/or discounts of the matched GRVs; with both flags false the
        /// result is 0. E.g. delivery costs of 10 and 5 with discounts of 2 and 0 give 17 with both
        /// flags and 15 with delivery only.
        /// </summary>
        static decimal getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            List<GRVInvoiceStruct> lGRVs = grvInvoices(pSupplierName, pData, pType, pReconID);
            return (pDeliveryFee ? lGRVs.Sum(G => G.DeliveryCost) : 0) + (pDiscount ? lGRVs.Sum(G => G.DiscountAmount) : 0);
        }

        static List<GRVInvoiceStruct> grvInvoices(string pSupplierName, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            // A null GRV list counts as empty. CloseAndPost takes invoices of every recon, while
            // other types keep only pReconID. A null or empty supplier name keeps every supplier;
            // otherwise the name must match exactly.
            return (pData.GRVInvoices ?? new List<GRVInvoiceStruct>()).Where(G => (pType == ReportAccountingType.CloseAndPost || G.ReconID == pReconID) &&
                (string.IsNullOrEmpty(pSupplierName) || G.SupplierName == pSupplierName)).ToList();
        }

        static bool inRecon(AccountingTransStruct pTran, int pReconID)
        {
            // Reversals count as part of every recon, not only their own.
            return pTran.ReconID == pReconID || pTran.IsReversal;
        }

        static List<AccountingTransStruct> getProductTransactions(string pGLCode, double pTaxPerc, AccountingExportStruct pData, int pReconID)
        {
            // Selects unreturned sales rows (ReturnedDate still the minimum value), always judged
            // as day-end. The tax percentage is a double compared with ==, so it must equal the
            // stored value exactly.
            return pData.Transactions.Where(T => isSales(T, pReconID, ReportAccountingType.DayEnd) && isDateMinValue(T.ReturnedDate) && T.GLCode == pGLCode && T.TaxPercentage == pTaxPerc).ToList();
        }

        static List<AccountingTransStruct> getLevyTransactions(string pGLCode, double pTaxPerc, AccountingExportStruct pData, int pReconID)
        {
            // Levy rows only: in the recon, neither payment nor expense, and not returned.
            return pData.Transactions.Where(T => inRecon(T, pReconID) && T.PaymentTypeID <= 0 && T.ExpenseTypeID <= 0 && T.LevyID > 0 && isDateMinValue(T.ReturnedDate) &&
                T.GLCode == pGLCode && T.TaxPercentage == pTaxPerc).ToList();
        }

        static List<AccountingTransStruct> getExpenseTransactions(string pGLCode, double pTaxPerc, AccountingExportStruct pData, int pReconID)
        {
            return pData.Transactions.Where(T => isExpense(T, pData, ReportAccountingType.DayEnd, pReconID) && T.GLCode == pGLCode && T.TaxPercentage == pTaxPerc).ToList();
        }

        static List<AccountingTransStruct> getPaymentTransactions(string pGLCode, bool pDeposits, KeyValuePair<int, double> pTax, AccountingExportStruct pData, int pReconID)
        {
            // The tax pair's key must match the tax ID and its value the percentage; CheckPayment
            // then separates deposits from takings.
            return pData.Transactions.Where(T => T.GLCode == pGLCode && T.TaxID == pTax.Key && T.TaxPercentage == pTax.Value &&
                CheckPayment(T, pDeposits, pReconID, pData.Balances.CloseDate, pData.Balances.PrevCloseDate)).ToList();
        }

        static void getBalances(List<AccountingTransStruct> pTransactions, out decimal pBalance, out decimal pTaxBalance, out decimal pCredit, out decimal pDebit)
        {
            // All four outputs start at zero, so an empty list gives zeros. Positive amounts go to
            // credit and the rest, zero included, to debit, which stays negative: amounts 100 and
            // -40 give balance 60, credit 100 and debit -40.
            pBalance = pTaxBalance = pCredit = pDebit = decimal.Zero;
            foreach (AccountingTransStruct lTran in pTransactions)
            {
                pBalance += lTran.Amount;
                pTaxBalance += lTran.TaxAmount;
                if (lTran.Amount > 0)
                {
                    pCredit += lTran.Amount;
                }
                else
                {
                    pDebit += lTran.Amount;
                }
            }
        }

        static void getBalances(string pGLCode, double pTaxPerc, out decimal pBalance, out decimal pTaxBalance, bool pIsExpenseType, bool pExcludeOthers, out decimal pCredit, out decimal pDebit, AccountingExportStruct pData, int pReconID)
        {
            // Non-payment rows of the recon with this GL code and percentage, split by whether
            // they carry an expense type. When pExcludeOthers is true every row is kept; when it
            // is false, rows flagged ExcludeFromOthers are dropped.
            getBalances(pData.Transactions.Where(T => inRecon(T, pReconID) && T.PaymentTypeID <= 0 && T.GLCode == pGLCode && T.TaxPercentage == pTaxPerc &&
                (pIsExpenseType ? T.ExpenseTypeID > 0 : T.ExpenseTypeID <= 0) && (pExcludeOthers || !T.ExcludeFromOthers)).ToList(), out pBalance, out pTaxBalance, out pCredit, out pDebit);
        }

        static bool CheckPayment(AccountingTransStruct pTran, bool pIsDeposit, int pReconID, DateTime pCloseDate, DateTime pPrevCloseDate)
        {
            // A deposit is a payment effective after the close date; one effective on or before it
            // is a taking. At exactly the close date with pIsDeposit false, the comparison is
            // false == false, so the row counts as a taking.
            return pTran.PaymentTypeID > 0 && inRecon(pTran, pReconID) && (pTran.EffectiveDate > pCloseDate) == pIsDeposit;
        }

        static bool TransIsDepositReceived(AccountingTransStruct pTran, int pReconID, DateTime pCloseDate, DateTime pPrevCloseDate)
        {
            return CheckPayment(pTran, true, pReconID, pCloseDate, pPrevCloseDate);
        }

        static bool TransIsDepositApplied(AccountingTransStruct pTran, int pReconID, DateTime pCloseDate, DateTime pPrevCloseDate)
        {
            // A payment from another recon whose effective date lies after the previous close, up
            // to and including this close. ReconID is compared directly, so reversals get no
            // special treatment here.
            return pTran.PaymentTypeID > 0 && pTran.ReconID != pReconID && pTran.EffectiveDate > pPrevCloseDate && pTran.EffectiveDate <= pCloseDate;
        }

        static bool IsFromDepositsLedger(AccountingTransStruct pTran, int pReconID, DateTime pPrevCloseDate, DateTime pCloseDate)
        {
            // Takes the previous close before the close and passes them to TransIsDepositApplied
            // in that method's opposite order; callers must follow this method's own parameter
            // order.
            return pTran.IsDebtor && TransIsDepositApplied(pTran, pReconID, pCloseDate, pPrevCloseDate);
        }

        static bool TransIsDebtor(AccountingTransStruct pTran, bool pIsPayment, int pReconID)
        {
            // Debtor rows of the requested kind, payment or not, that are in the recon, are
            // reversals, or were transferred into it.
            return pTran.IsDebtor && (pTran.PaymentTypeID > 0) == pIsPayment && (inRecon(pTran, pReconID) || pTran.TransferReconID == pReconID);
        }

        static bool transTransfToDebtorsAR(AccountingTransStruct pTran, int pReconID, DateTime pPrevCloseDate, DateTime pCloseDate)
        {
            // True for rows transferred into this recon from a different one.
            return pTran.TransferReconID == pReconID && pTran.ReconID != pReconID;
        }

        static bool transIsSales(AccountingTransStruct pTran)
        {
            // No recon test here: any non-payment, non-expense row that has not been returned.
            return pTran.PaymentTypeID <= 0 && pTran.ExpenseTypeID <= 0 && isDateMinValue(pTran.ReturnedDate);
        }

        static bool isExpenses(AccountingTransStruct pTran)
        {
            return pTran.ExpenseTypeID > 0 && pTran.PaymentTypeID <= 0;
        }

        static bool TransIsInHouse(AccountingTransStruct pTran, int pReconID, DateTime pPrevCloseDate, DateTime pCloseDate)
        {
            // Non-debtor rows of the recon, reversals included.
            return !pTran.IsDebtor && inRecon(pTran, pReconID);
        }

        static bool TransIsRefund(AccountingTransStruct pTran, int pReconID, DateTime pPrevCloseDate, DateTime pCloseDate)
        {
            // A row is a refund by its own flag or by its expense type as judged by
            // GarletorCache.IsRefund, and only when it is also in-house.
            return (pTran.IsReFund || GarletorCache.IsRefund(pTran.ExpenseTypeID)) && TransIsInHouse(pTran, pReconID, pPrevCloseDate, pCloseDate);
        }
    }

    public partial class GarletorAccountingExports
    {
        protected static bool dateIsMinValue(DateTime pDate)
        {
            return isDateMinValue(pDate);
        }

        /// <summary>
        /// Forwards to the isSales overload that takes the accounting type before the recon ID.
        /// </summary>
        protected static bool isSales(AccountingTransStruct pTran, int pReconID, ReportAccountingType pType)
        {
            return isSales(pTran, pType, pReconID);
        }

        protected static bool isExpense(AccountingTransStruct pTran, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            return isExpense(pTran, pType, pReconID);
        }

        /// <summary>
        /// These wrappers pack their arguments and pData's transactions into a BalanceStruct and
        /// call the BalanceStruct overload of the same name; fields they do not set keep their
        /// defaults.
        /// </summary>
        protected static void getSalesBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pBalance, out decimal pTaxBalance, AccountingExportStruct pData, ReportAccountingType pType, int pReconID, bool pIsExpenseType)
        {
            getSalesBalances(new BalanceStruct { Transactions = pData.Transactions, GLCode = pGLCode, Tax = pTax, IsExpenseType = pIsExpenseType, ReconID = pReconID, AccountingType = pType }, out pBalance, out pTaxBalance);
        }

        protected static void getExpenseBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pBalance, out decimal pTaxBalance, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            getExpenseBalances(new BalanceStruct { Transactions = pData.Transactions, GLCode = pGLCode, Tax = pTax, ReconID = pReconID, AccountingType = pType }, out pBalance, out pTaxBalance);
        }

        protected static void getPaymentBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pBalance, out decimal pTaxBalance, bool pPaymentsMade, bool pAllTaxes, bool pInvoiced, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            // The close date is taken from pData.Balances here, as in the deposit overload below.
            getPaymentBalances(new BalanceStruct { Transactions = pData.Transactions, GLCode = pGLCode, Tax = pTax, PaymentsMade = pPaymentsMade, AllTaxes = pAllTaxes, Invoiced = pInvoiced,
                ReconID = pReconID, AccountingType = pType, CloseDate = pData.Balances.CloseDate }, out pBalance, out pTaxBalance);
        }

        protected static void getBalances(string pGLCode, KeyValuePair<int, double> pTax, out decimal pBalance, out decimal pTaxBalance, bool pIsExpenseType, bool pExcludeOthers, bool pIsLevies, AccountingExportStruct pData, ReportAccountingType pType, int pReconID)
        {
            getBalances(new BalanceStruct { Transactions = pData.Transactions, GLCode = pGLCode, Tax = pTax, IsExpenseType = pIsExpenseType, ExcludeOthers = pExcludeOthers, IsLevies = pIsLevies,
                ReconID = pReconID, AccountingType = pType }, out pBalance, out pTaxBalance);
        }

        protected static void getBalances(string pGLCode, AccountingExportStruct pData, ReportAccountingType pType, int pReconID, out decimal pBalance, bool pIsDeposit, bool pAllTaxes)
        {
            getBalances(new BalanceStruct { Transactions = pData.Transactions, GLCode = pGLCode, IsDeposit = pIsDeposit, AllTaxes = pAllTaxes, ReconID = pReconID, AccountingType = pType,
                CloseDate = pData.Balances.CloseDate }, out pBalance);
        }
    }
}
