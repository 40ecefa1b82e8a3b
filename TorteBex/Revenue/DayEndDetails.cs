namespace TorteBex.Revenue
{
    public class DayEndDetails
    {
    }
}

namespace GarletorUtilities
{
}
