/*
 * Lists what the signed-in user owns: the businesses linked to their id through venture rows, and
 * the bookings for those businesses. Both actions look up the user's id and build a business query
 * matched against that user's ventures. They then narrow it by a keyword or a service id, project
 * the rows to listing models and page them ten at a time. SearchBusiness returns a partial view;
 * ViewBookings returns a full view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Threading.Tasks;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        public async Task<IActionResult> SearchBusiness(BusinessFilter filter)
        {
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);
            var ventures = db.ventures.Where(v => v.userId == id);
            // ventures stays an unexecuted query, so Any is composed into this query as a subquery
            // rather than loading the venture rows first.
            var businesses = db.business.Where(b => ventures.Any(v => v.businessId == b.ID));
            if (!String.IsNullOrEmpty(filter.keyword))
            {
                businesses = ControllerUtility.BusinessKeywordSearch(businesses, filter.keyword.ToLower());
                // A new keyword comes from the search form without a page and restarts paging at the
                // first page; the pager's links carry the keyword with the page they ask for.
                if (filter.page == 0) filter.page = 1;
            }

            var selection = businesses.Select(b => new BusinessListing(b));

            int size = 10;
            // A request without a page binds 0, which maps to the first page; page=3 stays 3.
            int currentPage = (filter.page == 0) ? 1 : filter.page;
            PaginatedList<BusinessListing> paginatedBusinesses = await PaginatedList<BusinessListing>.CreateAsync(
                selection.AsNoTracking(), currentPage, size
            );
            
            return PartialView("_ListBusiness", paginatedBusinesses);
        }

        //paginated booking
        public async Task<IActionResult> ViewBookings(int page, int serviceId)
        {
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);

            var ventures = db.ventures.Where(v => v.userId == id);
            
            var business = db.business.Where(b => ventures.Any(v => v.businessId == b.ID));
            // Any serviceId of -1 or below keeps all of the user's businesses. Other values keep
            // only that ID, and only if the user owns it, because the ventures match still
            // applies.
            if (serviceId > -1) {
                business = business.Where(b => b.ID == serviceId);
            }
            
            var bookings = db.booking.Where(bk => business.Any(b => b.ID == bk.businessId));

            // Each booking is paired with its business by businessId for display.
            var selection = bookings.AsNoTracking()
                .Select(bk => new ListBooking(bk,
                    db.business.FirstOrDefault(b => b.ID == bk.businessId)));

            var paginatedBookings = await PaginatedList<ListBooking>.CreateAsync(
                selection , page, 10
            );

            return View(paginatedBookings);
        }
    }
}
