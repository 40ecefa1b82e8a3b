/*
 * Holds the inputs for building a docket slip: the terminal and its transactions, tab and table,
 * user, reservation and site identifiers, delivery contact, payment types, venue, totals and
 * balances. It only holds values. The constructor sets a few identifiers and flags, and every
 * other member starts at its language default, so lists and objects stay null until a caller
 * assigns them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using POSSlipBuilder.Unformatted;
using BelraBex;
using BelraBex.Structs;

namespace POSSlipBuilder.Models
{
    public class DocketConstructionData
    {
        /// <summary>
        /// -1 marks no invoice, supervisor or active user, and the three flags start false;
        /// ReservationID, SiteID and SlipQueueID are not set here and start at 0.
        /// </summary>
        public DocketConstructionData()
        {
            InvoiceID = -1;
            TranDetail = false;
            ExcludeResSystem = false;
            SupervisorID = -1;
            ActiveUserID = -1;
            PrintToLocal = false;
        }

        public int SlipQueueID { get; set; }
        public List<SdhTransaction> Transactions { get; set; }
        public SdhTerminal POSTerminal { get; set; }
        public string TableName { get; set; }
        public bool ShowDeleted { get; set; }
        public string UserName { get; set; }
        public string RoomName { get; set; }

        /// <summary>
        /// ReservationID is (-1) if POS
        /// if Res System POS Folio print - ReservationID will hold the RoomID
        /// if Res System Invoice print   - ReservationID will hold the ReservationID else RoomID if POS tab transfer
        /// </summary>
        public int ReservationID { get; set; }
        public long SiteID { get; set; }
        public int InvoiceID { get; set; }
        public bool TranDetail { get; set; }
        public bool ExcludeResSystem { get; set; }
        public int SupervisorID { get; set; }
        public int ActiveUserID { get; set; }
        public bool PrintToLocal { get; set; }
        public SdhPosTab PosTab { get; set; }
        public int PosReturnDetails { get; set; }
        public PosDelivery PosDelivery { get; set; }
        public SdlContact PosDeliveryContact { get; set; }
        public string PosDeliveryContactAddress { get; set; }
        public byte[] ZapperQRCode { get; set; }
        public List<PosTrans> PosTrans { get; set; }
        public TranTotals TranTotals { get; set; }
        public ReturnDetailsStruct ReturnDetails { get; set; }
        public SdlVenueInfo ActiveVenue { get; set; }
        public List<SdlPaymentType> PaymentTypes { get; set; }
        public string DefaultTaxName { get; set; }
        public string Closed_UserName { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        public DateTime Closed_Date { get; set; }
        public string SupervisorName { get; set; }
        public OnlineOrder.OnlineOrderPaymentOption OnlineOrderPaymentOption { get; set; }
        public decimal BalanceDue { get; set; }
        public decimal TotalPay { get; set; }
        public decimal FooterBalDue { get; set; }
        public string AltCurrency { get; set; }
        public int ESDDeviceID { get; set; }
        public string TaxName { get; set; }
    }
}
