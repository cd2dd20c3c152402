using JalsaVel.Controllers;

namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// The default value is SuperAdmin, because it is the value 0.
    /// </summary>
    public enum UserRole
    {
        SuperAdmin,
        Admin,
        Owner,
        Regular
    }
    /// <summary>
    /// This form is used both to add and to remove a service admin.
    /// </summary>
    public class AddServiceAdminForm
    {
        public int serviceId { get; set; }
        public string adminId { get; set; }
    }
}
