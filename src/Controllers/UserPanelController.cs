/*
 * Serves the signed-in user's panel: pages for rooms, devices, device bills and the profile, plus
 * chart data on energy use per room and per appliance. Every action first checks Session["Use"],
 * which holds the logged-in User object, and redirects to the home index when it is missing. The
 * profile and rooms actions also require that user's Id to match the requested id. Each action
 * opens its own Database1Entities1 context and reads with LINQ to Entities. The result goes to a
 * view, to a JSON response or to a chart rendered as PNG bytes. The analysis actions sum
 * DeviceBill.UnitsConsumed per room or per appliance and truncate the totals to int.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using System.Security.Claims;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;


namespace Electroid.Controllers
{
    public class UserPanelController : Controller
    {
        /// <summary>
        /// Lists the rooms of the house this user belongs to; the model is null if the room query
        /// throws, so the view can receive a null list as well as an empty one.
        /// </summary>
        public ActionResult roomsView(int id)
        {
            // Passes only when a session user exists and its Id equals the route id; a missing
            // session or a different id both redirect.
            if (Session["Use"] == null || ((User)Session["Use"]).Id != id)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            // First throws when no user has this id; the call sits outside the try, so that
            // exception is not turned into a null model.
            User obj= db.Users.First(x => x.Id == id);
            ViewBag.searchedUser = obj;
            List<Room> rooms = new List<Room>();
          
            try
            {
                // Rooms are matched by the user's HouseId, so every user of the same house gets
                // the same list.
                rooms = db.Rooms.Where(y => y.HouseId == obj.HouseId).ToList();
                
            }
            catch
            {
                rooms = null;
            }
            return View(rooms);
        }

        /// <summary>
        /// Shows the devices of one room, with the room itself placed in ViewBag.searchedRoom.
        /// </summary>
        public ActionResult devicesView(int id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            Room r = new Room();
            List<Device> device = new List<Device>();
            try
            {
                // If no room has this id, First throws, searchedRoom stays unset and the model
                // becomes null.
                r = db.Rooms.First(x => x.Id == id);
                ViewBag.searchedRoom = r;
                device = db.Devices.Where(y => y.RoomId == id).ToList();
            }
            catch
            {
                device = null;
            }
            return View(device);
        }

        /// <summary>
        /// Shows one device, its appliance and every DeviceBill row recorded for that device.
        /// </summary>
        public ActionResult deviceInfo(int Id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            Device d = new Device();
            Appliance a = new Appliance();
            List<DeviceBill> obj = new List<DeviceBill>();
            try
            {
                 // The steps run in order, so a failure at the appliance lookup leaves
                 // searchedDevice set but searchedAppliance unset, with a null model.
                 d = db.Devices.First(x => x.Id == Id);
                 ViewBag.searchedDevice = d;
                 a = db.Appliances.First(x => x.Id == d.ApplianceId);
                ViewBag.searchedAppliance = a;
                 obj = db.DeviceBills.Where(y => y.DeviceId == Id).ToList();
            }
            catch
            {
                obj = null;
            }
            
            
            return View(obj);

        }

        public ActionResult viewProfile(int id)
        {
            if (Session["Use"] == null || ((User)Session["Use"]).Id != id)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            return View(db.Users.First(x => x.Id == id));
        }

        /// <summary>
        /// Loads the same user as viewProfile, for the edit form that posts to saveUpdatedUserInfo.
        /// </summary>
        public ActionResult updateUserInfo(int id)
        {
            if (Session["Use"] == null || ((User)Session["Use"]).Id != id)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            return View(db.Users.First(x => x.Id == id)); 
        }

        /// <summary>
        /// The posted obj supplies only the Id; TryUpdateModel copies the request values onto the
        /// entity freshly loaded from the database, and afterwards the profile page is shown.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedUserInfo(User obj)
        {
            if (Session["Use"] == null || ((User)Session["Use"]).Id != obj.Id)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            // Only the fields of the user's own form change; type and house stay as the master admin set them.
            TryUpdateModel(db.Users.First(x => x.Id == obj.Id), new[] { "Name", "Password", "Status", "Age", "Gender" });
            db.SaveChanges();
            return RedirectToAction("viewProfile", new { id = obj.Id });
        }

        public ActionResult logout()
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            // Clearing this entry is what signs the user out; every action here treats a null
            // Session["Use"] as not signed in.
            Session["Use"] = null;
            return RedirectToAction("../Home");
        }

        public ActionResult roomGraph()
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            return View();
        }

        /// <summary>
        /// Renders a pie chart of units per room for house id as a PNG file; pieChart computes the
        /// same totals and returns them as JSON.
        /// </summary>
        public ActionResult roomAnalysis(int id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            List<Room> rooms = db.Rooms.Where(x => x.HouseId == id).ToList();
            List<string> roomname = new List<string>();
            for (var i = 0; i < rooms.Count; i++)
            {
                // adding each room name in list
                roomname.Add(rooms[i].RoomName);
            }

            List<DeviceBill> obj = new List<DeviceBill>();
            List<double> units = new List<double>();
            int total = 0;
            // Builds units in the same order as roomname, so index k in both lists refers to the
            // same room.
            for (var i = 0; i < rooms.Count; i++)
            {
                // The id is copied to a local so the query compares against a plain int instead of
                // an indexer into the rooms list.
                int roomId = rooms[i].Id;
                try
                {
                    obj = db.DeviceBills.Where(y => y.Device.RoomId == roomId).ToList();
                    // Bills are summed in memory after ToList; an empty list sums to 0, and the
                    // cast truncates, e.g. 12.7 + 3.6 = 16.3 becomes 16.
                    total = (int)obj.Sum(y => y.UnitsConsumed);
                }
                catch (Exception e)
                {

                }
                // A room whose query threw still gets an entry here, holding 0, which keeps units
                // aligned with roomname.
                units.Add(total);
                // The reset stops the next room from inheriting this total if its own query fails.
                total = 0;
            }
            List<UserRoomData> userroomdata = new List<UserRoomData>();
            UserRoomData roomData = new UserRoomData();
            for (var k = 0; k < roomname.Count; k++)
            {
                roomData.RoomName = roomname[k];
                roomData.Units = (int)units[k];
                userroomdata.Add(roomData);
                roomData = new UserRoomData();
            }
            // Slice labels come from roomname and slice sizes from units; the chart is encoded as
            // PNG bytes.
            var pieRoomData = new System.Web.Helpers.Chart(width: 1000, height: 400, theme: null, themePath: null)
           .AddTitle(text: "Rooms Consumption")
           .AddLegend("Analysis", "Analysis")
           .AddSeries(name: "", chartType: "pie", chartArea: null, axisLabel: null, legend: null, markerStep: 1, xValue: roomname, xField: null, yValues: units, yFields: null
           )
           .GetBytes("png");
            
            return File(pieRoomData, "image/bytes");

        }

        /// <summary>
        /// Returns the per-room totals for house id as a JSON array of UserRoomData, allowed over
        /// GET.
        /// </summary>
        public ActionResult pieChart(int id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            List<Room> rooms = db.Rooms.Where(x => x.HouseId == id).ToList();
            List<string> roomname = new List<string>();
            for (var i = 0; i < rooms.Count; i++)
            {
                // adding each room name in list
                roomname.Add(rooms[i].RoomName);
            }

            List<DeviceBill> obj = new List<DeviceBill>();
            List<double> units = new List<double>();
            int total = 0;
            for (var i = 0; i < rooms.Count; i++)
            {
                int roomId = rooms[i].Id;
                try
                {
                    obj = db.DeviceBills.Where(y => y.Device.RoomId == roomId).ToList();
                    total = (int)obj.Sum(y => y.UnitsConsumed);
                }
                catch (Exception e)
                {

                }
                units.Add(total);
                total = 0;
            }
            List<UserRoomData> userroomdata = new List<UserRoomData>();
            UserRoomData roomData = new UserRoomData();
            for (var k = 0; k < roomname.Count; k++)
            {
                roomData.RoomName = roomname[k];
                roomData.Units = (int)units[k];
                userroomdata.Add(roomData);
                // A fresh object after each Add keeps the entries distinct; reusing one instance
                // would leave every entry pointing at the last room's values.
                roomData = new UserRoomData();
            }
            return Json(userroomdata, JsonRequestBehavior.AllowGet);
        }

        public ActionResult devicesGraph()
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            return View();
        }

        /// <summary>
        /// Renders a column chart of units consumed per appliance across all rooms of house id, as
        /// PNG bytes.
        /// </summary>
        public ActionResult devicesAnalysis(int id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            List<Appliance> app = new List<Appliance>();
            // After Distinct, each appliance used by at least one device in the house appears
            // once, however many devices use it.
            app = db.Devices.Where(x => x.Room.HouseId == id).Select(x => x.Appliance).Distinct().ToList();
            List<string> appname = new List<string>();
            for (var i = 0; i < app.Count; i++)
            {
                appname.Add(app[i].Name);
            }

            List<int> unit = new List<int>();
            for (var i = 0; i < app.Count; i++)
            {
                int h = app[i].Id;
                // Bills are filtered by appliance and by house, so the same appliance in other
                // houses is not counted. The in-memory Sum gives 0 when there are no bills. Unlike
                // the room actions there is no try, so a query failure leaves the action.
                unit.Add((int)db.DeviceBills.Where(y => y.Device.ApplianceId == h && y.Device.Room.HouseId == id).ToList().Sum(y => y.UnitsConsumed));
            }
            var houseDevicesData = new System.Web.Helpers.Chart(width: 1000, height: 500, theme: null, themePath: null)
           .AddTitle(text: "Overall Devices Consumption")
           .AddLegend("Analysis", "Analysis")
           .AddSeries(name: "Units Consumed by each Appliance", chartType: "Column", chartArea: null, axisLabel: null, legend: null, markerStep: 1, xValue: appname, xField: null, yValues: unit, yFields: null
           )
           .GetBytes("png");
            
               return File(houseDevicesData, "image/bytes");
     
        }
        /// <summary>
        /// Returns the same per-appliance totals as devicesAnalysis as JSON objects with
        /// applianceName and deviceBill, in the order the appliances came back.
        /// </summary>
        public ActionResult columnChart(int id)
        {
            if (Session["Use"] == null)
            {
                return RedirectToAction("../Home/Index");

            }
            Database1Entities1 db = new Database1Entities1();
            List<Appliance> app = new List<Appliance>();
            app = db.Devices.Where(x => x.Room.HouseId == id).Select(x => x.Appliance).Distinct().ToList();
            List<string> appname = new List<string>();
            for (var i = 0; i < app.Count; i++)
            {
                appname.Add(app[i].Name);
            }

            List<int> unit = new List<int>();
            for (var i = 0; i < app.Count; i++)
            {
                int h = app[i].Id;
                unit.Add((int)db.DeviceBills.Where(y => y.Device.ApplianceId == h && y.Device.Room.HouseId == id).ToList().Sum(y => y.UnitsConsumed));
            }
            List<UserDevicesData> devicedata = new List<UserDevicesData>();
            UserDevicesData obj = new UserDevicesData();
            for (var k = 0; k < appname.Count; k++)
            {
                obj.applianceName = appname [k];
                obj.deviceBill = unit [k];
                devicedata.Add(obj);
                obj = new UserDevicesData();
            }
            return Json(devicedata, JsonRequestBehavior.AllowGet);

        }



    }
}
