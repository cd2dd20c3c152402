/*
 * Builds the filter sidebar for a service category. The URL slug in category is mapped to a
 * Category value, and the model carries the slug, the display category list and the amenity names
 * for that category. An unknown or null slug leaves the category at -1 and the amenity list empty.
 */
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class ServiceFilterViewComponent : ViewComponent
    {
        private ControllerUtility utility = new ControllerUtility();

        public async Task<IViewComponentResult> InvokeAsync(string category)
        {
            int cat = -1;

            // Matching is case-sensitive: "EventCenter" doesn't match "eventcenter" and leaves cat
            // at -1.
            switch (category)
            {
                case "eventcenter":
                    cat = (int)Category.EventCenter;
                    break;
                case "entertainment":
                    cat = (int)Category.Entertainment;
                    break;
                case "catering":
                    cat = (int)Category.Catering;
                    break;
                case "decoration":
                    cat = (int)Category.Decoration;
                    break;
                default:
                    break;
            }

            var model = new ServiceFilterSection()
            {
                category = category,
                categoryList = ControllerUtility.GetDisplayCategory(),
                amenities = cat < 0 ? new string[0] : await Task.Run(() => utility.GetAmenityNames(cat).Split('|')),
            };

            return View(model);
        }
    }
}
