/*
 * Returns per-device amount, units and room strings, passing year before month as
 * getEachDeviceBill expects.
 */
using Electroid.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class DeviceDetailsController : ApiController
    {
        [HttpGet]
        public List<string> Get(int houseId, int monthNo, int yearNo)
        {
            BillEstimation be = new BillEstimation();
            return be.getEachDeviceBill(houseId, yearNo, monthNo);
        }
    }
}
