/*
 * Builds the dashboard menu's view model from the signed-in user's roles and renders the
 * component's default view with it. The request's HttpContext is captured once in the constructor,
 * and its User is resolved to an AppUser before three separate role checks set the menu flags.
 */
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class DashboardMenuViewComponent : ViewComponent
    {
        private readonly HttpContext http;
        private readonly UserManager<AppUser> _userManager;
        private readonly RoleManager<IdentityRole> _roleManager;

        public DashboardMenuViewComponent(IHttpContextAccessor accessor, UserManager<AppUser> userManager, RoleManager<IdentityRole> roleManager)
        {
            http = accessor.HttpContext;
            _userManager = userManager;
            _roleManager = roleManager;
        }

        public async Task<IViewComponentResult> InvokeAsync()
        {
            DashboardMenu menu = new DashboardMenu();
            // GetUserAsync resolves the request's claims principal to a stored user; anonymous or
            // unknown users yield null, so every menu flag stays at its default.
            var user = await _userManager.GetUserAsync(http.User);
            if (user != null)
            {
                // Each role is checked on its own, so a user in several roles gets several flags
                // set.
                menu.isAdmin = await _userManager.IsInRoleAsync(user, "admin");
                menu.isSuper = await _userManager.IsInRoleAsync(user, "super");
                menu.isServiceAdmin = await _userManager.IsInRoleAsync(user, "serviceAdmin");
            }

            return View(menu);
        }
    }
}
