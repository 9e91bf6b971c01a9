/*
 * Holds one device in a room: its appliance, Arduino id, name, status and wattage, along with its
 * bill lines. DeviceBills starts as an empty HashSet, and the controller's sums reach Room and
 * Appliance through these navigations.
 */
namespace Electroid.Models
{
    using System.Collections.Generic;
    
    public partial class Device
    {
        public Device()
        {
            this.DeviceBills = new HashSet<DeviceBill>();
        }
    
        public int Id { get; set; }
        public int RoomId { get; set; }
        public int ApplianceId { get; set; }
        public int ArduinoId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public double Watt { get; set; }
        public int DeviceId { get; set; }
    
        public virtual Appliance Appliance { get; set; }
        public virtual Room Room { get; set; }
        public virtual ICollection<DeviceBill> DeviceBills { get; set; }
    }
}
