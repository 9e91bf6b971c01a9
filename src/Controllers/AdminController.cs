/*
 * Serves the master administrator's pages for managing houses, rooms, devices, appliances, users,
 * taxation details, device bills and device statuses, and draws consumption charts from the bills.
 * A hook that runs before every action sends anyone whose session user is not of Type
 * "MasterAdmin" to the home page, except the two sign-in actions. LoginCheck stores the matched
 * User in Session["Use"], and that hook and most actions' own null checks read it back. Reads,
 * edits and deletes open a new Database1Entities1 in each action, while inserts go through the
 * shared repository. Edits come in pairs: a GET update page loads one row for a form, then a POST
 * saveUpdated action writes the posted entity back and redirects to the list or parent page.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Helpers;
using System.Data.Entity;

namespace Electroid.Controllers
{
    /// <summary>
    /// Actions are of three kinds: GET pages that load rows into a view, POST actions marked with
    /// ValidateAntiForgeryToken that change data and then redirect, and chart actions that return
    /// JSON or PNG bytes.
    /// </summary>
    public class AdminController : Controller
    {
        /// <summary>
        /// Used only by the insert paths: saveUser, saveRoom, saveAppliance, saveDevice,
        /// saveDeviceBill, saveDeviceStatus, saveTaxationDetail and addHouse. Edits and deletes
        /// skip it and work through their own Database1Entities1 instead.
        /// </summary>
        IRepository rep = new Repository();

        // Admin pages are the master admin's own: every other visitor is sent home, but for signing in.
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Setting filterContext.Result stops the action from running and sends this redirect
            // in its place, while leaving it null lets the action go ahead. With no session, the
            // null-conditional yields null, which is not "MasterAdmin", so the request is
            // redirected. Login and LoginCheck must stay exempt, or the session that the check
            // needs could never be created.
            string action = filterContext.ActionDescriptor.ActionName;
            if (action != "Login" && action != "LoginCheck" && (Session["Use"] as User)?.Type != "MasterAdmin")
            {
                filterContext.Result = RedirectToAction("../Home/Index");
            }
        }

        // View pages (Main Page)
        public ActionResult Login()
        {
            return View();
        }

        public ActionResult LoginCheck(string Name, string Password)
        {
            // Name and Password must both match a stored row exactly. The context is created per
            // call and is not shared with other actions.
            Database1Entities1 db = new Database1Entities1();
            User user = new User();
                        
            try 
            {
                // First throws when no row matches, and that exception is the only route to the
                // "Not Valid User" branch. The user is put into the session before its Type is
                // checked, so every user type that matches leaves this action signed in.
                user = db.Users.First(x => x.Name == Name && x.Password == Password);
                Session["Use"] = user;

                // Type picks the landing page. MasterAdmin goes to the house list in viewInfo,
                // Admin and User go to roomsView on UserPanel with their own Id as the route
                // value, and any other Type gets a bare script response instead of a page.
                if (user.Type == "MasterAdmin")
                {
                    return RedirectToAction("/viewInfo");
                }
                else if(user.Type == "Admin" || user.Type == "User")
                {
                    // User Options.
                    return RedirectToAction("roomsView", "UserPanel", new { id = user.Id });
                }
                else
                {
                    // Set just before a Content result, which renders no view, so nothing reads
                    // this value.
                    ViewBag.login = "Hi Welcome to Electroid";
                    return Content("<script language='javascript' type='text/javascript'>alert('Thanks for Feedback!');</script>"); ;
                }
            }
            catch(Exception ex)
            {
                // Reached on any failure, whether no matching user or a database error, and
                // redisplays the Login view with these ViewBag values for the page to show.
                ViewBag.log = "Not Valid User";
                ViewBag.message = "my alert message";
                return View();
            }
        }

        // Verify User Sessions as user cannot access if logged out
        // He might go to back using brouser button.
        public ActionResult viewInfo()
        {
            // Repeats the guard of the hook above, but on its own it only checks that someone is
            // signed in, not their Type.
            if(Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<House> all = new List<House>();
                try
                {
                    // Lists every house, with no filter and no paging.
                    all = db.Houses.ToList();                                        
                }
                catch
                {
                    // A failed query gives the view a null model rather than an empty list, so the
                    // view has to cope with both.
                    all = null;
                }
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }                       
        }

        public ActionResult viewAllDevicesStatus()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<DeviceStatu> all = new List<DeviceStatu>();
                try
                {
                    // Returns status rows for every device in every house. On failure the model is
                    // null, as in viewInfo.
                    all = db.DeviceStatus.ToList();
                }
                catch
                {
                    all = null;
                }
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }                       
        }

        public ActionResult viewUsers()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<User> all = new List<User>();
                try
                {
                    // Every user of every Type is listed, the master admin included.
                    all = db.Users.ToList();
                }
                catch
                {
                    all = null;
                }
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        public ActionResult viewHouse(int Id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                House search = new House();
                List<Room> all_rooms = new List<Room>();
                User user = new User();
                try
                {
                    // First throws when no house has this Id. That lands in the outer catch, so
                    // the model becomes null and ViewBag.searchedHouse is never set.
                    search = db.Houses.First(x => x.Id == Id);
                    ViewBag.searchedHouse = search;                   
                    // The inner try keeps a house with no linked user from losing its page: only
                    // searchedUser becomes null and the rooms still load. If several users share
                    // this HouseId, First takes whichever one the database returns first.
                    try
                    {
                        user = db.Users.First(z => z.HouseId == Id);
                        ViewBag.searchedUser = user;
                    }
                    catch (Exception ex)
                    {
                        ViewBag.searchedUser = null;
                    }
                    // Collects rooms by HouseId. For example, house 3 with rooms 7 and 9 gives a
                    // two-item list, and a house with no rooms gives an empty list, not null.
                    all_rooms = db.Rooms.Where(y => y.HouseId == Id).ToList();                                        
                }
                catch
                {
                    all_rooms = null;
                }
                return View(all_rooms);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        // Activity in View of House
        // view user or update user
        // view House Update.    

        public ActionResult updateHouse(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // First throws for an unknown id, and with no catch here the error leaves the
                // action.
                var q = db.Houses.First(x => x.Id == id);
                return View(q);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }                
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedHouse(House obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Marking the posted object Modified attaches it and flags every mapped property,
                // so SaveChanges writes all columns from what the model binder filled in. A column
                // the edit form does not post, such as a hidden Id, is overwritten with the
                // property's default. Forms must therefore post every field of the entity.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("/viewInfo");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }                       
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteHouse(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                House delete_query = new House();

                // An id with no row makes First throw. Unlike the list pages, nothing here catches
                // it.
                delete_query = db.Houses.First(x => x.Id == id);
                db.Houses.Remove(delete_query);
                // Remove only marks the entity as deleted; the DELETE reaches the database when
                // SaveChanges runs.
                db.SaveChanges();

                return RedirectToAction("/viewInfo");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        // User management with relevant operations.


        public ActionResult updateUser(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                var q = db.Users.First(x => x.Id == id);
                return View(q);

            }
            else
            {
                return RedirectToAction("../Home/Index");
            }           
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedUser(User obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // This is the same whole-row write as saveUpdatedHouse, so Name, Password, Type
                // and HouseId must all come back from the form.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("/viewUsers");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteUser(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                User delete_query = new User();

                // If the deleted user is the one held in Session["Use"], the session still keeps
                // that User object after this call.
                delete_query = db.Users.First(x => x.Id == id);
                db.Users.Remove(delete_query);
                db.SaveChanges();

                return RedirectToAction("/viewUsers");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult viewMasterAdminProfile(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Loads a user by id alone; the Type of the loaded user is not checked here.
                var q = db.Users.First(x => x.Id == id);
                return View(q);

            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult updateMasterAdmin(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Uses the same lookup as viewMasterAdminProfile, but this one feeds the edit
                // form.
                var q = db.Users.First(x => x.Id == id);
                return View(q);

            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedMasterAdmin(User obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Writes the whole row, like the other saveUpdated actions. Session["Use"] still
                // holds the object loaded at sign-in, not these new values.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                // Reopens the profile of the Id that was just posted.
                return RedirectToAction("viewMasterAdminProfile", new { id = obj.Id });
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult viewRoom(int Id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                Room search = new Room();
                List<Device> all_devices = new List<Device>();
                try
                {
                    // If the room is missing, First throws and the model becomes null. If the room
                    // loads but the device query fails, searchedRoom is already set while the
                    // model is null.
                    search = db.Rooms.First(x => x.Id == Id);
                    ViewBag.searchedRoom = search;
                    // Devices are picked by RoomId only; an empty room gives an empty list.
                    all_devices = db.Devices.Where(y => y.RoomId == Id).ToList();
                }
                catch
                {
                    all_devices = null;
                }
                return View(all_devices);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        //Room
        public ActionResult updateRoom(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                var q = db.Rooms.First(x => x.Id == id);
                return View(q);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedRoom(Room obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                // Returns to the parent house using the HouseId carried in the posted room, so the
                // room form has to post HouseId as well.
                return RedirectToAction("viewHouse", new { id = obj.HouseId });
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteRoom(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                Room delete_query = new Room();

                delete_query = db.Rooms.First(x => x.Id == id);
                db.Rooms.Remove(delete_query);
                db.SaveChanges();

                // delete_query stays in memory after SaveChanges, so its HouseId can still be read
                // for the redirect back to the room's house.
                return RedirectToAction("viewHouse", new { id = delete_query.HouseId });
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }


        public ActionResult viewDevice(int Id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                Device search = new Device();
                Appliance device_Type = new Appliance();
                List<DeviceBill> all = new List<DeviceBill>();
                try
                {
                    // Three lookups run in a chain, and each First throws on a missing row. For
                    // example, a device whose ApplianceId matches no appliance leaves
                    // searchedDevice set, searchedAppliance unset and the model null.
                    search = db.Devices.First(x => x.Id == Id);
                    ViewBag.searchedDevice = search;

                    device_Type = db.Appliances.First(x => x.Id == search.ApplianceId);
                    ViewBag.searchedAppliance = device_Type;

                    // Bill rows are picked by DeviceId. A device with no bills gives an empty
                    // list.
                    all = db.DeviceBills.Where(y => y.DeviceId == Id).ToList();                                        
                }
                catch
                {
                    all = null;
                }
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        // Device 
        public ActionResult updateDevice(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<Appliance> allAppliances = new List<Appliance>();
                try
                {
                    // The appliance list feeds the type choice on the edit form. If it fails,
                    // ViewBag.allAppliances is null but the device is still loaded below.
                    allAppliances = db.Appliances.ToList();
                }
                catch(Exception ex)
                {
                    allAppliances = null;
                }
                ViewBag.allAppliances = allAppliances;
                // Runs outside the try, so an unknown device id throws out of the action.
                var q = db.Devices.First(x => x.Id == id);
                return View(q);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedDevice(Device obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                // Returns to the device's room using the RoomId from the posted form.
                return RedirectToAction("viewRoom", new { id = obj.RoomId });
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteDevice(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                Device delete_query = new Device();

                delete_query = db.Devices.First(x => x.Id == id);
                db.Devices.Remove(delete_query);
                db.SaveChanges();
                // After a device is deleted the browser goes to the house list, not to the
                // device's room page.
                return RedirectToAction("/viewInfo");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }           
        }



        // Add the required stuffs....

        public ActionResult addUser()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<House> all = new List<House>();
                try
                {
                    // The catch is empty, so a failed query leaves the empty list created above.
                    // The form then shows no houses, where the list pages would get a null model.
                    all = db.Houses.ToList();
                }
                catch
                {

                }
                // return the page with house Id's as drop down.
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUser(User obj)
        {
            if (Session["Use"] != null)
            {
                // Both outcomes of addUser lead to the house list, so the page that follows
                // carries no sign of whether the insert happened.
                bool success = rep.addUser(obj);
                if (success)
                {
                    return RedirectToAction("/viewInfo");
                }
                else
                {
                    return RedirectToAction("/viewInfo");
                }
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        public ActionResult enterHouse()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<int> billTypeIds = new List<int>();
                try
                {
                    // Only the Ids of BillTypes are loaded, so the form gets plain ints for its
                    // choice. On failure the model is null.
                    billTypeIds = db.BillTypes.Select(x => x.Id).ToList();
                }
                catch (Exception ex)
                {
                    billTypeIds = null;
                }
                return View(billTypeIds);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        public ActionResult addRoom(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // The house the room is for travels in ViewBag, apart from the full house list in
                // the model, so the form can preselect it.
                ViewBag.houseId = id;
                List<House> all = new List<House>();
                try
                {
                    // As in addUser, a failure leaves an empty list, not null.
                    all = db.Houses.ToList();
                }
                catch
                {

                }
                
                // return the room .
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveRoom(Room obj)
        {
            if (Session["Use"] != null)
            {
                // Whether or not addRoom succeeds, the browser returns to the house named by the
                // posted room's HouseId.
                bool success = rep.addRoom(obj);
                if (success)
                {
                    return RedirectToAction("viewHouse", new { id = obj.HouseId });
                }
                else
                {
                    return RedirectToAction("viewHouse", new { id = obj.HouseId });
                }
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }            
        }


        // Appliace Activities
        public ActionResult addAppliance()
        {
            if (Session["Use"] != null)
            {
                // Only renders the empty appliance form; saveAppliance receives what it posts.
                return View();
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveAppliance(Appliance obj)
        {
            if (Session["Use"] != null)
            {
                // Either result of addAppliance lands on the appliance list.
                bool success = rep.addAppliance(obj);
                if (success)
                {
                    return RedirectToAction("/viewAppliances");
                }
                else
                {
                    return RedirectToAction("/viewAppliances");
                }
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult viewAppliances()
        {
            if (Session["Use"] != null)
            {
                List<Appliance> allAppliances = new List<Appliance>();
                Database1Entities1 db = new Database1Entities1();
                try
                {
                    // On failure the model is null, as in the other list pages.
                    allAppliances = db.Appliances.ToList();
                }
                catch (Exception ex)
                {
                    allAppliances = null;
                }

                return View(allAppliances);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult updateAppliance(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // An unknown id throws from First, and nothing catches it.
                var q = db.Appliances.First(x => x.Id == id);
                return View(q);

            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedAppliance(Appliance obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Writes every column of the appliance from the posted object, as in the other
                // saveUpdated actions.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("/viewAppliances");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteAppliance(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                Appliance delete_query = new Appliance();

                // Like the other deletes, a missing id throws from First.
                delete_query = db.Appliances.First(x => x.Id == id);
                db.Appliances.Remove(delete_query);
                db.SaveChanges();

                return RedirectToAction("/viewAppliances");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        // TaxationDetail Activities

        public ActionResult viewAllTaxationDetails()
        {
            if (Session["Use"] != null)
            {
                List<TaxationDetail> allTaxations = new List<TaxationDetail>();
                Database1Entities1 db = new Database1Entities1();
                try
                {
                    // Lists every taxation detail, or passes null on a database failure.
                    allTaxations = db.TaxationDetails.ToList();
                }
                catch (Exception ex)
                {
                    allTaxations = null;
                }

                return View(allTaxations);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult viewTaxationDetail(int Id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                TaxationDetail search = new TaxationDetail();
                try
                {
                    // Unlike updateTaxationDetail, a missing id is caught here, and the view gets
                    // a null model instead of an error.
                    search = db.TaxationDetails.First(x => x.Id == Id); 
                }
                catch
                {
                    search = null;
                }
                return View(search);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult updateTaxationDetail(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // First throws if the id has no row.
                var q = db.TaxationDetails.First(x => x.Id == id);
                return View(q);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveUpdatedTaxationDetail(TaxationDetail obj)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                // Every column of the taxation detail is written from the form.
                db.Entry(obj).State = EntityState.Modified;
                db.SaveChanges();
                return RedirectToAction("/viewAllTaxationDetails");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult deleteTaxationDetail(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                TaxationDetail delete_query = new TaxationDetail();

                // The row is loaded first because Remove needs a tracked entity.
                delete_query = db.TaxationDetails.First(x => x.Id == id);
                db.TaxationDetails.Remove(delete_query);
                db.SaveChanges();

                return RedirectToAction("/viewAllTaxationDetails");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        // Activites Supported with Device 

        public ActionResult addDevice(int id)
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<Appliance> appliances = new List<Appliance>();
                List<Room> rooms = new List<Room>();
                // The room the device is being added to travels in ViewBag, apart from the room
                // list, so the form can preselect it.
                ViewBag.roomId = id;
                try
                {
                    // If the appliance query fails, the model stays an empty list and roomList
                    // becomes null. If only the room query fails, the appliances load but roomList
                    // is still null.
                    appliances = db.Appliances.ToList();
                    rooms = db.Rooms.ToList();
                    ViewBag.roomList = rooms;
                }
                catch
                {
                    ViewBag.roomList = null;
                }
                return View(appliances);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveDevice(Device obj)
        {
            if (Session["Use"] != null)
            {
                // Either result returns to the room named by the posted RoomId.
                bool success = rep.addDevice(obj);
                if (success)
                {
                    return RedirectToAction("viewRoom", new {id = obj.RoomId });
                }
                else
                {
                    return RedirectToAction("viewRoom", new { id = obj.RoomId });
                }
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }


        // Device Bill and device Status.

        public ActionResult addDeviceBill()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<Device> all = new List<Device>();
                List<TaxationDetail> taxList = new List<TaxationDetail>();
                try
                {
                    // The model holds every device from every house, and the tax list goes in
                    // ViewBag. A failure in either query sets taxList to null.
                    all = db.Devices.ToList();
                    taxList = db.TaxationDetails.ToList();
                    ViewBag.taxList = taxList;
                }
                catch
                {
                    ViewBag.taxList = null;
                }

                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveDeviceBill(DeviceBill obj)
        {
            if (Session["Use"] != null)
            {
                // Both outcomes return to the house list.
                bool success = rep.addDeviceBill(obj);
                if (success)
                {
                    return RedirectToAction("/viewInfo");
                }
                else
                {
                    return RedirectToAction("/viewInfo");
                }
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        public ActionResult addDeviceStatus()
        {
            if (Session["Use"] != null)
            {
                Database1Entities1 db = new Database1Entities1();
                List<Device> all = new List<Device>();
                try
                {
                    // The catch is empty, so a failure gives the form an empty device list.
                    all = db.Devices.ToList();
                }
                catch
                {

                }
                return View(all);
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveDeviceStatus(DeviceStatu obj)
        {
            if (Session["Use"] != null)
            {
                // Both outcomes go to the house list.
                bool success = rep.addDeviceStatus(obj);
                if (success)
                {
                    return RedirectToAction("/viewInfo");
                }
                else
                {
                    return RedirectToAction("/viewInfo");
                }
            }
            else
            {
                // Without a session this action goes to Login, where most others go home. In
                // practice the hook above redirects such requests first.
                return RedirectToAction("/Login");
            }
            
        }

        public ActionResult addTaxationDetail()
        {
            if (Session["Use"] != null)
            {
                return View();
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }
            
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult saveTaxationDetail(TaxationDetail obj)
        {
            if (Session["Use"] != null)
            {
                // Either result lands on the taxation list.
                bool success = rep.addTaxationDetail(obj);
                if (success)
                {
                    return RedirectToAction("/viewAllTaxationDetails");
                }
                else
                {
                    return RedirectToAction("/viewAllTaxationDetails");
                }
            }
            else
            {
                return RedirectToAction("/Login");
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult addHouse(House obj)
        {
            if (Session["Use"] != null)
            {
                try
                {
                    // Unlike the other inserts, the repository's result is not checked here. Only
                    // an exception from addHouse changes the outcome, sending the browser back to
                    // the enterHouse form.
                    rep.addHouse(obj);
                    return RedirectToAction("/viewInfo");
                }
                catch(Exception ex)
                {
                    return RedirectToAction("/enterHouse");
                }
            }
            else
            {
                // Same Login redirect as saveDeviceStatus when no one is signed in.
                return RedirectToAction("/Login");
            }
        }

        //graphs/ analysis.

        public ActionResult graphs()
        {
            if (Session["Use"] != null)
            {
                // Renders the chart page only; the data comes from the other chart actions.
                return View();
            }
            else
            {
                return RedirectToAction("/Login");
            }
        }

        public ActionResult showChart(int HouseId)
        {
            // Only passes the house Id to the view. This action has no session check of its own,
            // but the hook above still requires a master admin.
            ViewBag.Id = HouseId;
            return View();
        }

        public JsonResult devicesAnalysisGraph()
        {
            // Has no session check or try block of its own, so a database error propagates. Access
            // still goes through the hook above.
            Database1Entities1 db = new Database1Entities1();
            List<Appliance> all_appliances = new List<Appliance>();
            all_appliances = db.Appliances.ToList();

            List<string> applianceNames = new List<string>();
            // Names are collected in the same order as all_appliances, so index i here lines up
            // with dev_bills_data[i] below.
            for (int i = 0; i < all_appliances.Count; i++)
            {
                applianceNames.Add(all_appliances[i].Name);
            }

            double sum = 0;
            List<double> dev_bills_data = new List<double>();
            for (int i = 0; i < all_appliances.Count; i++)
            {
                int idValue = all_appliances[i].Id;
                // Joins each appliance with its devices and keeps the Device rows whose
                // ApplianceId is idValue. This runs one query per appliance.
                var get_connection = (from a in db.Appliances
                                     join c in db.Devices on a.Id equals c.ApplianceId                                    
                                     where c.ApplianceId == idValue
                                     select new { c }).ToList();

                List<Device> connections = get_connection.Select(x => x.c).ToList();                

                foreach(Device con in connections)
                {
                    // The cast to int? lets SQL SUM over a device with no bills come back as null,
                    // which ?? turns into 0; without the cast such a device would throw. For
                    // example, device 4 with bills of 10 and 5 units gives 15.
                    int totBill = db.Devices.Join(db.DeviceBills, c => c.Id, d => d.DeviceId, (c, d) => new { c, d }).Where(x => x.d.DeviceId == con.Id).Select(x => (int?)x.d.UnitsConsumed).Sum() ?? 0;
                    // Builds the appliance total. For example, an appliance whose two devices
                    // total 15 and 7 gives 22.
                    sum = sum + totBill; 
                }
                dev_bills_data.Add(sum);
                // Resetting here keeps the next appliance's total from including this one's.
                sum = 0;
                
            }
            List<UserDevicesData> houseData = new List<UserDevicesData>();
            UserDevicesData obj = new UserDevicesData();
            for (int i = 0; i < applianceNames.Count; i++)
            {
                obj.applianceName = applianceNames[i];
                // Each total is a sum of ints, so casting back to int loses nothing while it stays
                // in int range.
                obj.deviceBill = (int)dev_bills_data[i];
                houseData.Add(obj);
                // A fresh object after each Add keeps the entries separate. Reusing one object
                // would leave every entry holding the last appliance's values.
                obj = new UserDevicesData();
            }            
            // AllowGet is required for MVC to return JSON to a GET request.
            return Json(houseData, JsonRequestBehavior.AllowGet);
        }

        public ActionResult makeGraph()
        {
            if (Session["Use"] != null)
            {
                // Computes the same appliance totals as devicesAnalysisGraph, but draws them as an
                // image instead of returning JSON.
                Database1Entities1 db = new Database1Entities1();
                List<Appliance> all_appliances = new List<Appliance>();
                all_appliances = db.Appliances.ToList();

                List<string> applianceNames = new List<string>();

                for (int i = 0; i < all_appliances.Count; i++)
                {
                    applianceNames.Add(all_appliances[i].Name);
                }

                double sum = 0;
                List<double> dev_bills_data = new List<double>();
                for (int i = 0; i < all_appliances.Count; i++)
                {
                    int idValue = all_appliances[i].Id;
                    var get_connection = (from a in db.Appliances
                                         join c in db.Devices on a.Id equals c.ApplianceId                                        
                                         where c.ApplianceId == idValue
                                         select new { c }).ToList();

                    List<Device> connections = get_connection.Select(x => x.c).ToList();                    
                    foreach (Device con in connections)
                    {
                        // The int? cast and ?? 0 make a device with no bills add nothing instead
                        // of throwing.
                        int totBill = db.Devices.Join(db.DeviceBills, c => c.Id, d => d.DeviceId, (c, d) => new { c, d }).Where(x => x.d.DeviceId == con.Id).Select(x => (int?)x.d.UnitsConsumed).Sum() ?? 0;
                        sum = sum + totBill;
                    }
                    dev_bills_data.Add(sum);
                    sum = 0;
                }                

                // The System.Web.Helpers Chart draws a 600 by 400 pie: applianceNames label the
                // slices and dev_bills_data sizes them, matched by position. GetBytes("png")
                // renders the image bytes that File returns.
                var chart = new Chart(600, 400)
                    .AddTitle("Overall Devices Consumption")
                    .AddLegend("Analysis", "Analysis")                
                    .AddSeries("Employee", chartType: "pie", xValue: applianceNames, xField: null, yValues: dev_bills_data)
                    .GetBytes("png");
                return File(chart, "image/bytes");
            }
            else
            {
                return RedirectToAction("../Home/Index");
            }                                                    
        }

        public ActionResult houseAnalysis()
        {
            if (Session["Use"] != null)
            {
                // Renders the page only; houseGraph and houseAnalysisGraph supply its data.
                return View();
            }
            else
            {
                return RedirectToAction("/Login");
            }
        }

        public ActionResult houseGraph()
        {
            Database1Entities1 db = new Database1Entities1();
            List<House> all = new List<House>();
            // Has no session check or try block of its own, and relies on the hook for access.
            all = db.Houses.ToList();
            List<double> dev_bills_data = new List<double>();
            int idValue = 0;
            double sum = 0;
            for (int i = 0; i < all.Count; i++)
            {
                idValue = all[i].Id;
                try
                {
                    // Walks each bill through Device and Room to its house. For a house with no
                    // bills, SUM returns null and cannot become a plain int, so Sum throws; the
                    // catch turns that into 0.
                    sum = db.DeviceBills.Where(x => x.Device.Room.HouseId == idValue).Select(y => y.UnitsConsumed).Sum();
                }
                catch(Exception ex)
                {
                    sum = 0;
                }
                dev_bills_data.Add(sum);
                sum = 0;
            }
            List<int> houseIds = new List<int>();
            // Ids are taken from all in the same order as the totals, so each column's label
            // matches its value.
            for(int i = 0; i < all.Count; i++)
            {
                houseIds.Add(all[i].Id);
            }

            // Draws a 1000 by 500 column chart, with house Ids on the x axis and unit totals as
            // the heights, returned as PNG bytes.
            var chart = new Chart(1000, 500)
                    .AddTitle("Electricity consumed by each House")
                    .AddLegend("Analysis", "Analysis")
                    .AddSeries(name: "Units Consumed by each House",
                               chartType: "Column",                       
                               xValue: houseIds,
                               yValues: dev_bills_data)
                    .GetBytes("png");
            return File(chart, "image/bytes");
        }

        public JsonResult CheckUserEmail(string UserName)
        {
            try
            {
                Database1Entities1 db = new Database1Entities1();
                // Looks up the parameter by Name. It returns true when at least one user has that
                // name, and false when none does or the query fails, because First throws and the
                // catch answers false.
                User user = db.Users.First(x => x.Name == UserName);
                return Json(true, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {

                return Json(false, JsonRequestBehavior.AllowGet);
            }
        }

        public JsonResult houseAnalysisGraph()
        {
            Database1Entities1 db = new Database1Entities1();
            List<House> all = new List<House>();
            // Builds the same per-house totals as houseGraph, including the catch that turns a
            // house with no bills into 0.
            all = db.Houses.ToList();
            List<double> dev_bills_data = new List<double>();
            int idValue = 0;
            double sum = 0;
            for (int i = 0; i < all.Count; i++)
            {
                idValue = all[i].Id;
                try
                {
                    // Any exception here, not only the empty-sum case, is recorded as 0 for that
                    // house.
                    sum = db.DeviceBills.Where(x => x.Device.Room.HouseId == idValue).Select(y => y.UnitsConsumed).Sum();
                }
                catch (Exception ex)
                {
                    sum = 0;
                }
                dev_bills_data.Add(sum);
                sum = 0;
            }
            List<int> houseIds = new List<int>();
            for (int i = 0; i < all.Count; i++)
            {
                houseIds.Add(all[i].Id);
            }

            List<HouseAnalysis> houseData = new List<HouseAnalysis>();
            HouseAnalysis obj = new HouseAnalysis();
            for(int i = 0; i < houseIds.Count; i++)
            {
                // The house Id, as a string, stands in for a name. For example, houses 1 and 2
                // with totals 120 and 0 give entries ("1", 120) and ("2", 0).
                obj.houseName = houseIds[i].ToString();
                obj.untis = (int)dev_bills_data[i];
                houseData.Add(obj);
                // As in devicesAnalysisGraph, a new object after each Add keeps the entries from
                // all pointing at one instance.
                obj = new HouseAnalysis();
            } 

            // Returns the list as a JSON array to a GET request, with fields named houseName and
            // untis as in HouseAnalysis.
            return Json(houseData, JsonRequestBehavior.AllowGet);
        }
    }
}
