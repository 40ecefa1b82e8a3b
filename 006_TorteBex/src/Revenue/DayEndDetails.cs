namespace TorteBex.Revenue
{
    /// <summary>A day's end figures, for DailyRevenueVSBudget, whose report is not in the code.</summary>
    public class DayEndDetails
    {
    }
}

namespace GarletorUtilities
{
}
