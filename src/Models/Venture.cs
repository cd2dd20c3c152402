/*
 * Links one user to one business by userId and businessId, with an admin approval flag; user and
 * business are plain fields, not properties.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;

namespace JalsaVel.Models
{
    public class Venture
    {
        public int ID { get; set; }
        public string userId { get; set; }
        public int businessId { get; set; }
        public bool approvedByAdmin { get; set; }
        public AppUser user;
        public Business business;
    }
}
