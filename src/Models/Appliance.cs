/*
 * A plain data entity with an integer key and a name, and no behaviour.
 */
namespace Electroid.Models
{
    public partial class Appliance
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
