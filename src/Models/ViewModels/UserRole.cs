/*
 * Enumerates four user roles, from SuperAdmin, valued zero, to Regular, valued three.
 */
using JalsaVel.Controllers;

namespace JalsaVel.Models.ViewModels
{
    public enum UserRole
    {
        SuperAdmin,
        Admin,
        Owner,
        Regular
    }
}
