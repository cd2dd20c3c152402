/*
 * Handles a posted form that unlinks a user from a business. It looks up the business and the
 * target user, then requires the signed-in user to have their own venture row for that business.
 * Only then does it delete the target user's venture row and redirect to the page for managing
 * that business's admins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Authorization;
using JalsaVel.Models.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveServiceAdmin(AddServiceAdminForm form)
        {
            Business service = await db.business.FindAsync(form.serviceId);
            if(service == null)
            {
                // An unknown business id gives 404, while an unknown admin id below gives 400.
                return StatusCode(404);
            }
            AppUser user = await _userManager.FindByIdAsync(form.adminId);
            if(user == null)
            {
                return StatusCode(400);
            }
            AppUser curUser = await _userManager.GetUserAsync(User);
            // Any venture that links the caller to this business is enough to allow the removal;
            // without one the request is forbidden.
            Venture checker = await db.ventures.Where(v =>
            v.businessId == form.serviceId
            && v.userId == curUser.Id).FirstOrDefaultAsync();
            if (checker == null)
            {
                return Forbid();
            }
            try
            {
                Venture admin  = await db.ventures.Where(v =>
                v.businessId == form.serviceId
                && v.userId == user.Id).FirstOrDefaultAsync();
                db.ventures.Remove(admin);
                await db.SaveChangesAsync();
                // The business id, email and name go along as route values for the management
                // page.
                return RedirectToAction("ManageServiceAdmin", new SimpleBusinessDetail { id = service.ID, email = service.email, name = service.name });
            }
            catch(Exception e)
            {
                // The empty key attaches the message to the model as a whole rather than to one
                // field.
                ModelState.AddModelError("", "Failed to Remove User From This Business, Try Again");
                return View(form);
            }
        }
    }
}
