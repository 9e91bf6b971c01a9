/*
 * Handles bill-type create, read, update and delete over Web API through a per-controller
 * IRepository. Reads return new BillType objects that carry only Id, Type, Area and Month, and
 * every other property keeps the value a new BillType starts with.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class BillTypeController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/BillType
        public List<BillType> Get()
        {
            List<BillType> bill = new List<BillType>();
            List<BillType> bills = new List<BillType>();
            BillType b1 = new BillType();
            bill = rep.getAllBillTypes();

            for (int i = 0; i < bill.Count; i++)
            {
                // A new object is made for each row, so only the four copied fields reach the
                // response.
                b1 = new BillType();

                b1.Id = bill[i].Id;
                b1.Type = bill[i].Type;
                b1.Area = bill[i].Area;
                b1.Month = bill[i].Month;
                bills.Add(b1);
            }
            return bills;
        }


        // GET: api/BillType/5
        public BillType Get(int id)
        {

            // A thrown lookup, or a null result whose Id read throws, makes the action return
            // null.
            try
            {
                BillType bill = new BillType();
                BillType b = new BillType();
                bill = rep.getBillTypeById(id);
                b.Id = bill.Id;
                b.Type = bill.Type;
                b.Area = bill.Area;
                b.Month = bill.Month;

                return b;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        // POST: api/BillType
        public HttpResponseMessage Post([FromBody]BillType value)
        {
            if (value != null)
            {
                // Sends 201 only for a non-null body that addBillType accepts; otherwise sends
                // 400.
                if (rep.addBillType(value))
                    return new HttpResponseMessage(HttpStatusCode.Created);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/BillType/5
        public void Put(int id, [FromBody]BillType value)
        {
            // The route id is ignored; updateBillType gets only the body.
            rep.updateBillType(value);
        }

        // DELETE: api/BillType/5
        public void Delete(int id)
        {
            // Deletes by id through deleteBillType and returns no body.
            rep.deleteBillType(id);
        }
    }
}
