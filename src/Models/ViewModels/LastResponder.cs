/*
 * Names who replied last: customer, service admin or admin; Customer is the default.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace JalsaVel.Models.ViewModels
{
    public enum LastResponder
    {
        Customer,
        ServiceAdmin,
        Admin
    }
}
