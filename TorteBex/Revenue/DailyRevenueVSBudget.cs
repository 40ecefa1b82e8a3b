/*
 * Holds private state for one part of a partial class: an ExcelView and a DayEndDetails list.
 */
using System.Collections.Generic;
using DatabaseHandlers;
using GarletorUtilities;

namespace TorteBex.Revenue
{
    public partial class DailyRevenueVSBudget
    {
        private ExcelView mExcelView;
        private List<DayEndDetails> mDayEnds; 


    }
}
