using System;
using System.Windows.Forms;
using SuReports;

namespace SuReportsExample
{
    /// <summary>Opens the Excel reports form.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new SuhExcelForm());
        }
    }
}
