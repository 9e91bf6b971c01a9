/*
 * Maps the Electroid database for Entity Framework. The context exposes one DbSet per table, and
 * the entity classes hold row values with virtual navigation properties linking rooms, houses,
 * devices and bill types. The model comes from the named connection string's mapping rather than
 * being built from these classes. Two small classes outside the context carry name-and-number
 * pairs: an appliance name with a bill value, and a room name with a unit count.
 */
namespace Electroid.Models
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Database1Entities1 : DbContext
    {
        /// <summary>
        /// The name= form makes EF require a connection string called Database1Entities1 in
        /// configuration, and it fails rather than falling back to a conventional database.
        /// </summary>
        public Database1Entities1()
            : base("name=Database1Entities1")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // EF calls this only when it would build the model by Code First conventions, which
            // happens if the connection string lacks mapping metadata, so a mismatched model is
            // never silently inferred.
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// EF fills these settable DbSet properties when the context is constructed, and being
        /// virtual lets tests substitute them.
        /// </summary>
        public virtual DbSet<Appliance> Appliances { get; set; }
        public virtual DbSet<Bill> Bills { get; set; }
        public virtual DbSet<BillType> BillTypes { get; set; }
        public virtual DbSet<Device> Devices { get; set; }
        public virtual DbSet<DeviceBill> DeviceBills { get; set; }
        public virtual DbSet<DeviceStatu> DeviceStatus { get; set; }
        public virtual DbSet<House> Houses { get; set; }
        public virtual DbSet<OtherTax> OtherTaxes { get; set; }
        public virtual DbSet<Room> Rooms { get; set; }
        public virtual DbSet<SlabDetail> SlabDetails { get; set; }
        public virtual DbSet<sysdiagram> sysdiagrams { get; set; }
        public virtual DbSet<TaxationDetail> TaxationDetails { get; set; }
        public virtual DbSet<User> Users { get; set; }
    }
}
namespace Electroid.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class Room
    {
        public Room()
        {
            // Starting with an empty set lets callers add devices to a new Room without a null
            // check.
            Devices = new HashSet<Device>();
        }

        public int Id { get; set; }

        public int HouseId { get; set; }

        public int ArduinoId { get; set; }

        public string RoomName { get; set; }

        public string IPAddress { get; set; }

        public int RoomId { get; set; }

        public virtual ICollection<Device> Devices { get; set; }

        /// <summary>
        /// Virtual so EF can lazy-load the house through a proxy when lazy loading is enabled.
        /// </summary>
        public virtual House House { get; set; }
    }
}
namespace Electroid.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    /// <summary>
    /// Plain row data: the class itself places no constraint between StartingLimit and EndingLimit
    /// or on Charges.
    /// </summary>
    public class SlabDetail
    {
        public int Id { get; set; }

        public int BillTypeId { get; set; }

        public int StartingLimit { get; set; }

        public int EndingLimit { get; set; }

        public double Charges { get; set; }

        public virtual BillType BillType { get; set; }
    }
}
namespace Electroid.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    public class TaxationDetail
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// No range is enforced on Percentage here.
        /// </summary>
        public double Percentage { get; set; }

        public int BillTypeId { get; set; }

        public virtual BillType BillType { get; set; }
    }
}
namespace Electroid.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    /// <summary>
    /// Not registered in the context, so EF maps it to no table.
    /// </summary>
    public class UserDevicesData
    {
        public string applianceName { get; set; }
        public int deviceBill { get; set; }
    }
}
namespace Electroid.Models
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Spatial;

    /// <summary>
    /// Also outside the context, so instances are never tracked or saved by EF.
    /// </summary>
    public class UserRoomData
    {
        public string RoomName { get; set; }
        public int Units { get; set; }
    }
}
