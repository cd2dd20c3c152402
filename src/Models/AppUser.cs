/*
 * Extends the Identity user with a creation time, set to local DateTime.Now whenever an instance
 * is constructed, and collections of the user's ventures and role links.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;

namespace JalsaVel.Models
{
    public class AppUser : IdentityUser
    {
        public AppUser()
        {
            this.created = DateTime.Now;
        }
        public DateTime created { get; set; }
        public virtual ICollection<Venture> venture { get; set; }
        public virtual ICollection<IdentityUserRole<string>> Roles { get; set; }
    }
}
