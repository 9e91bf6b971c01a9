/*
 * Exposes other-tax records through a Web API controller, and each action passes straight through
 * to the repository held in rep. The reads copy the repository's objects into fresh OtherTax
 * instances that hold only Id, Name, Amount and BillTypeId before they are serialized. The writes
 * hand the request body or the id straight to the repository.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Electroid.Models;

namespace Electroid.Controllers
{
    public class OtherTaxController : ApiController
    {
        IRepository rep = new Repository();
        // GET api/<controller>
        public List<OtherTax> Get()
        {
            List<OtherTax> Tax = new List<OtherTax>();
            List<OtherTax> SendTax = new List<OtherTax>();
            OtherTax otherTax = new OtherTax();
            // Only these four fields are copied into the new objects, so no other OtherTax
            // property reaches the response. An empty repository list yields an empty list.
            Tax = rep.getAllOtherTaxes();
            for(int i=0;i<Tax.Count;i++)
            { otherTax = new OtherTax();
                otherTax.Id = Tax[i].Id;
                otherTax.Name = Tax[i].Name;
                otherTax.Amount = Tax[i].Amount;
                otherTax.BillTypeId = Tax[i].BillTypeId;
                SendTax.Add(otherTax);
            }

            return SendTax;
        }

        // GET api/<controller>/5
        public OtherTax Get(int id)
        {
            try
            {
                OtherTax Tax = new OtherTax();
                OtherTax otherTax = new OtherTax();
                // If the lookup returns null, reading Tax.Id throws, and the catch turns that and
                // any other exception into a null result.
                Tax = rep.getOtherTaxById(id);
              
                otherTax.Id = Tax.Id;
                otherTax.Name = Tax.Name;
                otherTax.Amount = Tax.Amount;
                otherTax.BillTypeId = Tax.BillTypeId;
             
               return otherTax;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // POST api/<controller>
        public HttpResponseMessage Post([FromBody]OtherTax value)
        {
            // A missing body and a false from addOtherTax both give 400. Only a true result gives
            // 201, and that response has no content.
            if (value != null)
            {
                if (rep.addOtherTax(value))
                {
                    return new HttpResponseMessage(HttpStatusCode.Created);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.BadRequest);
                }
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT api/<controller>/5
        public void Put(int id, [FromBody]OtherTax value)
        {
            rep.updateOtherTax(value);
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
            rep.deleteOtherTax(id);
        }
    }
}
