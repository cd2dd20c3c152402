/*
 * Chooses the view a customer sees when responding to a reservation. It loads the booking and its
 * business without change tracking and builds a BookingDetails model. It then attaches the most
 * recent response. Bookings already accepted, declined or cancelled go to matching "Already"
 * views. Otherwise the numeric responseType picks the response view. A missing id or booking
 * passes a result object to the default view as its model.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace JalsaVel.ViewComponents
{
    public class CustomerReservationResponseViewComponent : ViewComponent
    {
        readonly AppDbContext db;

        public CustomerReservationResponseViewComponent(AppDbContext context)
        {
            db = context;
        }

        public async Task<IViewComponentResult> InvokeAsync(int? id, int? responseType)
        {
            if (!id.HasValue || !responseType.HasValue)
            {
                return View(new StatusCodeResult(StatusCodes.Status403Forbidden));
            }
            var booking = await db.booking.AsNoTracking().Where(bk=>bk.ID==id).FirstOrDefaultAsync();
            if(booking == null){
                return View(new NotFoundResult());
            }
            // If the business is missing, null is passed into BookingDetails as is.
            var business = await db.business.AsNoTracking()
                .Where(b=>b.ID==booking.businessId).FirstOrDefaultAsync();

            var detailsModel = await Task.Run<BookingDetails>(()=>new BookingDetails(booking,business));
            // Only the newest response by created time is attached; with two responses, the later
            // one wins.
            var resp = await db.bookingResponse
                .Where(r=>r.bookingId == booking.ID).OrderByDescending(r=>r.created)
                .FirstOrDefaultAsync();
            if (resp != null) detailsModel.response = new ManageReservationResponse(resp);
            if(detailsModel == null){
                return View(new NotFoundResult());
            }
            // A settled status takes precedence over responseType, so an accepted booking
            // requested with -1 still shows "AlreadyAccepted".
            switch(detailsModel.status){
                case ReservationStatus.Accepted:
                    return View("AlreadyAccepted", detailsModel);
                case ReservationStatus.Declined:
                    return View("AlreadyDeclined", detailsModel);
                case ReservationStatus.Cancelled:
                    return View("AlreadyCancelled", detailsModel);
            }
            // The codes are 0 new, 1 accept, -1 decline, 2 negotiate and -2 cancel. Any other
            // value, such as 3, falls through to the default view below.
            try{
                if (responseType == 0)
                    return View("NewResponse", detailsModel);
                if(responseType == 1){
                    return View("Accept",detailsModel);
                }
                if(responseType == -1){
                    return View("Decline",detailsModel);
                }
                if(responseType == 2){
                    return View("Negotiate",detailsModel);
                }
                if(responseType == -2){
                    return View("Cancel", detailsModel);
                }
            }catch(Exception){}
            return View();
        }
    }
}
