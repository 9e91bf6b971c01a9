/*
 * A named amount tied to one BillType, through both its BillTypeId key and the virtual BillType
 * navigation property.
 */
namespace Electroid.Models
{
    public partial class OtherTax
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public double Amount { get; set; }
        public int BillTypeId { get; set; }
    
        public virtual BillType BillType { get; set; }
    }
}
