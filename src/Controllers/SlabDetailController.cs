/*
 * Publishes slab detail records through Web API, and each action forwards to the repository in
 * rep. The reads copy Id, StartingLimit, EndingLimit, Charges and BillTypeId into new SlabDetail
 * objects, so only those fields are serialized. The writes pass the body or the id straight
 * through. The create action maps the repository's boolean to a status code, while update and
 * delete send nothing back to the client.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class SlabDetailController : ApiController
    {
        IRepository rep = new Repository();
        // GET api/<controller>
        public List<SlabDetail> Get()
        {
            List<SlabDetail> detail = new List<SlabDetail>();
            List<SlabDetail> SendDetail = new List<SlabDetail>();
            SlabDetail slabdetail = new SlabDetail();
            // This action has no try, so any exception from getAllSlabDetails propagates. An empty
            // list gives an empty response list.
            detail = rep.getAllSlabDetails();
            for (int i = 0; i < detail.Count; i++)
            {
                slabdetail = new SlabDetail();
                slabdetail.Id = detail[i].Id;
                slabdetail.StartingLimit = detail[i].StartingLimit;
                slabdetail.EndingLimit = detail[i].EndingLimit;
                slabdetail.Charges = detail[i].Charges;
                slabdetail.BillTypeId = detail[i].BillTypeId;
                SendDetail.Add(slabdetail);
            }
            return SendDetail;
        }

        // GET api/<controller>/5
        public SlabDetail Get(int id)
        {
            try
            {
                SlabDetail detail = new SlabDetail();
                SlabDetail slabdetail = new SlabDetail();
                // A null result makes detail.Id throw, and the catch turns that, like any other
                // failure, into a null return.
                detail = rep.getSlabDetailById(id);

                slabdetail.Id = detail.Id;
                slabdetail.StartingLimit = detail.StartingLimit;
                slabdetail.EndingLimit = detail.EndingLimit;
                slabdetail.Charges = detail.Charges;
                slabdetail.BillTypeId = detail.BillTypeId;

                return slabdetail;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // POST api/<controller>
        public HttpResponseMessage Post([FromBody]SlabDetail value)
        {
            // The action gives 201 only when the body is present and addSlabDetail returns true;
            // otherwise it gives 400.
            if (value != null)
            {
                if (rep.addSlabDetail(value))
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
        public void Put(int id, [FromBody]SlabDetail value)
        {
            // The route id is not used; updateSlabDetail receives only the body.
            rep.updateSlabDetail(value);
        }

        // DELETE api/<controller>/5
        public void Delete(int id)
        {
            rep.deleteSlabDetail(id);
        }
    }
}
