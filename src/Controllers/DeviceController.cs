/*
 * Manages devices over Web API, mostly through a per-controller IRepository. The list read copies
 * eight fields into new Device objects. The single-id read instead returns every device in a room,
 * queried directly from a Database1Entities1 context. Writes forward the body to the repository.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class DeviceController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/Device
        public List<Device> Get()
        {
            List<Device> devices = new List<Device>();
            List<Device> deviceDetails = new List<Device>();
            Device device = new Device();
            devices = rep.getAllDevices();

            for (int i = 0; i < devices.Count; i++)
            {
                // Copies Id, ApplianceId, ArduinoId, RoomId, Name, Status, Watt and DeviceId;
                // other properties keep their new-object values.
                device = new Device();

                device.Id = devices[i].Id;
                device.ApplianceId = devices[i].ApplianceId;
                device.ArduinoId = devices[i].ArduinoId;
                device.RoomId = devices[i].RoomId;
                device.Name = devices[i].Name;
                device.Status = devices[i].Status;
                device.Watt = devices[i].Watt;
                device.DeviceId = devices[i].DeviceId;
                deviceDetails.Add(device);
            }
            return deviceDetails;
        }


        // GET: api/Device/5
        public List<Device> Get(int id)
        {
            try
            {
                List<Device> devices = new List<Device>();
                List<Device> deviceDetails = new List<Device>();
                Device device = new Device();
                // This query goes to the entity context directly instead of through rep.
                Database1Entities1 de = new Database1Entities1();
                // The id is compared with RoomId, not Id, so the result is every device in that
                // room, and an unknown room gives an empty list.
                devices = de.Devices.Where(x => x.RoomId == id).ToList();

                for (int i = 0; i < devices.Count; i++)
                {
                    device = new Device();

                    device.Id = devices[i].Id;
                    device.ApplianceId = devices[i].ApplianceId;
                    device.ArduinoId = devices[i].ArduinoId;
                    device.RoomId = devices[i].RoomId;
                    device.Name = devices[i].Name;
                    device.Status = devices[i].Status;
                    device.Watt = devices[i].Watt;
                    device.DeviceId = devices[i].DeviceId;
                    deviceDetails.Add(device);
                }
                return deviceDetails;
            }
            catch (Exception e)
            {
                // Any failure while querying or copying returns null rather than a partial list.
                return null;
            }
        }

        // POST: api/Device
        public HttpResponseMessage Post([FromBody]Device value)
        {
            if (value != null)
            {
                // Only a non-null body that addDevice accepts yields 201; otherwise the response
                // is 400.
                if (rep.addDevice(value))
                    return new HttpResponseMessage(HttpStatusCode.Created);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/Device/5
        public void Put(int id, [FromBody]Device value)
        {
            // The id argument is unused; updateDevice receives the body.
            rep.updateDevice(value);
        }

        // DELETE: api/Device/5
        public void Delete(int id)
        {
            // Deletion is keyed by id through deleteDevice and returns no response body.
            rep.deleteDevice(id);
        }
    }
}
