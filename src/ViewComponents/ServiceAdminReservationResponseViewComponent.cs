/*
 * Chooses the view for a service admin's reply to a booking. The booking is read without tracking
 * and projected to DisplayCustomerBookingInfo. An accepted, declined or cancelled booking gets its
 * matching "Already..." view whatever reply was requested. Otherwise responseType picks the
 * Accept, Decline or Negotiate view.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace JalsaVel.ViewComponents
{
    public class ServiceAdminReservationResponseViewComponent : ViewComponent
    {
        private readonly AppDbContext db;

        public ServiceAdminReservationResponseViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int? id, int? responseType)
        {
            // The 403 result is passed as the model of the default view, not returned as an HTTP
            // status, so the view still renders.
            if (id == null || responseType == null)
                return View(new StatusCodeResult(403));

            // AsNoTracking fits because the booking is only read for display here.
            var booking = db.booking.AsNoTracking().Where(bk => bk.ID == id);

            // Runs the Where and Select as one query and yields null when no booking has this ID.
            DisplayCustomerBookingInfo info = await booking.Select(bk => new DisplayCustomerBookingInfo(bk)).FirstOrDefaultAsync();

            if (info == null)
                return View(new NotFoundResult());

            // Final states are checked first, so a booking that was already handled can't reach
            // the Accept, Decline or Negotiate views.
            switch (info.status)
            {
                case ReservationStatus.Accepted:
                    return View("AlreadyAccepted", info);
                case ReservationStatus.Declined:
                    return View("AlreadyDeclined", info);
                case ReservationStatus.Cancelled:
                    return View("AlreadyCancelled", info);
                default:
                    try
                    {
                        // Reply codes: 0 is accept, -1 is decline and 1 is negotiate.
                        if (responseType == 0)
                            return View("Accept", info);
                        else if (responseType == -1)
                            return View("Decline", info);
                        else if (responseType == 1)
                            return View("Negotiate", info);
                    }
                    catch (System.Exception) { }

                    // Any other responseType lands here and gets the default view with no model.
                    return View();
            }
        }
    }
}
