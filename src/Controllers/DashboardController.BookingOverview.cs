/*
 * Serves the signed-in user's bookings and businesses: each action resolves the current user id
 * and scopes queries to businesses linked to that user through ventures. CreateBookingOverview
 * filters and pages bookings into a partial view. Booking shows one booking with its newest
 * response after an ownership check, and BookingSearch returns business name suggestions as JSON.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        public async Task<IActionResult> CreateBookingOverview(BookingFilter filter)
        {
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);
            // These queries stay composable, so ventures, businesses and bookings are narrowed in
            // one database query rather than loaded step by step.
            var venture = db.ventures.Where(v => v.userId == id);
            var business = db.business.Where(b => venture.Any(v => v.businessId == b.ID));
            var result = db.booking.Where(bk => business.Any(b => b.ID == bk.businessId));
            result = ControllerUtility.FilterBooking(filter, business, result);
            // Each booking is paired with its business; AsNoTracking keeps this read-only listing
            // out of the change tracker.
            var process = result.AsNoTracking().Select(bk => new ListBooking(bk, db.business.FirstOrDefault(b => b.ID == bk.businessId)));
            // An unset page arrives as 0 and is treated as the first page; pages hold 10 bookings.
            int page = (filter.page == 0) ? 1 : filter.page;
            var list = await PaginatedList<ListBooking>.CreateAsync(process, page, 10);
            return PartialView("_ServiceBookingList", list);
        }
        public async Task<IActionResult> Booking(int id)
        {
            if (id == -1)
                return StatusCode(400);
            var model = await db.booking.FindAsync(id);
            if (model == null)
                return StatusCode(404);
            var business = await db.business.FindAsync(model.businessId);
            var venture = db.ventures.Where(v => v.businessId == business.ID);
            var user = await _userManager.GetUserAsync(User);
            var curUserId = await _userManager.GetUserIdAsync(user);
            // Ownership is decided from the ventures that link this booking's business to users,
            // compared against the current user id.
            bool check = ControllerUtility.IsOwner(venture, curUserId);
            if (!check)
                return StatusCode(502);
            var details = new BookingDetails(model, business);
            // Only the most recent response by creation time is shown.
            var resp = await db.bookingResponse.Where(r => r.bookingId == model.ID).OrderByDescending(r => r.created).FirstOrDefaultAsync();
            if (resp != null) details.response = new ManageReservationResponse(resp);
            return View(details);
        }
        public async Task<IActionResult> BookingSearch(string term)
        {
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);
            var list = db.ventures.Where(v => v.userId == id);
            var result = db.business.Where(b => list.Any(v => v.businessId == b.ID));
            // Matching ignores case, and names where the term appears earlier rank first, so for
            // "hall", "Hall A" (index 0) precedes "Grand Hall" (index 6); at most 10 are kept.
            result = result.Where(s => s.name.ToLower().Contains(term.ToLower())).OrderBy(s => s.name.ToLower().IndexOf(term.ToLower())).Take(10);
            var process = result.AsNoTracking().Select(s => new Suggestion<string>(s.ID, s.name));
            return Json(process);
        }
    }
}
