// Stand-in for the paid subscription (billing), which is not rebuilt here: every user is unpaid,
// so both calls answer SubscriptionContext.None. Compiled into the site (see README).
using System.Security.Claims;
using JalsaVel.Models;

namespace JalsaVel.ExtensionMethods
{
    public enum SubscriptionContext
    {
        None
    }

    public static class SubscriptionExtensions
    {
        public static SubscriptionContext GetSubscriptionContext(this ClaimsPrincipal principal, AppUser user)
        {
            return SubscriptionContext.None;
        }

        public static SubscriptionContext GetActiveSubscription(this ClaimsPrincipal principal, AppUser user)
        {
            return SubscriptionContext.None;
        }
    }
}
