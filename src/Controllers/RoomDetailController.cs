/*
 * Returns the list of strings that a fresh BillEstimation builds through getRoomBill for the given
 * houseId, monthNo and yearNo.
 */
using Electroid.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class RoomDetailController : ApiController
    {
        [HttpGet]
        public List<String> Get(int houseId, int monthNo, int yearNo)
		{
			BillEstimation be = new BillEstimation();
            return be.getRoomBill(houseId, monthNo, yearNo);
        }
    }
}
