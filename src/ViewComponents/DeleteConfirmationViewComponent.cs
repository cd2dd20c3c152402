/*
 * Chooses and fills one of three delete-confirmation views: for a user, a business or a booking.
 * InvokeAsync picks the branch from its arguments, loads the matching records through the database
 * context or UserManager, and wraps them in an admin list view model. If building a business or
 * booking model throws, an empty model is passed instead, so the view still renders.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class DeleteConfirmationViewComponent : ViewComponent
    {
        private readonly AppDbContext db;
        private readonly UserManager<AppUser> _userManager;
        private readonly HttpContext http;

        public DeleteConfirmationViewComponent(AppDbContext context, UserManager<AppUser> userManager, IHttpContextAccessor accessor)
        {
            db = context;
            _userManager = userManager;
            http = accessor.HttpContext;
        }

        public async Task<IViewComponentResult> InvokeAsync(int itemId = 0, string itemType = "", string userId = "")
        {
            // The user branch wins whenever no item id is given or a userId is supplied, even if
            // itemType is also set. For example, itemId 5 with userId "abc" still shows the user
            // confirmation.
            if (itemId == 0 || !string.IsNullOrEmpty(userId))
            {
                var user = await GetUserDetails(userId);
                return View("DeleteUserConfirmation", user);
            }
            
            if (itemType == "business")
            {
                var bus = await Task.Run(() => db.business.Find(itemId));
                // Any exception from building the display model falls back to an empty
                // AdminListBusiness rather than failing the component.
                try
                {
                    var display = new AdminListBusiness(bus);
                    return View("DeleteServiceConfirmation", display);
                }
                catch (Exception e)
                {
                    return View("DeleteServiceConfirmation", new AdminListBusiness());
                }
            }
            else if (itemType == "booking")
            {
                var booking = await Task.Run(async () => await db.booking.FindAsync(itemId));
                try
                {
                    // If FindAsync found no booking, reading booking.businessId throws here, and
                    // the catch below supplies an empty AdminListBooking.
                    var bus = await Task.Run(async () => await db.business.FindAsync(booking.businessId));
                    var display = new AdminListBooking(booking, bus);
                    return View("DeleteBookingConfirmation", display);
                }
                catch (Exception e)
                {
                    return View("DeleteBookingConfirmation", new AdminListBooking());
                }
            }
            // Reached for an item id with an itemType other than "business" or "booking"; the
            // default view is rendered with no model.
            return View();
        }

        /// <summary>
        /// Returns an empty AdminListUser when no user has this id, so the view always receives a
        /// model.
        /// </summary>
        private async Task<AdminListUser> GetUserDetails(string id)
        {
            var user = await _userManager.FindByIdAsync(id);
            if (user == null)
            {
                return new AdminListUser();
            }

            return new AdminListUser(user, false);
        }
    }
}
