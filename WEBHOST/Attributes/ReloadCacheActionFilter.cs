/*
 * Before each action of a decorated controller runs, hands the incoming request to
 * ReloadCacheActionFilterEvents.ReloadCache, and the action then continues as usual.
 */
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WEBHOST.Attributes
{
    public class ReloadCacheActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext pActionContext)
        {
            ReloadCacheActionFilterEvents.ReloadCache(pActionContext.Request);
        }
    }
}
