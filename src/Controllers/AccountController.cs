using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using JalsaVel.Models;
using Microsoft.Extensions.Logging;
using JalsaVel.Services;
using JalsaVel.Data.Context;
using JalsaVel.Models.ViewModels;
using JalsaVel.ExtensionMethods;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    [Authorize(Roles = "regular, serviceAdmin, admin")]
    public class AccountController : Controller
    {
        AppDbContext db;

        private readonly UserManager<AppUser> _userManager;
        private readonly SignInManager<AppUser> _signInManager;
        private readonly IEmailSender _emailSender;
        private readonly ISmsSender _smsSender;
        private readonly ILogger _logger;
        private readonly string _externalCookieScheme;

        public AccountController(
            AppDbContext context,
            UserManager<AppUser> userManager,
            SignInManager<AppUser> signInManager,
            IOptions<IdentityCookieOptions> identityCookieOptions,
            IEmailSender emailSender,
            ISmsSender smsSender,
            ILoggerFactory loggerFactory)
        {
            _userManager = userManager;
            _signInManager = signInManager;
            _externalCookieScheme = identityCookieOptions.Value.ExternalCookieAuthenticationScheme;
            _emailSender = emailSender;
            _smsSender = smsSender;
            _logger = loggerFactory.CreateLogger<AuthController>();
            db = context;
        }
        //
        // GET: /Account/
        public async Task<IActionResult> Index()
        {
            var user = await _userManager.GetUserAsync(User);
            UserInfo info = new UserInfo 
            {
                email = user.Email
            };

            return View(info);
        }

        public async Task<IActionResult> EditAccount()
        {
            var user = await _userManager.GetUserAsync(User);
            UserInfo info = new UserInfo
            {
                email = user.Email
            };
            return View(info);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditAccount(EditUser userEdit)
        {
            //If Model has errors return back to Index
            if (!ModelState.IsValid)
            {
                return RedirectToAction("Index");
            }

            //Check and ensure emails match
            if (userEdit.email != userEdit.confirmemail)
            {
                userEdit.password = "";
                userEdit.confirmemail = "";
                return View(userEdit);
            }

            //If still here update the user

            try
            {
                var user = await _userManager.GetUserAsync(User);
                user.Email = userEdit.email;
                user.UserName = userEdit.email;
                var result = await _userManager.UpdateAsync(user);
                foreach (var error in result.Errors) ModelState.AddModelError("", error.Description);
                if (!result.Succeeded) return View(userEdit);
                return RedirectToAction("Index");
            }

            //If throws exception go back to the same View
            catch (Exception)
            {
                return View(userEdit);
            }
        }

        public IActionResult EditPassword()
        {
            return View();
        }



        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditPassword(EditPassword edit)
        {
            var user = await _userManager.GetUserAsync(User);
            if (await _userManager.CheckPasswordAsync(user, edit.oldpassword))
            {
                var result = await _userManager.ChangePasswordAsync(user, edit.oldpassword, edit.newpassword);
                if (result.Succeeded) await _signInManager.RefreshSignInAsync(user);
                if (result.Succeeded) return RedirectToAction("Index");
            }

            return View(edit);
        }

        /// <summary>        
        /// This Action controls access between various clients and a booking. It routes 
        /// requests to the correct destination within our application depending on what
        /// the client is trying to do. 
        /// </summary> 
        /// <remarks> 
        ///  If they attempt to perform an unauthorized action or don't have 
        ///permission for any reason the method returns back a 403 / Forbbiden result;
        /// </remarks>
        /// <param name="id"> The Clients reservation response token Id.</param>
        /// <param name="value"> The Clients reservation response token Value. </param>
        /// <param name="reservation"> The reservation Id  the client is trying to interact with</param>
        /// <returns> ActionResult</returns>
        public async Task<IActionResult> ReservationPortal(string id, string value, int reservation)
        {
            //Checks to make sure dependancies are valid.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(value))
            {
                return new StatusCodeResult(403);
            }
            
            if (!Guid.TryParse(id, out Guid tokenId) || !Guid.TryParse(value, out Guid tokenValue))
                return new StatusCodeResult(403);
            
            //Verify coresponding token exist
            var token = await db.token.FirstOrDefaultAsync(t => t.id == tokenId);
            if (token == null || token.value != tokenValue || token.bookingId != reservation)
            {
                 //Token invalid
                return new StatusCodeResult(403);
            }
            //Else remove token
            db.token.Remove(token);

            //load reservation
            var booking = await db.booking.FirstOrDefaultAsync(bk => bk.ID == reservation);

            //If no reservation return back error page 404 status code.
            if (booking == null)
            {
                return new StatusCodeResult(404);
            }

            AppUser user = await _userManager.GetUserAsync(User);
            
            if(user.Id != booking.customerId){
                booking.customerId = user.Id;
                db.Entry(booking).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            }

            //Save changes to the database.
            await db.SaveChangesAsync();
            //Redirect to booking display
            return RedirectToAction("userbookingdetail", new { id = booking.ID });
        }



        /// <summary>
        /// POST Action, recieves ID of the booking you would like to delete.
        /// </summary> 
        /// <param name="id">The ID of the Booking you would like to delete</param>
        /// <returns>ActionResult</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteBooking(int? id)
        {
            //validate the dependancy is delivered by the client.
            if (!id.HasValue)
            {
                return new StatusCodeResult(400);
            }
            //Load the booking using the Entity Frameworks FIND method.
            Booking booking = db.booking.Find(id);
            //Verify the booking is valid
            if (booking == null)
            {
                return new StatusCodeResult(404);
            }
            if (booking.customerId != _userManager.GetUserId(User)) return new StatusCodeResult(403);
            db.booking.Remove(booking);
            await db.SaveChangesAsync();
            return RedirectToAction("ListUserBooking");
        }

        public async Task<IActionResult> EditBooking(int? id)
        {
            //Validate User recieved Dependancies
            if (!id.HasValue)
            {
                return new StatusCodeResult(400);
            }

            //Load Booking And Verify It Exist
            Booking booking = await db.booking.FirstOrDefaultAsync(bk => bk.ID == id);
            if (booking == null)
            {
                return new StatusCodeResult(404);
            }
            if (booking.customerId != _userManager.GetUserId(User)) return new StatusCodeResult(403);

            EditBooking edit = new EditBooking(booking);

            return View(edit);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditBooking(EditBooking edit)
        {
            //Load the existing booking from the database.
            Booking booking = await db.booking.FindAsync(edit.id);
            //Verify the booking exist
            if (booking == null)
            {
                return new StatusCodeResult(404);
            }
            if (booking.customerId != _userManager.GetUserId(User)) return new StatusCodeResult(403);

            booking.BindBooking(edit);
            //Update the existing booking entry in the database
            try
            {

                db.Entry(booking).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                await db.SaveChangesAsync();

                return RedirectToAction("ListUserBooking");
            }
            catch (System.Exception)
            {
                ModelState.AddModelError("", "Unable To Save Changes, Try Again");
            }

            return View(edit);
        }

        /// <summary>
        /// ListBooking API -
        /// 
        /// </summary>
        /// <remarks>
        /// Returns back a paginated list of the current user's venture bookings, 
        /// if no bookings exist its returned an empty list.
        /// 
        /// </remarks>
        /// <returns>ActionResult</returns>
        public async Task<IActionResult> ListUserBooking(int page = 1)
        {
            //Load the user, and their id
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);
            //IQueryable object of the bookings for the user.
            var booking = db.booking.Where(bk => bk.customerId == id).OrderByDescending(bk => bk.bookingDate);
            var list = booking.AsNoTracking().Select(
                bk => new ListBooking(bk, db.business.FirstOrDefault(b => b.ID == bk.businessId))
            );

            //Get last reservation responder
            list = list.ToList().AsQueryable().Select(
                bk => ControllerUtility.GetLastResponder(bk, db.bookingResponse.Select(r => r))
            );

            //Returne partial view with paginated list data. 
            var paginated = await PaginatedList<ListBooking>.CreateListAsync(list, page, 10);
            return View(paginated);
        }

        public async Task<IActionResult> FilterUserBooking(BookingFilter filter)
        {
            //Load the user, and their id
            var user = await _userManager.GetUserAsync(User);
            var id = await _userManager.GetUserIdAsync(user);
            //IQueryable object of the bookings for the user.
            var booking = db.booking.Where(bk => bk.customerId == id);
            //Businesses that have at least one of the bookings
            var business = db.business.Where(b => db.booking.Where(bk => bk.customerId == id && bk.businessId == b.ID).Any());
            //Filter the mains query using the extention method
            booking = ControllerUtility.FilterBooking(filter, business, booking).OrderByDescending(bk => bk.bookingDate);

            var list = booking.AsNoTracking().Select(
                bk => new ListBooking(bk, db.business.FirstOrDefault(b => b.ID == bk.businessId))
            );

            var page = filter.page == 0 ? 1 : filter.page;

            var paginated = await PaginatedList<ListBooking>.CreateAsync(list, page, 10);
            //Returne partial view with paginated list data. 
            return PartialView("_UserBookingList", paginated);
        }

        public async Task<IActionResult>  UserBookingDetail(int id = -1)
        {

            if(id == -1){
                return new StatusCodeResult(400);
            }
            var booking = await db.booking.FindAsync(id);
            if (booking == null)
            {
                return new StatusCodeResult(404);
            }
            var business = await db.business.FindAsync(booking.businessId);
            //get the users ventures
            var venturelist = db.ventures.Where(v => v.businessId == business.ID);

            //Get user and their ID.
            AppUser user = await _userManager.GetUserAsync(User);
            string userId = await _userManager.GetUserIdAsync(user);

            if (!ControllerUtility.CanView(booking, venturelist, userId))
            {
                //If the user may not view the booking return back 502 error status code
                return new StatusCodeResult(502);
            }

            BookingDetails details = new BookingDetails(booking, business);

            var response = await db.bookingResponse.Where(r => r.bookingId == booking.ID).OrderByDescending(r => r.created).FirstOrDefaultAsync();

            //Record will be null if responder was admin
            if (response != null && response.responder != ResponderType.Admin)
                details.response = new ManageReservationResponse(response);

            return View(details);
        }

        public async Task<IActionResult> ConfirmReservationResponse(int? id, int? type){
            if(!id.HasValue || !type.HasValue){
                return new StatusCodeResult(404);
            }
            var booking = await db.booking.FindAsync(id);
            if (booking != null && booking.customerId != _userManager.GetUserId(User)) return new StatusCodeResult(403);
            return await Task.Run(() => ViewComponent("CustomerReservationResponse", new {id, responseType = type}));
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CustomerAcceptReservation(int? id)
        {
            if(!id.HasValue) return new NotFoundResult();
            
            var booking = await db.booking.FindAsync(id);

            try{
                if(booking.customerId != _userManager.GetUserId(User)) return new ForbidResult();
                if(booking.status == ReservationStatus.Declined)return new ForbidResult();

                booking.status = ReservationStatus.Accepted;

                ReservationResponse notification = new ReservationResponse();
                notification.bookingId = booking.ID;
                notification.responder = ResponderType.Customer;
                notification.status = ReservationStatus.Accepted;
                notification.created = DateTime.Now;

                db.Entry(booking).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                db.bookingResponse.Add(notification);
                await db.SaveChangesAsync();

                return View(new DisplayCustomerBookingInfo(booking));

            } catch(Exception){
                return View("BookingResponseError");
            }
        }
        
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CustomerDeclineReservation(ManageReservationResponse response)
        {
            if(response == null) return NotFound();

            try{
                var booking = await db.booking.FindAsync(response.bookingId);
                if(booking.customerId != _userManager.GetUserId(User)) return Forbid();
                
                ReservationResponse saveResponse = new ReservationResponse
                {
                    bookingId = response.bookingId,
                    responder = ResponderType.Customer,
                    status = ReservationStatus.Declined,
                    reason = response.reason,
                    created = DateTime.Now
                };
                booking.status = ReservationStatus.Declined;

                //Update booking record, and add new response
                db.Entry(booking).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                await db.bookingResponse.AddAsync(saveResponse);
                await db.SaveChangesAsync();
                return View(new DisplayCustomerBookingInfo(booking));

            } catch (Exception){
                return View("BookingResponseError");
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CustomerNegotiateReservation(ManageReservationResponse response){
            if(response == null) return BadRequest();

            try{
                var booking = await db.booking.FindAsync(response.bookingId);
                if(booking.customerId != _userManager.GetUserId(User)) return Forbid();
                if(booking.status == ReservationStatus.In_Negotiation) return Forbid();
                booking.status = ReservationStatus.In_Negotiation;

                ReservationResponse saveResponse = new ReservationResponse
                {
                    bookingId = response.bookingId,
                    responder = ResponderType.Customer,
                    status = ReservationStatus.In_Negotiation,
                    reason = response.reason,
                    offeredPrice = response.offeredPrice,
                    created = DateTime.Now
                };

                //Update booking record, and add new response
                db.Entry(booking).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                await db.bookingResponse.AddAsync(saveResponse);
                await db.SaveChangesAsync();
                return View(new DisplayCustomerBookingInfo(booking));

            } catch(Exception){
                return View("BookingResponseError");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_userManager != null)
                {
                    _userManager.Dispose();
                }

                if (db != null)
                {
                    db.Dispose();
                    db = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
