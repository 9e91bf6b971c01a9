/*
 * Sets up routing once at startup: paths under api/ reach Web API controllers with an optional id,
 * .axd handler paths are skipped, and all others map to MVC controller actions, Home/Index by
 * default.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace Electroid
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config => config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional }));
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
