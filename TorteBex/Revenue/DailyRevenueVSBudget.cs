using System.Collections.Generic;
using DatabaseHandlers;
using GarletorUtilities;

namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        private ClosedXML mExcelView;
        private List<DayEndDetails> mDayEnds; 


    }
}
