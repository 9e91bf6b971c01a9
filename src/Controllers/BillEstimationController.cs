/*
 * Returns getEstimatedBill's summary string for one house and month, creating a new BillEstimation
 * for each request.
 */
using Electroid.Models;
using System.Net.Http;
using System.Web.Http;

namespace Electroid.Controllers
{
    public class BillEstimationController : ApiController
    {
        [HttpGet]
        public string Get(int houseId, int monthNo, int yearNo)
        {
            BillEstimation be = new BillEstimation();
            return be.getEstimatedBill(houseId, monthNo, yearNo);


        }
    }
}
