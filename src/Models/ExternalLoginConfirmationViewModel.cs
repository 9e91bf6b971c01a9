/*
 * Three view models for login and password forms; Email is required in two of them, and
 * ForgotPasswordViewModel also checks its format with EmailAddress, while ReturnUrl carries no
 * attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Electroid.Models
{
    public class ExternalLoginConfirmationViewModel
    {
        [Required]
        [Display(Name = "Email")]
        public string Email { get; set; }
    }


    public class ExternalLoginListViewModel
    {
        public string ReturnUrl { get; set; }
    }


    public class ForgotPasswordViewModel
    {
        [Required]
        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }
    }

}
