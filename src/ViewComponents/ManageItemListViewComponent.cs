/*
 * Shows the entries of one item list as a paged admin view. The list's items string is parsed into
 * entries, each wrapped with the list ID, and paged. Image lists use the "manageimageitem" view
 * with 20 entries per page; other lists use "manageserviceitem" with 50 per page.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class ManageItemListViewComponent : ViewComponent
    {
        public AppDbContext db;

        public ManageItemListViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int itemId, int page = 1)
        {
            ItemList itemList = db.itemlist.FirstOrDefault(il => il.ID == itemId);

            if (itemList == null)
            {
                // An unknown itemId still renders "manageserviceitem", but with an empty first
                // page of size 20, so the view always gets a paged model.
                return View("manageserviceitem", await PaginatedList<AdminDisplayItem>.CreateListAsync((new List<AdminDisplayItem>()).AsQueryable(), 1, 20));
            }

            ListType listType = itemList.listType;

            var itemStr = await ControllerUtility.ParseItemListString(itemList.items);

            var display = new List<AdminDisplayItem>();

            foreach (var i in itemStr)
            {
                await Task.Run(() =>
                {
                    display.Add(new AdminDisplayItem(i, itemList.ID));
                });
            }

            // Only ListType.image switches view and page size; every other list type falls through
            // to the service view.
            if (listType == ListType.image)
            {
                return View("manageimageitem", await PaginatedList<AdminDisplayItem>.CreateListAsync(display.AsQueryable(), page, 20));
            }

            return View("manageserviceitem", await PaginatedList<AdminDisplayItem>.CreateListAsync(display.AsQueryable(), page, 50));
        }
    }
}
