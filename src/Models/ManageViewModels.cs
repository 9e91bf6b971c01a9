/*
 * Form models for account management: one carries a purpose string, the other a phone number
 * validated before binding succeeds.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Electroid.Models
{
    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }

    public class AddPhoneNumberViewModel
    {
        /// <summary>
        /// Required rejects null, empty or whitespace input, and Phone then checks only the format.
        /// </summary>
        [Required]
        [Phone]
        [Display(Name = "Phone Number")]
        public string Number { get; set; }
    }
}
