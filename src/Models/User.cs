/*
 * A user data entity; HouseId is nullable, so a user need not belong to a House, and the virtual
 * House property refers to the linked House when there is one.
 */
namespace Electroid.Models
{
    using System;
    
    public partial class User
    {
        public int Id { get; set; }
        public Nullable<int> HouseId { get; set; }
        public string Name { get; set; }
        public string Password { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public int Age { get; set; }
        public string Gender { get; set; }
    
        public virtual House House { get; set; }
    }
}
