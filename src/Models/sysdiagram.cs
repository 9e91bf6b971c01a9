/*
 * A plain data entity pairing an integer diagram id with a name.
 */
namespace Electroid.Models
{
    public partial class sysdiagram
    {
        public int diagram_id { get; set; }
        public string name { get; set; }
    }
}
