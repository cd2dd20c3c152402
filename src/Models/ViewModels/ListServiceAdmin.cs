/*
 * Holds one user's id and email, with a service id, for a row in a service's admin list. The
 * constructor leaves serviceName unset, so it stays null unless a caller assigns it.
 */
namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// One admin of a service.
    /// </summary>
    public class ListServiceAdmin
    {
        public string id { get; set; }
        public string email { get; set; }
        public int serviceId { get; set; }
        public string serviceName { get; set; }

        public ListServiceAdmin(AppUser user, int serviceId)
        {
            this.id = user.Id;
            this.email = user.Email;
            this.serviceId = serviceId;
        }
    }
}
