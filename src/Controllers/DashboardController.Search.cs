/*
 * Returns, as JSON, the names of businesses linked to the signed-in user's ventures whose names
 * contain the search term. The user's id first narrows the ventures, and those ventures then
 * narrow the businesses.
 */
using JalsaVel.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        [HttpGet]
        public async Task<IActionResult> Search(string term)
        {
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);

            var list = from v in db.ventures
                       where v.userId == id
                       select v;

            // A business qualifies only if at least one of the user's ventures points to it by
            // businessId and its name contains term.
            var business = from b in db.business
                           where list.Where(l => l.businessId == b.ID).Any()
                               && b.name.Contains(term)
                           select b;

            // Each match becomes an object with a single label property holding the business name.
            var labels = from r in business
                         select new { label = r.name };

            return Json(labels);
        }
    }
}
