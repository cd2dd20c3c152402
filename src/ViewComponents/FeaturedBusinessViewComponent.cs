/*
 * Renders featured businesses from the fixed "featuredlist" item list. Results can be narrowed by
 * category and capped in count. The list supplies string ids that select businesses from a
 * read-only query. Optional category and count filters are then added, and each result is wrapped
 * in a FeaturedItem for the view.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    [ViewComponent]
    public class FeaturedBusinessViewComponent:ViewComponent
    {
        private readonly AppDbContext db;
        public FeaturedBusinessViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(string category, int maxItems = 0)
        {
            ItemList list = db.itemlist.FirstOrDefault(il => il.docName == "featuredlist");
            if (list == null)
            {
                return View();
            }

            var itemId = await list.GetItemIdAsync();
            var serviceQuery = db.business
                .AsNoTracking()
                .Where(b => itemId.Contains(b.ID.ToString()));
            // Both "all" and a null or empty category skip filtering.
            if (category != "all" && !string.IsNullOrEmpty(category))
            {
                // The category is lowercased before the substring test, and the argument is used
                // as given. For example, category "Catering" with the argument "cater" matches.
                serviceQuery = serviceQuery.Where(b => b.category.ToString().ToLower().Contains(category));
            }
            // Take runs after the category filter, so the cap counts only matching businesses. A
            // maxItems of zero or less means no limit.
            if (maxItems > 0) serviceQuery = serviceQuery.Take(maxItems);
            
            var featured = new List<FeaturedItem>();
            foreach (var service in serviceQuery) {
                featured.Add(new FeaturedItem(service));
            }
            return View(featured);
        }
    }
}
