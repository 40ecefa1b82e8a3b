/*
 * Data carried for a POS slip. IDocket is a read-only view of the tab, terminal, user, table,
 * room, reservation, site, invoice and supervisor details, and DocketModel is its settable
 * implementation. UpdateQueueModel holds one queue entry's ID, whether it printed, and a failure
 * reason.
 */
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips.Interfaces
{
    public interface IDocket
    {
        int PosTabID { get; }
        int POSTerminalID { get; }
        int ActiveUserID { get; }
        string TableName { get; }
        bool ShowDeleted { get; }
        string RoomName { get; }
        int ReservationID { get; }
        long SiteID { get; }
        int InvoiceID { get; }
        bool TranDetail { get; }
        bool ExcludeResSystem { get; }
        int SupervisorID { get; }
    }
}

namespace StandalonePOS.Slips.Models
{
    public class DocketModel : IDocket
    {
        /// <summary>
        /// The invoice, reservation and supervisor IDs start at -1, while the other numbers start
        /// at 0, so -1 is what an unset one of these three holds.
        /// </summary>
        public DocketModel()
        {
            InvoiceID = -1;
            ReservationID = -1;
            SupervisorID = -1;
        }

        public int PosTabID { get; set; }
        public int POSTerminalID { get; set; }
        public int ActiveUserID { get; set; }
        public string TableName { get; set; }
        public bool ShowDeleted { get; set; }
        public string RoomName { get; set; }
        public int ReservationID { get; set; }
        public long SiteID { get; set; }
        public int InvoiceID { get; set; }
        public bool TranDetail { get; set; }
        public bool ExcludeResSystem { get; set; }
        public int SupervisorID { get; set; }
    }

    public class UpdateQueueModel
    {
        public int QueueID { get; set; }
        public bool Printed { get; set; }
        public string FailureReason { get; set; }
    }
}
