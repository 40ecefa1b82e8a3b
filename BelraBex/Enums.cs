/*
 * Activity categories, point of sale valued 1 and debtor management 2.
 */
namespace BelraBex.Enums
{
    public enum ActivityCategory
    {
        POS = 1,
        DebtorManagement = 2
    }
}
