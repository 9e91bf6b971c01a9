// Stand-in for Microsoft.AspNet.Identity (not served): only the members Electroid calls,
// used by ApplicationUser.GenerateUserIdentityAsync in src/Models/IdentityModels.cs.
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string UserName { get; set; }
    }
}

namespace Microsoft.AspNet.Identity
{
    public class UserManager<TUser> where TUser : EntityFramework.IdentityUser
    {
        public Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            // Adds only the user's id and name claims; the library's claims factory also adds an
            // identity-provider claim.
            var identity = new ClaimsIdentity(authenticationType);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id));
            if (user.UserName != null)
                identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
            return Task.FromResult(identity);
        }
    }
}
