/*
 * Exposes DeviceBill records, which hold a device's amount and units within a bill, through Web
 * API actions that forward to a per-controller IRepository. Reads copy Id, DeviceId, BillId,
 * Amount and UnitsConsumed into new objects, so responses hold just those five fields.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class DeviceBillController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/DeviceBill
        public List<DeviceBill> Get()
        {
            List<DeviceBill> deviceBill = new List<DeviceBill>();
            List<DeviceBill> deviceBills = new List<DeviceBill>();
            DeviceBill deviceBills1 = new DeviceBill();
            deviceBill = rep.getAllDeviceBills();

            for (int i = 0; i < deviceBill.Count; i++)
            {
                // A fresh instance is made for each row, and fields left uncopied keep the values
                // a new DeviceBill starts with.
                deviceBills1 = new DeviceBill();

                deviceBills1.Id = deviceBill[i].Id;
                deviceBills1.DeviceId = deviceBill[i].DeviceId;
                deviceBills1.BillId = deviceBill[i].BillId;
                deviceBills1.Amount = deviceBill[i].Amount;
                deviceBills1.UnitsConsumed = deviceBill[i].UnitsConsumed;
                deviceBills.Add(deviceBills1);
            }
            return deviceBills;
        }


        // GET: api/DeviceBill/5
        public DeviceBill Get(int id)
        {

            // Exceptions from the lookup, or from reading a null result, end in a null response
            // instead of an error.
            try
            {
                DeviceBill deviceBill = new DeviceBill();
                DeviceBill deviceBills = new DeviceBill();
                deviceBill = rep.getDeviceBillById(id);
                deviceBills.Id = deviceBill.Id;
                deviceBills.DeviceId = deviceBill.DeviceId;
                deviceBills.BillId = deviceBill.BillId;
                deviceBills.Amount = deviceBill.Amount;
                deviceBills.UnitsConsumed = deviceBill.UnitsConsumed;
                return deviceBills;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        // POST: api/DeviceBill
        public HttpResponseMessage Post([FromBody]DeviceBill value)
        {
            if (value != null)
            {
                // 201 is sent only when addDeviceBill returns true; a null body or a false result
                // gets 400.
                if (rep.addDeviceBill(value))
                    return new HttpResponseMessage(HttpStatusCode.Created);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/DeviceBill/5
        public void Put(int id, [FromBody]DeviceBill value)
        {
            // The id plays no part; updateDeviceBill works from the body alone.
            rep.updateDeviceBill(value);
        }

        // DELETE: api/DeviceBill/5
        public void Delete(int id)
        {
            // Removes the record by id through deleteDeviceBill; the caller gets no body either
            // way.
            rep.deleteDeviceBill(id);
        }
    }
}
