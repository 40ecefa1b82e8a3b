using SBase;
using SdlBase;
using SdlBase.LordaliaWCF.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace WEBHOST.Attributes
{
    public class ReloadCacheActionFilterEvents
    {
        /// <summary>
        /// errors are logged and swallowed here, so a failed cache reset never fails the request
        /// itself.
        /// </summary>
        public static void ReloadCache(HttpRequestMessage pRequest)
        {
            try
            {
                // Reduces amount of times the webhost Queries DB  
                if (!Utils.IsHostedByLordalia())
                {
                    // on a machine where IsLordaliaDevelopmentPC holds, only DEVBOX-PC gets past
                    // this test; the name check ignores case.
                    if (!BelraBex.SdlCache.IsLordaliaDevelopmentPC() || System.Environment.MachineName.ToUpper() == "DEVBOX-PC")
                    {
                        string lPath = pRequest.RequestUri.AbsolutePath;
                        string lMethod = pRequest.Method.Method.ToUpper();
                        // the DB is opened on demand so that DBServer exists before its cache is
                        // reset below.
                        if (!SdlDB.Active)
                        {
                            new SdlBase.SdlDB(ShAppTypes.WEBHOST);
                            SdlDB.Active = true;
                        }

                        // only requests that can change data reset the DB cache; GET requests
                        // leave it.
                        if (lMethod == "POST" || lMethod == "PUT" || lMethod == "DELETE")
                        {

                            // These methods will clear cache by itself
                            List<string> lSelfClearingPaths = new string[]
                            {
                            "/LordaliaServer/web/SaveReservation",
                            "/LordaliaServer/web/SaveReservationTransaction",
                            "/LordaliaServer/web/RemoveReservation",
                            "/LordaliaServer/web/SaveWizardReservation",
                            "/LordaliaServer/web/ReservationExist",
                            "/LordaliaServer/web/SaveInvoice",
                            "/LordaliaServer/web/SaveHTMLDoc",
                            "/LordaliaServer/web/LoadHTMLDocWithVariables",
                            "/LordaliaServer/web/UserExist",
                            "/LordaliaServer/web/SendEmail",
                            "/LordaliaServer/web/SaveContact",
                            "/LordaliaServer/web/SearchContact",
                            "/LordaliaServer/web/ContactSearchSave"
                            }.Select(pPath => pPath.ToLower()).ToList();

                            // both sides are lowercased, so a request path in another case still
                            // counts as self-clearing.
                            if (!lSelfClearingPaths.Contains(lPath.ToLower()))
                            {
                                SdlDB.DBServer.ResetCache();
                            }
                        }
                    }
                }

                // this runs for every request, whatever the host, machine or method.
                BelraBex.SdlCache.ResetAll();
            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx, Utils.LogType.Cache);
            }
        }
    }
}
