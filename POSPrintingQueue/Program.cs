/*
 * A console loop that asks a QueueManager, built from the configured server URL, to print pending
 * slips, then waits the configured number of seconds and repeats until Ctrl+C. A failed pass is
 * written to the console and the loop carries on.
 */
using System;
using System.Configuration;
using System.Threading;
using SdlBase;

namespace POSPrintingQueue
{
    public static class Program
    {
        public static void Main()
        {
            string lServerURL = ConfigurationManager.AppSettings["ServerURL"];
            // PollSeconds is read as seconds and may have a fraction, such as "2.5". Text that is
            // not a number throws before the loop starts.
            TimeSpan lInterval = TimeSpan.FromSeconds(Convert.ToDouble(ConfigurationManager.AppSettings["PollSeconds"]));
            QueueManager lQueue = new QueueManager(lServerURL);
            ManualResetEvent lStop = new ManualResetEvent(false);
            // Cancelling the event keeps the process alive, and setting lStop ends the loop once
            // the current pass has finished.
            Console.CancelKeyPress += (sender, args) => { args.Cancel = true; lStop.Set(); };
            Console.WriteLine("Printing the slips of venue " + SdlCache.ActiveVenueID + " from " + lServerURL + " every " + lInterval.TotalSeconds + " s; Ctrl+C stops it");
            // The first pass runs at once. WaitOne then waits up to the interval and returns true
            // as soon as lStop is set, which ends the loop.
            do
            {
                try
                {
                    // Wait blocks until the pass is done and wraps any failure in an
                    // AggregateException, which is why the message comes from GetBaseException.
                    lQueue.PrintSlips().Wait();
                }
                catch (Exception ex)
                {
                    // QueueManager has logged it
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ex.GetBaseException().Message);
                }
            }
            while (!lStop.WaitOne(lInterval));
        }
    }
}
