/*
 * Guards a decorated action: when TrustRequestActionFilterEvents.TrustedUserRequest rejects the
 * request, setting a 401 Unauthorized response stops the pipeline, so the action never runs.
 */
using SBase;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WEBHOST.Attributes
{
    public class TrustRequestActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext pActionContext)
        {
            if (!TrustRequestActionFilterEvents.TrustedUserRequest(pActionContext.Request))
            {
                pActionContext.Response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
        }
    }
}
