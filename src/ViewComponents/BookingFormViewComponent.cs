/*
 * Builds the booking form for one service. With no service id it returns an empty form that shows
 * the location. Otherwise it loads the business, the signed-in user and that user's saved draft
 * for the business. It fills the form from the draft only when all three exist, and otherwise
 * shows a blank form priced at the business price. The business category decides whether the
 * location is shown.
 */
using System;
using JalsaVel.Data.Context;
using JalsaVel.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq;
using JalsaVel.Models.ViewModels;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents{
    public class BookingFormViewComponent : ViewComponent{
        readonly AppDbContext db;

        readonly UserManager<AppUser> _userManager;

        readonly HttpContext http;

        public BookingFormViewComponent(AppDbContext context, Microsoft.AspNetCore.Identity.UserManager<AppUser> userManager,
            IHttpContextAccessor accessor){
            db = context;
            _userManager = userManager;
            http = accessor.HttpContext;
        }

        public async Task<IViewComponentResult> InvokeAsync(int? serviceId){
            if(serviceId == null){
                return View(new BookingForm{
                    businessid = serviceId.GetValueOrDefault(),
                    displayLocation = true
                });
            }
            var business = await db.business.FindAsync(serviceId);
            var user = await _userManager.GetUserAsync(http.User);
            // With no signed-in user the id is empty; the draft found with it is never used,
            // because the check below also requires a user.
            var id = user == null ? "" : await _userManager.GetUserIdAsync(user);
            var bkd = await db.bookingDraft.FirstOrDefaultAsync(bkd=>bkd.businessId==serviceId&&bkd.customerId ==id);
            // An unknown business shows the location. The category is lowercased first, so
            // "EventCenter" becomes "eventcenter" and hides it.
            var displayLocation = business==null ?
                 true : DisplayLocation(business.category.ToString().ToLower());
            if(bkd == null || business == null || user == null){
                return View(new BookingForm{
                    businessid = serviceId.Value,
                    displayLocation = displayLocation,
                    bookingprice = business == null ? 0 : business.price
                });
            }
            var draft = new BookingForm(bkd);
            // A draft price below 1, such as 0, is replaced by the current business price.
            draft.bookingprice = draft.bookingprice < 1 ? business.price : draft.bookingprice;
            // The requested id overrides whatever business id the draft carried.
            draft.businessid = serviceId.Value;
            draft.displayLocation = displayLocation;
            return View(draft);
        }

        /// <summary>
        /// Only the exact lowercase value "eventcenter" hides the location; every other category
        /// shows it.
        /// </summary>
        private bool DisplayLocation(string category){
            switch (category){
                case "eventcenter":
                    return false;
                default:
                    return true;
            }
        }



    }
}
