/*
 * Declares the plain data shapes shared by the day-end and accounting export code. These are the
 * GRV invoice record read by the day-end filters, a payment-type constant, the tag and row types
 * for the summary and TrailBalance exports, and a venue property added to a partial class.
 */
using System;
using System.Collections.Generic;

namespace BelraBex.Structs
{
    /// <summary>
    /// grvInvoices matches SupplierName exactly and matches ReconID except under CloseAndPost;
    /// getGRVBalances treats a TaxAmount of zero as the untaxed case.
    /// </summary>
    public struct GRVInvoiceStruct
    {
        public string SupplierName;
        public int ReconID;
        public bool IsGeneralExpense;
        public decimal Amount;
        public decimal TaxAmount;
        public decimal DeliveryCost;
        public decimal DiscountAmount;
    }
}

namespace BelraBex.Enums
{
    public enum PaymentTypes
    {
        /// <summary>
        /// The per-user cash-up leaves payment type 20 out of its takings.
        /// </summary>
        SalesInvoice = 20
    }
}

namespace BelraBex
{
    /// <summary>
    /// The fields mirror the selection arguments of the day-end helpers: GL code, tax percentage
    /// and ID, supplier name, and the expense, deposit, payment and invoiced choices.
    /// </summary>
    public struct TagStruct
    {
        public string GLCode;
        public double TaxPercentage;
        public int TaxID;
        public bool ExcludeOthers;
        public bool IsExpense;
        public bool IsSalesSection;
        public bool IsExpenseSection;
        public bool IsCreditNote;
        public bool IsDeposit;
        public bool IsPayment;
        public bool IsInvoiced;
        public bool IsPaymentMade;
        public string SupplierName;
    }

    /// <summary>
    /// Amounts, percentages and dates are held as strings, so they must be formatted before they
    /// are stored.
    /// </summary>
    public class AccountingSummaryExportRow
    {
        public string Debtor { get; set; }
        public string GLCode { get; set; }
        public string GLDescription { get; set; }
        public string Folio { get; set; }
        public string EffectiveDate { get; set; }
        public string BankDate { get; set; }
        public string CaptureDate { get; set; }
        public string ExclTax { get; set; }
        public string Tax { get; set; }
        public string InclTax { get; set; }
        public string TaxPercentage { get; set; }
        public string TotalCredit { get; set; }
        public bool FontBold { get; set; }
        public TagStruct Tag { get; set; }
    }

    public class AccountingSummaryExportLabel
    {
        public string OpenBalanceLabel { get; set; }
        public string CloseBalanceLabel { get; set; }
        public string CloseDateLabel { get; set; }
        public string CloseNoLabel { get; set; }
    }

    public class AccountingSummaryExportModel
    {
        public AccountingSummaryExportLabel Labels { get; set; }
        public List<AccountingSummaryExportRow> Rows { get; set; }
    }

    /// <summary>
    /// Adds separate debit and credit text columns to the summary row.
    /// </summary>
    public class TrailBalanceRow : AccountingSummaryExportRow
    {
        public string TrailBalanceDR { get; set; }
        public string TrailBalanceCR { get; set; }
    }

    public class TrailBalanceLabel
    {
        public string Date { get; set; }
        public string CloseNumber { get; set; }
    }

    public class TrailBalanceModel
    {
        public TrailBalanceLabel Labels { get; set; }
        public List<TrailBalanceRow> Rows { get; set; }
        public Structs.AccountingExportStruct Reportdata { get; set; }
        public string ErrorMessage { get; set; }
    }

    public partial class SdlVenueInfo
    {
        public string PastelDepositCode { get; set; }
    }
}

// The day-end analysis names these namespaces but uses nothing from them.
namespace BelraBex.Base
{
}

namespace BelraBex.BaseClasses
{
}

namespace BelraBex.Properties
{
}

namespace Structs.Utils
{
}

namespace Structs.Struct
{
}

namespace Enums.Utilities
{
}

namespace DatabaseHandlers.Platys
{
}

namespace jsreport.Client
{
}

namespace jsreport.Types
{
}
