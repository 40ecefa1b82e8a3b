/*
 * Exposes Web API endpoints for a point-of-sale host: processing dockets, payout slips and orders,
 * and serving and updating the slip print queue. Each action hands its input to a static service
 * (Docket, Payout, Order, Transactions or SlipQueue) and returns that service's result directly.
 * Any exception is logged as an error and rethrown, so it still reaches the caller. The
 * class-level ReloadCacheActionFilter runs before every action.
 */
using POSSlipBuilder.Models;
using SBase;
using BelraBex;
using BelraBex.Structs;
using StandalonePOS;
using StandalonePOS.Slips.Models;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Script.Serialization;
using WEBHOST.Attributes;
using StandalonePOS.Slips;

namespace WEBHOST
{
    [ReloadCacheActionFilter]
    public class WEBController : ApiController
    {


        #region POS

        [HttpPost]
        public bool ProcessPOSDocket(DocketModel pData)
        {
            try
            {
                return Docket.Process(pData);
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                // Rethrowing after logging lets Web API turn the failure into an error response.
                // Every action below follows the same log-then-rethrow pattern.
                throw pException;
            }
        }

        [HttpPost]
        public bool ProcessPOSPayoutSlip(List<int> pTransactionsIDs, int pActiveUserID, int pPOSTerminalID)
        {
            try
            {
                return Payout.Process(pTransactionsIDs, pActiveUserID, pPOSTerminalID);
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                throw pException;
            }
        }

        [HttpPost]
        public bool ProcessPOSOrders(POSPrintDetails printDetails)
        {
            try
            {
                // Returns are applied before the order is processed. If DoPOSReturns throws,
                // Order.Process is never reached.
                Transactions.DoPOSReturns(printDetails.ReturnsStruct, printDetails.ActiveUserID, printDetails.PosTerminalID);
                return Order.Process(printDetails);
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                throw pException;
            }
        }

        [HttpPost]
        public List<SlipData> GetPOSSlips(List<string> pInstalledPrinters)
        {
            try
            {
                // The client's installed printer names are passed straight to the queue lookup.
                return SlipQueue.GetSlipsToPrint(pInstalledPrinters);
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                throw pException;
            }
        }

        [HttpGet]
        public List<DocketConstructionData> GetPOSDocketData()
        {
            try
            {
                return SlipQueue.GetFormattedDocketSlipsToPrint();
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                throw pException;
            }
        }


        [HttpPost]
        public bool UpdatePOSPrinterQueue(StandalonePOS.Slips.Models.UpdateQueueModel pData)
        {
            try
            {
                // Wraps the single model in a one-element list to fit the list-based queue update,
                // and returns that update's bool result unchanged.
                return SlipQueue.UpdatePOSPrinterQueue(new List<StandalonePOS.Slips.Models.UpdateQueueModel>() { pData });
            }
            catch (Exception pException)
            {
                Utils.WriteLog(pException, Utils.LogType.Error);
                throw pException;
            }
        }
        #endregion

        /// <summary>
        /// Replaces the literal [null] with [] before deserializing, so a list holding only a null
        /// becomes empty. MaxJsonLength raises the serializer's character limit to 50,000,000. The
        /// result is typed as object, so callers must cast it to T.
        /// </summary>
        private object getClassFromJSon<T>(string JSon)
        {
            JSon = JSon.Replace("[null]", "[]");
            return new JavaScriptSerializer { MaxJsonLength = 50000000 }.Deserialize<T>(JSon);
        }
    }

}
