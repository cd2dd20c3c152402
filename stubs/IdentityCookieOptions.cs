// Stand-in: the Identity 1.x options type IdentityCookieOptions, which no served Identity version
// holds. It carries the one member the site reads; compiled into the site (see README).
namespace Microsoft.AspNetCore.Identity
{
    public class IdentityCookieOptions
    {
        public string ExternalCookieAuthenticationScheme { get; set; } = IdentityConstants.ExternalScheme;
    }
}
