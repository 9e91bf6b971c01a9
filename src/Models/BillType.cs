/*
 * Describes a billing type by Type, Area and Month, and links it to the bills, houses, slab
 * details, other taxes and taxation details that use it. The constructor sets each collection to
 * an empty HashSet, so these navigations start non-null on new objects.
 */
namespace Electroid.Models
{
    using System;
    using System.Collections.Generic;
    
    public partial class BillType
    {
        public BillType()
        {
            this.Bills = new HashSet<Bill>();
            this.Houses = new HashSet<House>();
            this.SlabDetails = new HashSet<SlabDetail>();
            this.OtherTaxes = new HashSet<OtherTax>();
            this.TaxationDetails = new HashSet<TaxationDetail>();
        }
    
        public int Id { get; set; }
        public string Type { get; set; }
        public string Area { get; set; }
        public string Month { get; set; }
    
        public virtual ICollection<Bill> Bills { get; set; }
        public virtual ICollection<House> Houses { get; set; }
        public virtual ICollection<SlabDetail> SlabDetails { get; set; }
        public virtual ICollection<OtherTax> OtherTaxes { get; set; }
        public virtual ICollection<TaxationDetail> TaxationDetails { get; set; }
    }
}
