/*
 * Holds a cash-up identifier, a user identifier and the terminal, with no behaviour of its own.
 */
using BelraBex;
using POSSlipBuilder.Unformatted;

namespace POSSlipBuilder.Models
{
    public class CashUpData
    {
        public int CashupID { get; set; }
        public int UserID { get; set; }
        public SdhTerminal PosTerminal { get; set; }
        public CashUpData()
        {
        }
    }
}
