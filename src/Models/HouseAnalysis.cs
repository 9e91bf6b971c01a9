/*
 * Pairs a house name with an integer count of units, under the property name untis.
 */
using System.Web;

namespace Electroid.Models
{
    public class HouseAnalysis
    {
        public string houseName { get; set; }
        public int untis { get; set; }
    }
}
