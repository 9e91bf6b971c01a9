/*
 * Exposes create, read, update and delete actions for appliances over Web API. Each action
 * forwards to one IRepository instance created with the controller. Reads return new Appliance
 * objects that carry only Id and Name, not the objects the repository hands back.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class ApplianceController : ApiController
    {
        private IRepository rep = new Repository();
        // GET: api/Appliance
        public List<Appliance> Get()
        {
            List<Appliance> appliances = new List<Appliance>();
            List<Appliance> applianceDetails = new List<Appliance>();
            Appliance appliance = new Appliance();
            appliances = rep.getAllAppliances();

            for (int i = 0; i < appliances.Count; i++)
            {
                // A new instance for each row means each response entry holds only Id and Name,
                // and every other property keeps the value a new Appliance starts with.
                appliance = new Appliance();

                appliance.Id = appliances[i].Id;
                appliance.Name = appliances[i].Name;
                applianceDetails.Add(appliance);
            }
            return applianceDetails;
        }


        // GET: api/Appliance/5
        public Appliance Get(int id)
        {
            Appliance appliance = new Appliance();
            Appliance a = new Appliance();
            try
            {
                // If the lookup throws, or returns null so that reading Id throws, the catch below
                // turns it into a null result.
                appliance = rep.getApplianceById(id);
                a.Id = appliance.Id;
                a.Name = appliance.Name;
                return a;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        // POST: api/Appliance
        public HttpResponseMessage Post([FromBody]Appliance value)
        {
            if (value != null)
            {
                // 201 Created is sent only when addAppliance reports success; a null body or a
                // false result both fall through to BadRequest.
                if (rep.addAppliance(value))
                    return new HttpResponseMessage(HttpStatusCode.Created);
            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);
        }

        // PUT: api/Appliance/5
        public void Put(int id, [FromBody]Appliance value)
        {
            // The route id is not read; which record changes depends on value as updateAppliance
            // handles it.
            rep.updateAppliance(value);
        }

        // DELETE: api/Appliance/5
        public void Delete(int id)
        {
            rep.deleteAppliance(id);
        }
    }
}
