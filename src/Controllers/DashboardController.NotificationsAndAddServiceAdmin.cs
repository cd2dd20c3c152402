/*
 * Serves two dashboard endpoints: an autocomplete of booking and business names tied to the
 * signed-in user, and a post letting a business owner link another user to that business as an
 * admin. The lookup returns JSON labels, while the admin post reports its outcome only through the
 * HTTP status code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {

        public async Task<IActionResult> GetNotification(string term, int reqType)
        {
            var user = await _userManager.GetUserAsync(User);
            string id = await _userManager.GetUserIdAsync(user);

            //0 for eventees, any other value for eventers
            IQueryable<Booking> booking = null;
            IQueryable<Business> business = null;

            // A reqType of 0 treats the user as a customer, taking their bookings and then the
            // businesses holding any of them. Any other value goes through ventures instead,
            // taking the businesses linked to the user and then every booking of those businesses.
            if (reqType == 0)
            {
                booking = db.booking.Where(bk => bk.customerId == id);
                business = db.business.Where(b => (from bk in booking where bk.businessId == b.ID select bk).Any());
            }
            else
            {
                IQueryable<Venture> venture = db.ventures.Where(v => v.userId == id);
                business = db.business.Where(b => (from v in venture where v.businessId == b.ID select v).Any());
                booking = db.booking.Where(b => (from bus in business where bus.ID == b.businessId select bus).Any());
            }

            // Each side is capped at 10 before Union, so at most 20 labels return, and Union drops
            // labels present on both sides, e.g. a booking and a business both named "Hall" give
            // one entry.
            var data = booking.
                Where(b => b.name.Contains(term))
                .Take(10)
                .Select(b => new { label = b.name })
                .Union(business.
                    Where(b => b.name.Contains(term))
                    .Take(10)
                    .Select(b => new { label = b.name })
                );

            return Json(data);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddServiceAdmin(AddServiceAdminForm form)
        {
            var curUser = await _userManager.GetUserAsync(User);
            var user = db.Users.Where((c) => c.Id == form.adminId).FirstOrDefault();
            var business = db.business.Where((b) => b.ID == form.serviceId).FirstOrDefault();

            // Both records must exist and the caller must pass IsOwner on the business's venture,
            // or nothing is written and 201 is returned.
            if (user != null && business != null && UtilityScripts.ControllerUtility.IsOwner(business.venture, curUser.Id))
            {
                Venture newVenture = new Venture();
                newVenture.business = business;
                newVenture.businessId = business.ID;
                newVenture.userId = await _userManager.GetUserIdAsync(user);

                db.ventures.Add(newVenture);

                int result = await db.SaveChangesAsync();
                // This role check runs whether or not result is positive, so the serviceAdmin role
                // is granted once the save returns.
                if (!await _userManager.IsInRoleAsync(user, "serviceAdmin"))
                    await _userManager.AddToRoleAsync(user, "serviceAdmin");
                if (result > 0)
                    Response.StatusCode = 200;
            }
            else
                Response.StatusCode = 201;


            return new StatusCodeResult(Response.StatusCode);
        }
    }
}
