using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        /// <summary>
        /// True when the signed-in user holds a venture of the business.
        /// </summary>
        private bool HoldsVentureOf(int businessId)
        {
            return ControllerUtility.IsOwner(db.ventures.Where(v => v.businessId == businessId), _userManager.GetUserId(User));
        }

        /// <summary>
        /// The service admin's answer form for a booking (type 0 accept, -1 decline, 1 negotiate),
        /// as Account/ConfirmReservationResponse gives the customer's.
        /// </summary>
        public async Task<IActionResult> ConfirmReservationResponse(int? id, int? type)
        {
            if (!id.HasValue || !type.HasValue)
            {
                return new StatusCodeResult(404);
            }
            var booking = await db.booking.FindAsync(id);
            if (booking != null && !HoldsVentureOf(booking.businessId))
            {
                return StatusCode(502);
            }
            return ViewComponent("ServiceAdminReservationResponse", new { id, responseType = type });
        }

        /// <summary>
        /// The service admin's reply, mirroring Account's CustomerAcceptReservation,
        /// CustomerDeclineReservation and CustomerNegotiateReservation in one action: status is
        /// Accepted, Declined or In_Negotiation; a declined booking is not accepted and a booking
        /// in negotiation is not negotiated again, as for the customer.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ServiceAdminReservationReply(ManageReservationResponse response, ReservationStatus status)
        {
            var booking = await db.booking.FindAsync(response.bookingId);
            if (booking == null) return NotFound();
            if (!HoldsVentureOf(booking.businessId)) return StatusCode(502);
            if (status != ReservationStatus.Accepted && status != ReservationStatus.Declined && status != ReservationStatus.In_Negotiation) return BadRequest();
            if (status == ReservationStatus.Accepted && booking.status == ReservationStatus.Declined) return Forbid();
            if (status == ReservationStatus.In_Negotiation && booking.status == ReservationStatus.In_Negotiation) return Forbid();

            booking.status = status;
            db.bookingResponse.Add(new ReservationResponse
            {
                bookingId = booking.ID,
                responder = ResponderType.ServiceAdmin,
                status = status,
                reason = response.reason,
                offeredPrice = response.offeredPrice,
                created = DateTime.Now
            });
            await db.SaveChangesAsync();
            return RedirectToAction("Booking", new { id = booking.ID });
        }

        /// <summary>
        /// The admins of a service and a form for a user's email (RemoveServiceAdmin comes back
        /// here with the service's id, email and name).
        /// </summary>
        public IActionResult ManageServiceAdmin(SimpleBusinessDetail service)
        {
            if (!HoldsVentureOf(service.id))
            {
                return StatusCode(502);
            }
            return View(service);
        }

        /// <summary>
        /// Answers the ManageServiceAdmin form with the ConfirmUserAction view component.
        /// </summary>
        public IActionResult ConfirmUserAction(UserAction userAction)
        {
            // not named action: the route value "action" would become the binding prefix
            return ViewComponent("ConfirmUserAction", new { action = userAction });
        }
    }
}
