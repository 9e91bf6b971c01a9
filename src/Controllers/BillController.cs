/*
 * Serves bills through Web API create, read, update and delete actions that forward to a
 * per-controller IRepository. Reads copy Id, BillingMonth, HouseId, Amount and BillingTypeId into
 * new Bill objects, so responses carry only those fields.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class BillController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/Bill
        public List<Bill> Get()
        {
            List<Bill> bills = new List<Bill>();
            List<Bill> billDetails = new List<Bill>();
            Bill bill = new Bill();
            bills = rep.getAllBill();

            for (int i = 0; i < bills.Count; i++)
            {
                // A fresh Bill is made for each row, so fields not copied here keep their default
                // values in the response.
                bill = new Bill();

                bill.Id = bills[i].Id;
                bill.BillingMonth = bills[i].BillingMonth;
                bill.HouseId = bills[i].HouseId;
                bill.Amount = bills[i].Amount;
                bill.BillingTypeId = bills[i].BillingTypeId;
                billDetails.Add(bill);
            }
            return billDetails;
        }


        // GET: api/Bill/5
        public Bill Get(int id)
        {
            // Any exception inside makes the action return null, including the one raised when
            // getBillById returns null and bill.Id is read.
            try
            {
                Bill bill = new Bill();
                Bill b = new Bill();
                bill = rep.getBillById(id);
                b.Id = bill.Id;
                b.BillingMonth = bill.BillingMonth;
                b.HouseId = bill.HouseId;
                b.Amount = bill.Amount;
                b.BillingTypeId = bill.BillingTypeId;

                return b;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        // POST: api/Bill
        public HttpResponseMessage Post([FromBody]Bill value)
        {
            if (value != null)
            {
                // Only a non-null body that addBill accepts yields 201 Created; a null body or a
                // rejected one gets 400.
                if (rep.addBill(value))
                    return new HttpResponseMessage(HttpStatusCode.Created);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/Bill/5
        public void Put(int id, [FromBody]Bill value)
        {
            // The id is not used; updateBill receives only the body.
            rep.updateBill(value);
        }

        // DELETE: api/Bill/5
        public void Delete(int id)
        {
            rep.deleteBill(id);
        }
    }
}
