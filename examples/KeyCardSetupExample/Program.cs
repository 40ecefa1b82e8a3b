using System;
using System.Windows.Forms;
using SuhVingCardInterface;

namespace KeyCardSetupExample
{
    /// <summary>Opens the key-card interface dialog on the configured venue's settings.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.Run(new KeyCardSetup());
        }
    }
}
