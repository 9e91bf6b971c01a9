/*
 * A house's bill for a billing month, with its type, amount and per-device lines; DeviceBills
 * starts as an empty HashSet, so it is not null on a newly built Bill.
 */
namespace Electroid.Models
{
    using System.Collections.Generic;
    
    public partial class Bill
    {
        public Bill()
        {
            this.DeviceBills = new HashSet<DeviceBill>();
        }
    
        public int Id { get; set; }
        public string BillingMonth { get; set; }
        public int HouseId { get; set; }
        public int BillingTypeId { get; set; }
        public double Amount { get; set; }
    
        public virtual BillType BillType { get; set; }
        public virtual ICollection<DeviceBill> DeviceBills { get; set; }
        public virtual House House { get; set; }
    }
}
