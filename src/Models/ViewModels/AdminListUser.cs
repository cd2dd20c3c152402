/*
 * Flattens a user into an admin table row; email shows the UserName, and owner is "Yes" or "No"
 * from isOwner.
 */
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    public class AdminListUser
    {
        public string id { get; set; }
        public string email { get; set; }
        public string owner { get; set; }
        public string created { get; set; }

        public AdminListUser()
        {
        }

        public AdminListUser(AppUser user, bool isOwner)
        {
            this.id = user.Id;
            this.email = user.UserName;
            this.owner = isOwner ? "Yes" : "No";
        }
    }
}
