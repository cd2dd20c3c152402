/*
 * Renders the images of a business as AdminImageItem entries for one item list. Both the list and
 * the business must be given and found; otherwise the view receives an empty list. The image
 * string of the business is split by ControllerUtility.FilterString, and each piece is paired with
 * the list's items string and both ids.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class ListServiceImageItemViewComponent : ViewComponent
    {
        private readonly AppDbContext db;

        public ListServiceImageItemViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int? listId, int? serviceId)
        {
            if (listId == null || serviceId == null)
            {
                return View(new System.Collections.Generic.List<AdminImageItem>());
            }

            ItemList itemList = await Task.Run(() => db.itemlist.FirstOrDefault(il => il.ID == listId));

            Business business = await Task.Run(() => db.business.FirstOrDefault(b => b.ID == serviceId));

            // Either id may match no row, and both are needed to build the items, so a missing
            // record gives the same empty model as a missing id.
            if (itemList == null || business == null)
            {
                return View(new System.Collections.Generic.List<AdminImageItem>());
            }

            var images = ControllerUtility.FilterString(business.images);

            var items = new System.Collections.Generic.List<AdminImageItem>();

            foreach (var i in images)
            {
                await Task.Run(() =>
                {
                    // The list's raw items string is passed whole with each image, leaving the
                    // AdminImageItem constructor to compare the image against it.
                    items.Add(new AdminImageItem(i, itemList.items, listId.Value, serviceId.Value));
                });
            }

            return View(items);
        }
    }
}
