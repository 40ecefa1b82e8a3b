/*
 * Plain value types for slip building. Boolean flag structs are grouped by slip section and nested
 * under PrintedLinesStruct, and data structs hold a transaction line, return references and
 * transaction totals. Because these are structs, assigning one copies every field, but any list or
 * dictionary inside is copied only as a reference.
 */
using System.Collections.Generic;
using BelraBex;

namespace POSSlipBuilder.Models
{
    public struct BuyerDetailsSectionStruct
    {
        public bool BuyerDetails;
        public bool BuyerRegName;
        public bool BuyerTPIN;
        public bool BuyerLPONumber;
        public bool BuyerTaxAccName;
        public bool BuyerAddress;
    }

    public struct FooterSectionStruct
    {
        public bool Footer;
        public bool GratuityWaiter;
        public bool GratuityKitchen;
        public bool Gratuity;
        public bool Total;
        public bool NameAndSurname;
        public bool GuestName;
        public bool RoomNumber;
        public bool Signature;
        public bool InvoiceMsg;
        public bool ProFormaMsg;
        public bool DeliverySpecialRequirements;
    }

    public struct PosTrans
    {
        /// <summary>
        /// The code does not enforce any relation between Qty, UnitPrice and TotalPrice; each field
        /// is set on its own.
        /// </summary>
        public int Qty;
        public string Name;
        public decimal UnitPrice;
        public decimal TotalPrice;
    }

    public struct PrintedLinesStruct
    {
        public bool Header;
        public bool Columns;
        public bool QRCode;
        public bool ZapperBanner;
        /// <summary>
        /// Nested section structs are copied with the outer struct, so changing a flag on a copy
        /// leaves the original unchanged.
        /// </summary>
        public TotalSectionStruct TotalSection;
        public FooterSectionStruct FooterSection;
        public BuyerDetailsSectionStruct BuyerDetailsSection;
        public ReturnDetailsSectionStruct ReturnDetailsSection;
    }

    public struct ReturnDetailsSectionStruct
    {
        public bool ReturnDetails;
        public bool OrigInvCode;
        public bool OrigInvNumber;
        public bool Reason;
    }

    public struct ReturnDetailsStruct
    {
        public string OrigInvCode;
        public string OrigInvNumber;
        public string Reason;
    }

    public struct TotalSectionStruct
    {
        public bool TotCharges;
        public bool TotGratuity;
        public bool TotDiscount;
        public bool TotInvTax;
        public bool TotIncl;
        public bool TotInvPayOuts;
        public bool TotPayments;
        public bool BalanceDue;
        public bool AmountIncludes;
        /// <summary>
        /// default(TotalSectionStruct) leaves PrintedLevies null, and copies of the struct share
        /// one list, so adding to it through any copy shows in all copies.
        /// </summary>
        public List<int> PrintedLevies;
        public bool Change;
    }

    public struct TranTotals
    {
        public decimal InvChg;
        public decimal Inv;
        public decimal InvTax;
        public decimal InvPay;
        public decimal InvPayOuts;
        public decimal InvChange;
        public decimal Gratuity;
        public decimal Discount;
        /// <summary>
        /// Both collections are null in a default TranTotals and are shared, not duplicated, when
        /// the struct is copied.
        /// </summary>
        public Dictionary<int, decimal> PaymentsDictionary;
        public List<SdhTransaction> SummarisedLevyList;
    }
}
