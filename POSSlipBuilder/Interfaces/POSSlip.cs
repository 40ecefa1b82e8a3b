/*
 * Declares a slip contract with two parameterless void operations: print and get.
 */
namespace POSSlipBuilder.Interfaces
{
    public interface POSSlip
    {
        void PrintSlip();
        void GetSlip();
    }
}
