using System;
using System.Collections.Generic;

namespace BelraBex.Structs
{
    /// <summary>What an export posts to the accounting system: its summary lines for the export (close and post), month-end or day-end.</summary>
    public partial struct AccountingPostData
    {
        public int ExportID;
        public DateTime ExportDate;
        public Enums.ReportAccountingType ReportAccountingType;
        public List<AccountingLineItem> LineItems;
    }

    /// <summary>A summary line: the total of a GL account at one tax (amounts include tax; AmountExl excludes it).</summary>
    public partial struct AccountingLineItem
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
        /// <summary>The credit-note transactions whose credited invoices the line gives back.</summary>
        public List<int> CredNoteTransIds;
        public decimal Amount;
        public decimal AmountExl;
        public decimal TaxAmount;
        /// <summary>The tax rate in percent (15 for 15%).</summary>
        public double TaxPerc;
        public int TaxID;
        /// <summary>The accounting system's tax type of TaxID.</summary>
        public int TaxTypeID;
        public string TaxTypeCode;
        public int ExpenseTypeID;
        public int Pastel_InternalID;
        public Guid InternalGuid;
    }

    /// <summary>An export's transactions and balances.</summary>
    public struct AccountingExportStruct
    {
        public List<AccountingTransStruct> Transactions;
        public AccountingBalances Balances;
        /// <summary>The goods received (supplier invoices) of the export.</summary>
        public List<GRVInvoiceStruct> GRVInvoices;
    }

    public struct AccountingBalances
    {
        /// <summary>The debtor control account that the lines are booked to.</summary>
        public string Debtor;
        public DateTime CloseDate;
        public decimal OpeningBalance;
        public decimal ClosingBalance;
        /// <summary>The close date of the day end before.</summary>
        public DateTime PrevCloseDate;
    }

    /// <summary>A transaction of an export with its GL account and tax (TaxPercentage in percent).</summary>
    public struct AccountingTransStruct
    {
        public int TransactionID;
        public int TaxID;
        public int InvoiceID;
        public int ExpenseTypeID;
        public int PaymentTypeID;
        public int LevyID;
        /// <summary>The day-end (sales recon) or month-end that the transaction belongs to.</summary>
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
        /// <summary>The reports show the transaction's amounts negated.</summary>
        public bool AdjustNegativeAmount;
        /// <summary>On a debtor's account (AR): charged or paid there, or its folio transferred there.</summary>
        public bool IsDebtor;
        /// <summary>The day end at which its guest folio was transferred to the debtor's account.</summary>
        public int TransferReconID;
    }
}

namespace BelraBex.Enums
{
    public enum ReportAccountingType
    {
        CloseAndPost,
        MonthEnd,
        DayEnd
    }

    /// <summary>The venue's AccountingSystem (see ConstantsManager).</summary>
    public enum AccountingSystems
    {
        Pastel = 1,
        Sage = 2
    }

    /// <summary>Expense types with fixed ids (SdlExpenseTypes).</summary>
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
    /// <summary>The venue's accounting systems and the tax code of zero-rated lines. A venue whose AccountingSystem is none of these (0)
    /// posts to Sage Business Cloud Accounting (formerly Pastel My Business Online) through its web API.</summary>
    public static class ConstantsManager
    {
        public const int AccountingType_Pastel = 1;
        public const int AccountingType_Sage300 = 2;
        public const int AccountingType_Pastel_2023 = 3;
        public const string AccountingTaxType_NONE = "NONE";
    }

    /// <summary>A GL account and the accounting system's item (or account) that it is mapped to.</summary>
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

    /// <summary>A link (SdlPastelMappings row) between a local entity and the accounting system's id: the set ids name the entity,
    /// UpdateFieldName the column that takes the accounting system's id.</summary>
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
        public int CloseID;
        public string GLAccount;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public bool IsDeposit;
    }

    /// <summary>What a summary total is taken over: the transactions of a GL account at a tax, and which of them count.</summary>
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

    /// <summary>A GRV's total of a GL account at a tax rate (TaxPerc in percent), with its mapped item and tax.</summary>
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
namespace Structs
{
}

namespace SPMS2CRS
{
}

namespace DatabaseHandlers.Sql
{
}
