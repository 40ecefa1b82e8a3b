/*
 * Opens the KeyCardSetup form as the application's main window.
 */
using System;
using System.Windows.Forms;
using SuhVingCardInterface;

namespace KeyCardSetupExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new KeyCardSetup());
        }
    }
}
