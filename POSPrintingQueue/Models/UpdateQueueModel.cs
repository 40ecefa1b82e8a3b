/*
 * Body posted to report whether one queued slip printed and, if not, why.
 */
namespace POSPrintingQueue.Models
{
    public class UpdateQueueModel
    {
        public int QueueID { get; set; }
        public bool Printed { get; set; }
        public string FailureReason { get; set; }
    }
}
