/*
 * Defines the application's Identity user type, which builds its sign-in claims identity by
 * delegating to the UserManager with the ApplicationCookie authentication type.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Data.Entity;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace Electroid.Models
{
    public class ApplicationUser : IdentityUser
    {
        /// <summary>
        /// Returns the identity exactly as the manager creates it; no extra claims are added here.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = await manager.CreateIdentityAsync(this, "ApplicationCookie");
            return userIdentity;
        }
    }
}
