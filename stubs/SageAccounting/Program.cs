// Stand-in for the web API of Sage Business Cloud Accounting: serves SageAccountingServer at the config's BaseAddress.
using System;
using System.Configuration;
using System.Threading;

namespace SageAccountingStandIn
{
    public static class Program
    {
        public static void Main()
        {
            string lBaseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            using (SageAccountingServer lServer = new SageAccountingServer(lBaseAddress) { Log = Console.Out })
            {
                Console.WriteLine("Accounting stand-in at " + lServer.BaseAddress + "{Service}/Save and {Service}/Get; Ctrl+C stops it");
                ManualResetEvent lStop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, args) => { args.Cancel = true; lStop.Set(); };
                lStop.WaitOne();
            }
        }
    }
}
