/*
 * Loads one business by id and renders its gallery item detail. The item argument is passed
 * unchanged into the ViewGalleryItem model. When no business has that id, an empty model is
 * rendered instead.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class GalleryItemDetailViewComponent : ViewComponent
    {
        private AppDbContext db;

        public GalleryItemDetailViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int id, string item)
        {
            // FirstOrDefault is synchronous, so it is wrapped in Task.Run to be awaited.
            var service = await Task.Run(() => db.business.FirstOrDefault(b => b.ID == id));
            if (service == null)
            {
                return View(new ViewGalleryItem());
            }

            return View(new ViewGalleryItem(service, item));
        }
    }
}
