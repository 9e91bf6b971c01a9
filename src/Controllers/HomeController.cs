/*
 * Serves the MVC pages. Index clears the session's Use entry before rendering, and About and
 * Contact set ViewBag.Message for their views.
 */
using Electroid.Models;
using System;
using System.Web;
using System.Web.Mvc;


namespace Electroid.Controllers
{
    public class HomeController : Controller
    {

        public ActionResult Index()
        {
            // Just to track who logged in
            Session["Use"] = null;
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }
    }
}
