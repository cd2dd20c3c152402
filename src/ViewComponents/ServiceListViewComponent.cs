/*
 * Renders one page of approved businesses as BusinessListing entries. A caller can pass a ready
 * paged list, which is shown as is. Otherwise the approved businesses are narrowed by an optional
 * filter with the amenity table and the first page is built.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class ServiceListViewComponent : ViewComponent
    {
        private readonly AppDbContext db;

        public ServiceListViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(BusinessFilter filter = null, PaginatedList<BusinessListing> list = null)
        {
            // A supplied list takes precedence, and any filter passed with it is ignored.
            if (list != null)
            {
                return View(list);
            }

            // filter data project to business listing
            var business = db.business.AsNoTracking().Where(b => b.approved == true);

            // The whole amenity table is handed to FilterBusiness as a query for matching filter
            // amenities.
            var amenities = db.amenities.AsNoTracking().Select(a => a);

            if(filter != null)
            {
                business = ControllerUtility.FilterBusiness(business, amenities, filter);
            }
            
            var bus = business.Select(b => new BusinessListing(b));

            // do pagination

            return View(await PaginatedList<BusinessListing>.CreateAsync(bus, 1, 10));
        }
    }
}
