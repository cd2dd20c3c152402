/*
 * Renders the list of users linked to one business through its ventures. The business is found by
 * serviceId, its ventures select the user ids, and each matching user becomes a ListServiceAdmin
 * carrying the business id. A null serviceId or any failure while querying gives the view an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace JalsaVel.ViewComponents
{
    [ViewComponent]
    public class ListServiceAdminViewComponent : ViewComponent
    {
        private readonly AppDbContext db;

        public ListServiceAdminViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int? serviceId)
        {
            if (serviceId != null)
            {
                // Yields null when no business has this ID. The queries below are composed from it
                // but only run when enumerated inside the try.
                Business business = await Task.Run(() => db.business.FirstOrDefault(b => b.ID == serviceId));

                try
                {
                    IQueryable<Venture> venture = await Task.Run(() => db.ventures.Where(v => v.businessId == business.ID));

                    // Composes the venture query into a user query: a user is kept if any venture
                    // of this business has their Id as userId.
                    var admins = await Task.Run(() => db.Users.Where(u => venture.Any(v => v.userId == u.Id)));

                    var adminList = new List<ListServiceAdmin>();

                    // Enumeration runs the database query here, so errors from it reach the catch
                    // below.
                    foreach (AppUser admin in admins)
                    {
                        adminList.Add(new ListServiceAdmin(admin, business.ID));
                    }


                    return View(await Task.Run(() => adminList));
                }
                catch (Exception)
                {
                    return View(new List<ListServiceAdmin>());
                }
            }

            return View(new List<ListServiceAdmin>());
        }
    }
}
