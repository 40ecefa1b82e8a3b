using System;
using System.Configuration;
using System.Threading;
using System.Web.Http;
using System.Web.Http.SelfHost;
using SdlBase;
using SdlBase.LordaliaWCF.Enums;

namespace WEBHOST
{
    public static class Program
    {
        public static void Main()
        {
            string lBaseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            using (HttpSelfHostServer lServer = Start(lBaseAddress))
            {
                Console.WriteLine("Lordalia server for " + BelraBex.SdlCache.ActiveVenue.Name + " at " + lBaseAddress + "/web/{action}; Ctrl+C stops it");
                ManualResetEvent lStop = new ManualResetEvent(false);
                // cancelling the Ctrl+C event keeps the process alive so the server is closed in
                // order below.
                Console.CancelKeyPress += (sender, args) => { args.Cancel = true; lStop.Set(); };
                lStop.WaitOne();
                lServer.CloseAsync().Wait();
            }
        }

        public static HttpSelfHostServer Start(string pBaseAddress)
        {
            // SdlDB.Active is set here so ReloadCache does not open a second SdlDB on the first
            // request.
            new SdlDB(ShAppTypes.WEBHOST);
            SdlDB.Active = true;

            HttpSelfHostConfiguration lConfig = new HttpSelfHostConfiguration(pBaseAddress);
            // these fixed POSApp paths reach WEB actions under other names; the last route takes
            // the action from the URL, as in web/ProcessPOSDocket.
            lConfig.Routes.MapHttpRoute("GetSlips", "POSApp/Slips/GetSlips", new { controller = "WEB", action = "GetPOSSlips" });
            lConfig.Routes.MapHttpRoute("GetDocketData", "POSApp/Slips/GetDocketData", new { controller = "WEB", action = "GetPOSDocketData" });
            lConfig.Routes.MapHttpRoute("UpdatePrinterQueue", "POSApp/Slips/UpdatePrinterQueue", new { controller = "WEB", action = "UpdatePOSPrinterQueue" });
            lConfig.Routes.MapHttpRoute("Web", "web/{action}", new { controller = "WEB" });
            // the self-host's default (100 a CPU) leaves Mono's HTTP listener starved of threads after about two minutes
            lConfig.MaxConcurrentRequests = 4;

            HttpSelfHostServer lServer = new HttpSelfHostServer(lConfig);
            try
            {
                lServer.OpenAsync().Wait();
            }
            catch (AggregateException)
            {
                // Mono's channel listener can lose a race on its first accept and fault the open: close it and open once more
                lServer.CloseAsync().Wait();
                // the second open is not guarded, so a second failure leaves Start with an
                // AggregateException.
                lServer = new HttpSelfHostServer(lConfig);
                lServer.OpenAsync().Wait();
            }
            return lServer;
        }
    }
}
