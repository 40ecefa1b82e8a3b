using System.Collections.Generic;

namespace BelraBex.Structs
{
    public struct TaxInfo
    {
        public int mID;
        public string mName;
        public decimal mPercentage;
    }

    public struct DebtorAgeing
    {
        public int accountID;
        public int reservationID;
        public string debtorName;
        public string comments;
        public decimal balance;
        public decimal current;
        public decimal days7;
        public decimal days30;
        public decimal days60;
        public decimal days90;
        public decimal days120;
    }

    public struct CategoryStoragePrinter
    {
        public int CategoryID { get; set; }
        public bool CombinedPrint { get; set; }
        public string Printer { get; set; }
        public string Printer2 { get; set; }
    }

    public struct POSProductsPerPrinter
    {
        public string mPrinter;
        public string mPrinter2;
        public string mComment;
    }

    // TransactionId -2 is a separator or comment line
    public struct PosTransactionListViewDetails
    {
        public bool IsProcessed { get; set; }
        public string Text { get; set; }
        public int TransactionId { get; set; }
        public int SubItemsCount { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Copies of this struct share one POSComments list, since only the reference is copied.
    /// </summary>
    public struct PosProcessStruct
    {
        public string Comments;
        public string ProcessMessage;
        public int TransactionID;
        public int CategoryID;
        public int Qty;
        public List<string> POSComments;
    }

    public struct POSReturnsStruct
    {
        public int PosTabID { get; set; }
        public string OrigInvCode { get; set; }
        public string OrigInvNumber { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// Being a struct, this is copied on every pass and property read. Scalar changes stay in the
    /// copy, but the lists are shared by all copies.
    /// </summary>
    public struct POSPrintDetails
    {
        public SdhTerminal PosTerminal { get; set; }
        public int PosTerminalID { get; set; }
        public int PosTabId { get; set; }
        public int UserId { get; set; }
        public int ActiveUserID { get; set; }
        public string TableName { get; set; }
        public bool IsVoid { get; set; }
        public string CombinedPrinter { get; set; }
        /// <summary>
        /// PosTransactionListViewDetails is a struct, so an entry must be read, changed and stored
        /// back. Setting a property on list[i] directly does not compile.
        /// </summary>
        public List<PosTransactionListViewDetails> TransactionListViewDetails { get; set; }
        public List<SdhTransaction> Trans { get; set; }
        public bool UsingLocalPrinting { get; set; }
        public bool ProcessWithMessage { get; set; }
        public List<POSProductsPerPrinter> PosProductsPerPrinterList { get; set; }
        public POSReturnsStruct ReturnsStruct { get; set; }
    }

    /// <summary>
    /// A class, unlike the structs above, so a callee's changes are seen by the caller.
    /// </summary>
    public class PosPlateDetails
    {
        public SdhTerminal PosTerminal { get; set; }
        public int PosTabID { get; set; }
        public int ActiveUserID { get; set; }
        public List<SdhTransaction> TransToPlate { get; set; }
        public List<SdhTransaction> AllTrans { get; set; }
    }

    // negative PaymentTypeIDs are "Closed to Account", "Closed to Reservation" and "Float Amount"
    public class UserCashupPayments
    {
        public int PaymentTypeID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
