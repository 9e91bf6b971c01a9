/*
 * Records an interval from StartingTime to EndingTime for a device within a house and room; UserId
 * is nullable, so a record may carry no user.
 */
namespace Electroid.Models
{
    using System;
    
    public partial class DeviceStatu
    {
        public int Id { get; set; }
        public int NonPrimaryDeviceId { get; set; }
        public System.DateTime StartingTime { get; set; }
        public System.DateTime EndingTime { get; set; }
        public Nullable<int> UserId { get; set; }
        public int HouseId { get; set; }
        public int RoomId { get; set; }
    }
}
