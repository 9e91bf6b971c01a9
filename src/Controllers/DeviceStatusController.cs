/*
 * Records device on/off periods over Web API through a per-controller IRepository. Besides the
 * list, update and delete actions, both Get(String) and Post take one semicolon-separated string
 * and turn it into a new DeviceStatu. BillEstimation charges electricity from these records. The
 * list read copies seven fields into new objects.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class DeviceStatusController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/DeviceStatus
        public List<DeviceStatu> Get()
        {
            List<DeviceStatu> devices = new List<DeviceStatu>();
            List<DeviceStatu> deviceDetails = new List<DeviceStatu>();
            DeviceStatu device = new DeviceStatu();
            devices = rep.getAllDevicesStatus();

            for (int i = 0; i < devices.Count; i++)
            {
                device = new DeviceStatu();

                device.Id = devices[i].Id;
                device.NonPrimaryDeviceId = devices[i].NonPrimaryDeviceId;
                device.StartingTime = devices[i].StartingTime;
                device.EndingTime = devices[i].EndingTime;
                device.UserId = devices[i].UserId;
                device.HouseId = devices[i].HouseId;
                device.RoomId = devices[i].RoomId;
                deviceDetails.Add(device);
            }
            return deviceDetails;
        }

        // GET: api/DeviceStatus/5
        public HttpResponseMessage Get(String value)
        {
            // A string with too few fields, a bad number or a bad time all land in the catch and
            // return 400.
            try
            {
                if (value != null)
                {
                    // Fields are expected in this order: NonPrimaryDeviceId, StartingTime,
                    // EndingTime, UserId, HouseId, RoomId. Times go through DateTime.Parse, so the
                    // formats it accepts follow the server's current culture, and any extra fields
                    // are ignored.
                    string[] valArr = value.Split(';');
                    DeviceStatu device = new DeviceStatu();
                    device.NonPrimaryDeviceId = Int32.Parse(valArr[0]);
                    device.StartingTime = DateTime.Parse(valArr[1]);
                    device.EndingTime = DateTime.Parse(valArr[2]);
                    device.UserId = Int32.Parse(valArr[3]);
                    device.HouseId = Int32.Parse(valArr[4]);
                    device.RoomId = Int32.Parse(valArr[5]);


                    // Sends 201 when addDeviceStatus succeeds; a null value or a false result
                    // reaches the final 400.
                    if (rep.addDeviceStatus(device))
                        return new HttpResponseMessage(HttpStatusCode.Created);
                }
            }
            catch (Exception e)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // POST: api/DeviceStatus
        public HttpResponseMessage Post([FromUri]String value)
        {
            // Parses the string the same way as Get(String), with value bound from the query
            // string; here parse errors are not caught, so they leave the action as exceptions
            // rather than a 400.
            if (value != null)
            {
                string[] valArr = value.Split(';');
                DeviceStatu device = new DeviceStatu();
                device.NonPrimaryDeviceId = Int32.Parse(valArr[0]);
                device.StartingTime = DateTime.Parse(valArr[1]);
                device.EndingTime = DateTime.Parse(valArr[2]);
                device.UserId = Int32.Parse(valArr[3]);
                device.HouseId = Int32.Parse(valArr[4]);
                device.RoomId = Int32.Parse(valArr[5]);


                if (rep.addDeviceStatus(device))
                    return new HttpResponseMessage(HttpStatusCode.Created);

            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/DeviceStatus/5
        public void Put(int id, [FromBody]DeviceStatu value)
        {
            // The id is not read; the body alone goes to updateDeviceStatus.
            rep.updateDeviceStatus(value);
        }

        // DELETE: api/DeviceStatus/5
        public void Delete(int id)
        {
            rep.deleteDeviceStatus(id);
        }
    }
}
