/*
 * Decides whether a request comes from a trusted origin by matching the authority of its Origin
 * header against a fixed list of allowed host/path prefixes. A missing Origin header, an empty
 * value, an unparsable URI or any exception gives false, and each of these cases is logged. On a
 * machine where SdlCache.IsLordaliaDevelopmentPC is true, the check is skipped and the result is
 * false, unless the machine name is DEVBOX-PC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace WEBHOST.Attributes
{
    public class TrustRequestActionFilterEvents
    {
        public static bool TrustedUserRequest(HttpRequestMessage pRequest)
        {
            try
            {
                if (!BelraBex.SdlCache.IsLordaliaDevelopmentPC() || System.Environment.MachineName.ToUpper() == "DEVBOX-PC")
                {
                    if (pRequest.Headers.Contains("Origin"))
                    {
                        foreach (string lOriginValue in pRequest.Headers.GetValues("Origin"))
                        {
                            SBase.Utils.WriteLog("PATH - " + lOriginValue, SBase.Utils.LogType.Host);
                        }

                        // Every Origin value is logged above, but only the first one decides
                        // trust.
                        string lOrigin = pRequest.Headers.GetValues("Origin").FirstOrDefault();
                        if (string.IsNullOrEmpty(lOrigin))
                        {
                            return false;
                        }

                        List<string> trustedPaths = new string[] {
                    "services.portal.example/LordaliaWEB/",
                    "192.168.0.227/LordaliaWEBDebug/",
                    "192.168.0.227/LordaliaWEBDemo/",
                    "remote.portal.example/LordaliaWEBDebug/",
                    "remote.portal.example/LordaliaWEBDemo/"
                }.Select(path => path.ToLower()).ToList();

                        string lOriginHost = new Uri(lOrigin).Authority.ToLower();
                        // Appending "/" forces a whole-host match, so an origin host of
                        // services.portal.ex does not match services.portal.example/LordaliaWEB/.
                        return trustedPaths.Any(pPath => pPath.StartsWith(lOriginHost + "/"));
                    }

                    SBase.Utils.WriteLog("No Origin", SBase.Utils.LogType.Host);
                }
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog("Failed to Check Trusted URL", SBase.Utils.LogType.Host);
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Host);
            }

            return false;
        }
    }
}
