/*
 * Serves houses over Web API through a per-controller IRepository. Reads copy Id, PhoneNumber,
 * Address, ArduinoId, BillType and HouseSize into new House objects, and a failing repository call
 * makes them return null.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class HouseController : ApiController
    {
        private IRepository rep = new Repository();

        // GET: api/House
        public List<House> Get()
        {
            List<House> houses = new List<House>();
            List<House> houseDetails = new List<House>();
            // Only the repository call is guarded, and a failure there returns null instead of an
            // empty list.
            try
            {
               houses= rep.getAllHouses();
            }
            catch (Exception e)
            {
                return null;
            }
            
            House house = new House();
            for (int i = 0; i < houses.Count; i++)
            {
                // A fresh House is made for each row, so the response carries only the six copied
                // fields.
                house = new House();

                house.Id = houses[i].Id;
                house.PhoneNumber = houses[i].PhoneNumber;
                house.Address = houses[i].Address;
                house.ArduinoId = houses[i].ArduinoId;
                house.BillType = houses[i].BillType;
                house.HouseSize = houses[i].HouseSize;
                houseDetails.Add(house);
            }
            return houseDetails;
        }


        // GET: api/House/5
        public House Get(int id)
        {
            House h = new House();
            House h1 = new House();
            // An exception from getHouseById returns null; the field copy below runs after the try
            // block.
            try
            {
                h = rep.getHouseById(id);
            }
            catch (Exception e)
            {
                return null;
            }
            
            h1.Id = h.Id;
            h1.Address = h.Address;
            h1.PhoneNumber = h.PhoneNumber;
            h1.ArduinoId = h.ArduinoId;
            h1.BillType = h.BillType;
            h1.HouseSize = h.HouseSize;

                return h1;
        }

        // POST: api/House
        public HttpResponseMessage Post([FromBody]House value)
        {
            if (value != null)
            {
                // The result of addHouse is not checked, so any non-null body is answered with 201
                // Created and only a null body gets 400.
                rep.addHouse(value);
                return new HttpResponseMessage(HttpStatusCode.Created);

            }
            return new HttpResponseMessage(HttpStatusCode.BadRequest);

        }

        // PUT: api/House/5
        public void Put(int id, [FromBody]House value)
        {
            // The route id is ignored; updateHouse gets the body.
            rep.updateHouse(value);
        }

        // DELETE: api/House/5
        public void Delete(int id)
        {
            // Deletes by id through deleteHouse, and the response has no body.
            rep.deleteHouse(id);
        }
    }
}
