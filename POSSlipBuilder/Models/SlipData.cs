/*
 * Carries one finished slip: the target printer name, its text and print options; ProcessOrderSlip
 * treats an empty printer name as a slip for local printing.
 */
namespace POSSlipBuilder.Models
{
    public class SlipData
    {
        public SlipData()
        {
        }

        /// <summary>
        /// Defaults to raw printing, an empty slip name and queue ID -1, whereas the parameterless
        /// constructor leaves PrintRaw false and the strings null.
        /// </summary>
        public SlipData(string pPrinterName, string pSlipText)
        {
            PrinterName = pPrinterName;
            SlipText = pSlipText;
            SlipName = string.Empty;
            PrintRaw = true;
            SlipQueueID = -1;
        }

        public string PrinterName { get; set; }
        public string SlipName { get; set; }
        public string SlipText { get; set; }
        public bool PrintRaw { get; set; }
        public int SlipQueueID { get; set; }

        public override string ToString()
        {
            // Returns the slip text, so a null SlipText throws here.
            return SlipText.ToString();
        }
    }
}
