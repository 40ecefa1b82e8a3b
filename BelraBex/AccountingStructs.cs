/*
 * Data shapes for the accounting export: the posted export with its line items, the transactions
 * and balances it is built from, the enums and constants that choose report type and accounting
 * system, and the mapping and link records tied to SdlPastelMappings. Most are structs, so an
 * element read out of a list is a copy and must be written back to change the list.
 */
using System;
using System.Collections.Generic;

namespace BelraBex.Structs
{
    /// <summary>
    /// ExportID is used in each receipt's "Post" reference and as CloseID in mappings; ExportDate
    /// becomes the receipt date.
    /// </summary>
    public struct AccountingPostData
    {
        public int ExportID;
        public DateTime ExportDate;
        public Enums.ReportAccountingType ReportAccountingType;
        public List<AccountingLineItem> LineItems;
    }

    /// <summary>
    /// TaxTypeID and TaxTypeCode start empty and are filled by setTaxTypeID from the tax mappings.
    /// </summary>
    public struct AccountingLineItem
    {
        public string GLCode;
        public string GLDescription;
        public string Debtor;
        public bool IsWriteOff;
        public bool IsRefund;
        public bool IsCreditNote;
        public bool IsPayment;
        public bool IsDepositPayment;
        public bool IsPaymentMade;
        public bool IsAllocation;
        public List<int> CredNoteTransIds;
        /// <summary>
        /// In a close and post, payment lines carry negative amounts, and PaymentsNew flips the
        /// sign.
        /// </summary>
        public decimal Amount;
        public decimal AmountExl;
        public decimal TaxAmount;
        public double TaxPerc;
        public int TaxID;
        public int TaxTypeID;
        public string TaxTypeCode;
        public int ExpenseTypeID;
        public int Pastel_InternalID;
        public Guid InternalGuid;
    }

    public struct AccountingExportStruct
    {
        public List<AccountingTransStruct> Transactions;
        public AccountingBalances Balances;
        public List<GRVInvoiceStruct> GRVInvoices;
    }

    public struct AccountingBalances
    {
        public string Debtor;
        public DateTime CloseDate;
        public decimal OpeningBalance;
        public decimal ClosingBalance;
        public DateTime PrevCloseDate;
    }

    /// <summary>
    /// getBalances treats PaymentTypeID above zero as a payment and anything else as a sale or
    /// expense line.
    /// </summary>
    public struct AccountingTransStruct
    {
        public int TransactionID;
        public int TaxID;
        public int InvoiceID;
        public int ExpenseTypeID;
        public int PaymentTypeID;
        public int LevyID;
        public int ReconID;
        public double TaxPercentage;
        public DateTime ReturnedDate;
        public DateTime EffectiveDate;
        public string GLCode;
        public string GLDescription;
        public bool IsReFund;
        public bool IsReversal;
        public bool ExcludeFromOthers;
        public decimal Amount;
        public decimal TaxAmount;
        public bool AdjustNegativeAmount;
        public bool IsDebtor;
        public int TransferReconID;
    }
}

namespace BelraBex.Enums
{
    /// <summary>
    /// Picks which table SavePostingDate stamps and how Suppliers limits its query; CloseAndPost
    /// also makes getBalances ignore ReconID.
    /// </summary>
    public enum ReportAccountingType
    {
        CloseAndPost,
        MonthEnd,
        DayEnd
    }

    /// <summary>
    /// The values match AccountingType_Pastel and AccountingType_Sage300 in ConstantsManager.
    /// </summary>
    public enum AccountingSystems
    {
        Pastel = 1,
        Sage = 2
    }

    public enum ExpenseTypes
    {
        Discount = 5,
        CreditCardFees = 7,
        Commission = 8,
        Comment = 9,
        Banking = 10,
        CreditNote = 24
    }

    public enum TransactionTypes
    {
        Income
    }
}

namespace BelraBex
{
    // a venue whose AccountingSystem is none of these (0) posts to Sage Business Cloud Accounting through its web API
    public static class ConstantsManager
    {
        public const int AccountingType_Pastel = 1;
        /// <summary>
        /// Every web call in the export is skipped when the venue has this value, so its records
        /// are built but not sent.
        /// </summary>
        public const int AccountingType_Sage300 = 2;
        public const int AccountingType_Pastel_2023 = 3;
        public const string AccountingTaxType_NONE = "NONE";
    }

    /// <summary>
    /// PaymentsNew looks a mapping up by GLAccount and uses Pastel_InternalID and InternalGuid as
    /// the receipt's bank account.
    /// </summary>
    public struct PastelMapping
    {
        public int Pastel_InternalID;
        public Guid InternalGuid;
        public string GLAccount;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public int ProductID;
        public int LevyID;
        public int Purchase_ProductID;
    }

    // the set ids name the local entity; UpdateFieldName names the column that takes the accounting system's id
    public struct AddLinkStruct
    {
        public string UpdateFieldName;
        public int Pastel_InternalID;
        public int Pastel_Supplier_InternalID;
        public Guid InternalGuid;
        public string InternalCode;
        public int Post_InvoiceID;
        public string OrderNumber;
        public int TaxID;
        public int AccountID;
        public int Purchase_ProductID;
        /// <summary>
        /// A CloseID above zero also puts IsDeposit into addLink's key.
        /// </summary>
        public int CloseID;
        public string GLAccount;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public bool IsDeposit;
    }

    /// <summary>
    /// Filter for getBalances: Tax pairs a tax id (Key) with its percentage (Value), and ReconID is
    /// ignored for CloseAndPost.
    /// </summary>
    public struct BalanceStruct
    {
        public List<Structs.AccountingTransStruct> Transactions;
        public string GLCode;
        public bool IsExpenseType;
        public bool ExcludeOthers;
        public bool IsLevies;
        public bool IsDeposit;
        public bool PaymentsMade;
        public bool AllTaxes;
        public bool Invoiced;
        public int ReconID;
        public Enums.ReportAccountingType AccountingType;
        public KeyValuePair<int, double> Tax;
        public DateTime CloseDate;
    }

    public class SupplierItem
    {
        public string OrderNumber;
        public string GLAccount;
        public string GLDescription;
        public double TaxPerc;
        public decimal AmountExcl;
        public decimal Amount;
        public Guid InternalGuid;
        public int Pastel_InternalID;
        public int TaxID;
        public string TaxInternalCode;
    }

    public class BankTransaction
    {
    }
}

// The accounting exports name these namespaces but use nothing from them (an empty namespace of another assembly is not seen).
namespace SPMS2CRS
{
}

namespace DatabaseHandlers.Sql
{
}
