/*
 * Serves a business's read-only detail page and its pre-filled edit form to the signed-in user.
 * Each action first checks that a ventures row links the current user to the business. It then
 * loads the business's policy and amenities and passes them to helper methods that build the view
 * model. Details also attaches approved reviews, and a missing id gives status 400.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using SendGrid;
using SendGrid.Helpers.Mail;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Hosting;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        public async Task<IActionResult> Details(int? id)
        {
            if (!id.HasValue)
            {
                return new StatusCodeResult(400);
            }

            try
            {
                var business = await db.business.FindAsync(id);
                // Where builds a deferred query, so the database is read only when the result is
                // enumerated. Only ventures approved by an admin are included, so an unapproved
                // owner fails the check below.
                var ventures = await Task.Run(() => db.ventures.Where(x => x.businessId == id && x.approvedByAdmin == true));

                var user = await _userManager.GetUserAsync(User);
                var userId = await _userManager.GetUserIdAsync(user);
                // A failed ownership check returns 400 rather than a forbidden status.
                if (!ControllerUtility.IsOwner(ventures, userId))
                {
                    return new StatusCodeResult(400);
                }
                // If FindAsync returned null, reading business.ID throws, and the catch below
                // turns that into a redirect.
                var policy = await db.policy
                    .FirstOrDefaultAsync(p => p.businessId == business.ID);
                var busmodel = new BusinessDetail(business, policy);
                var amenit = await db.amenities
                    .FirstOrDefaultAsync(m => m.businessId == business.ID);
                busmodel.amenities = utility.BindAmenitiesToModel(amenit);

                // reviews
                var reviews = await db.reviews
                    .Where(r => r.businessID == id && r.approved)
                    .ToListAsync();
                busmodel.reviews = utility.GetReviews(reviews);

                return View(busmodel);
            }
            catch
            {
                // Any failure while loading, including an unknown id, redirects to Index instead
                // of returning an error status.
                return RedirectToAction("Index");
            }
        }

        [HttpGet]
        [AuthorizeAttribute(Roles = "regular")]
        public async Task<IActionResult> Edit(int? id)
        {
            if (!id.HasValue)
            {
                return new StatusCodeResult(400);
            }

            var business = await db.business.FindAsync(id);
            var user = await _userManager.GetUserAsync(User);
            var userId = await _userManager.GetUserIdAsync(user);
            // Unlike Details, any venture linking this user and business counts, whether approved
            // or not.
            var venture = await db.ventures
                .FirstOrDefaultAsync(v => v.businessId == id && v.userId == userId);
            if (venture == null)
            {
                return new StatusCodeResult(400);
            }

            // Ownership is checked first, so an unknown id with no venture gives 400; 404 appears
            // only when a venture exists but its business does not.
            if (business == null)
            {
                return new StatusCodeResult(404);
            }
            var busModel = utility.BindEditBusinessModel(business);

            // Policy info
            var policy = await db.policy
                  .FirstOrDefaultAsync(m => m.businessId == business.ID);
            busModel = utility.BindPolicyToModel(busModel, policy);

            // Amenities info
            var amenit = await db.amenities
                .FirstOrDefaultAsync(m => m.businessId == business.ID);
            busModel.amenities = utility.BindAmenitiesToModel(amenit);

            return View(busModel);
        }
    }
}
