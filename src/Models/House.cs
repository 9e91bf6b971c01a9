/*
 * A house with address, phone, size and Arduino id, linked to its bills, rooms and users, which
 * all start as empty HashSets.
 */
namespace Electroid.Models
{
    using System.Collections.Generic;
    
    public partial class House
    {
        public House()
        {
            this.Bills = new HashSet<Bill>();
            this.Rooms = new HashSet<Room>();
            this.Users = new HashSet<User>();
        }
    
        public int Id { get; set; }
        public string Address { get; set; }
        public string PhoneNumber { get; set; }
        public int BillType { get; set; }
        public int HouseSize { get; set; }
        public int ArduinoId { get; set; }
    
        public virtual ICollection<Bill> Bills { get; set; }
        /// <summary>
        /// The int property already uses the name BillType, so the navigation to the BillType
        /// entity is named BillType1.
        /// </summary>
        public virtual BillType BillType1 { get; set; }
        public virtual ICollection<Room> Rooms { get; set; }
        public virtual ICollection<User> Users { get; set; }
    }
}
