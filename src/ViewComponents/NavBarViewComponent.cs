/*
 * Picks the "Home" navigation bar view only when controller is exactly "home" (case-sensitive) and
 * the default view otherwise.
 */
using Microsoft.AspNetCore.Mvc;

namespace JalsaVel.ViewComponents
{
    public class NavBarViewComponent : ViewComponent
    {
        public IViewComponentResult Invoke(string controller)
        {
            if (string.IsNullOrEmpty(controller) || controller != "home")
                return View();

            return View("Home");
        }
    }
}
