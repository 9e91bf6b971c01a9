/*
 * One bill line for a device, holding units consumed and amount and tied to both a Device and a
 * Bill; the controller sums UnitsConsumed.
 */
namespace Electroid.Models
{
    public partial class DeviceBill
    {
        public int Id { get; set; }
        public double UnitsConsumed { get; set; }
        public int DeviceId { get; set; }
        public int BillId { get; set; }
        public double Amount { get; set; }
    
        public virtual Bill Bill { get; set; }
        public virtual Device Device { get; set; }
    }
}
