/*
 * Shows SuhExcelForm as the main window on an STA thread.
 */
using System;
using System.Windows.Forms;
using SuReports;

namespace SuReportsExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new SuhExcelForm());
        }
    }
}
