/*
 * Renders the businesses named in a stored item list, looked up by its docName, as featured items.
 * The list yields its item ids asynchronously, and the ids filter a read-only business query. Each
 * matching business is wrapped in a FeaturedItem for the view.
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
    public class FeatureServiceListViewComponent : ViewComponent
    {
        private readonly AppDbContext db;

        public FeatureServiceListViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(string listName)
        {
            // A missing list renders the default view with no model.
            ItemList list = db.itemlist.FirstOrDefault(il => il.docName == listName);
            if (list == null)
            {
                return View();
            }

            var itemId = await list.GetItemIdAsync();
            // Ids are compared as strings against each business ID's string form. No ordering is
            // applied, so businesses come in the database's order, not the list's.
            var serviceQuery = db.business
                .AsNoTracking()
                .Where(b => itemId.Contains(b.ID.ToString()));
            
            var featured = new List<FeaturedItem>();
            // Enumerating the query is what runs it against the database.
            foreach (var service in serviceQuery) {
                featured.Add(new FeaturedItem(service));
            }
            return View(featured);
        }
    }
}
