/*
 * Offers taxation detail records over Web API, and every action passes through to the repository
 * in rep. Both reads rebuild TaxationDetail objects that carry only Id, Name, Percentage and
 * BillTypeId. The create action turns the repository's boolean into 201 or 400. Update and delete
 * forward to the repository and send no content back.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class TaxationDetailController : ApiController
    {
        IRepository rep = new Repository();
        // GET api/<controller>
        public List<TaxationDetail> Get()
        {
            List<TaxationDetail> taxation = new List<TaxationDetail>();
            List<TaxationDetail> SendDetail = new List<TaxationDetail>();
            TaxationDetail taxationdetail = new TaxationDetail();
            // There is no try here, so a failure in getAllTaxationDetails escapes the action. An
            // empty list comes back as an empty list.
            taxation = rep.getAllTaxationDetails();
            for (int i = 0; i < taxation.Count; i++)
            {
                taxationdetail = new TaxationDetail();
                taxationdetail.Id = taxation[i].Id;
                taxationdetail.Name = taxation[i].Name;
                taxationdetail.Percentage = taxation[i].Percentage;
                taxationdetail.BillTypeId = taxation[i].BillTypeId;
                SendDetail.Add(taxationdetail);
            }
            return SendDetail;
        }

        // GET api/<controller>/5
        public TaxationDetail Get(int id)
        {
            try
            {
                TaxationDetail taxation = new TaxationDetail();
                TaxationDetail taxationdetail = new TaxationDetail();
                // When this returns null, taxation.Id throws, and the catch answers null, as it
                // does for every exception in this block.
                taxation = rep.getTaxationDetailById(id);

                taxationdetail.Id = taxation.Id;
                taxationdetail.Name = taxation.Name;
                taxationdetail.Percentage = taxation.Percentage;
                taxationdetail.BillTypeId = taxation.BillTypeId;

                return taxationdetail;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // POST api/<controller>
        public HttpResponseMessage Post([FromBody]TaxationDetail value)
        {
            // A null body skips the repository entirely and gives 400, as does a false from
            // addTaxationDetail.
            if (value != null)
            {
                if (rep.addTaxationDetail(value))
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
        public void Put(int id, [FromBody]TaxationDetail value)
        {
            // Only the body is forwarded, so the record that gets updated depends on the body's
            // contents, not on id.
            rep.updateTaxationDetail(value);
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
            rep.deleteTaxationDetail(id);
        }
    }
}
