using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models;
using JalsaVel.Data.Context;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using JalsaVel.Models.ViewModels;
using System.Threading.Tasks;
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Authorization;

namespace JalsaVel.Controllers
{
    /// <summary>
    /// The whole controller is open to anonymous users, so SaveBookingDraft checks authentication
    /// itself.
    /// </summary>
    [AllowAnonymous]
    public class BusinessController : Controller
    {
        private AppDbContext db;
        private readonly UserManager<AppUser> _userManager;
        private ControllerUtility utility = new ControllerUtility(); //instantiate utility object

        //constructor
        public BusinessController(AppDbContext context, UserManager<AppUser> userManager)
        {
            db = context;
            _userManager = userManager;
        }

        // When url is /Business
        public IActionResult Index(BusinessFilter filter = null)
        {
            if (filter == null)
                filter = new BusinessFilter(); //instatiate filter
            return View(filter); //pass the filter to the view
        }

        // When url is /Business/Detail
        public async Task<IActionResult> Detail(int? id)
        {
            // A missing id is a bad request rather than a redirect.
            if (id == null) //if no id was passed into the url
            {
                return new StatusCodeResult(400); //return a bad request code
            }
            try
            {
                // A missing business makes bus.ID throw on the next line, which lands in the catch
                // and redirects to Index.
                var bus = await db.business.FindAsync(id); //Get the business
                var policy = await db.policy.FirstOrDefaultAsync(p => p.businessId == bus.ID); //get The polity

                //instantiate the business detail view model
                var model = new BusinessDetail(bus, policy)
                {
                    //bind the amenities
                    amenities = utility.BindAmenitiesToModel(await db.amenities.FirstOrDefaultAsync(m => m.businessId == bus.ID))
                };

                //Get all business reviews
                var reviews = await db.reviews.Where(r => r.businessID == id && r.approved == true).ToListAsync();
                //bind all the reviews
                model.reviews = utility.GetReviews(reviews);
                
                //retirn the view with the view model
                return View(model);
            }
            catch
            {
                //If any error occurs return to the main business page
                return RedirectToAction("Index");
            }
        }

        //Display Booking form
        [ActionName("_BookingForm")]
        public IActionResult BookingForm()
        {
            return View(new BookingForm());
        }

        //create a booking
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> CreateBooking(BookingForm bookingForm)
        {
            string msg = ""; //initiaiize booking message

            // Any exception returns "fail", including one from sending the email. By then both
            // saves have already run, so the booking can exist even when the client is told it
            // failed.
            try
            {
                //instantiate booking object
                var bk = new Booking();
                //bind to the model
                bk.BindBooking(bookingForm);

                //fetch the business associated with the form and add it to the booking model
                bk.business = await db.business.FirstOrDefaultAsync(b => b.ID == bookingForm.businessid);

                //set the booking status to Not_Started
                bk.status = ReservationStatus.Not_Started;

                //Get the userId if the user is logged in
                if (User.Identity.IsAuthenticated)
                {
                    // Only signed-in users get a customerId and lose their draft. The draft
                    // removal is committed by the same save as the booking, so both persist
                    // together.
                    var user = await _userManager.GetUserAsync(User);
                    var userId = await _userManager.GetUserIdAsync(user);
                    bk.customerId = userId;

                    //get any existing booking draft associated with the account
                    var bookingDraft = await db.bookingDraft.FirstOrDefaultAsync(bkd => bkd.customerId == userId && bkd.businessId == bookingForm.businessid);
                    //remove the booking draft
                    if (bookingDraft != null) db.bookingDraft.Remove(bookingDraft);
                }

                var token = new Token(); //create token object
                //add booking and token to db 
                db.booking.Add(bk);
                db.token.Add(token);
                // The first save makes the database assign bk.ID, which the token needs. The
                // second save stores that link, so a failure in between leaves a token with no
                // booking.
                await db.SaveChangesAsync(); //Save changes to db
                token.bookingId = bk.ID;
                await db.SaveChangesAsync();

                // The portal link carries the token id and value plus the reservation id as route
                // values. It is then wrapped in the auth redirect with Request.Scheme, which makes
                // it absolute so it works from an email.
                string url = Url.Action("reservationportal", "account", new { id = token.id, value = token.value, reservation = bk.ID }); //create the url string
                //create a redirect url that leads to the reservation portal
                string newUrl = Url.Action("redirecttobooking", "auth", new { returnUrl = url }, Request.Scheme);

                //Create a new message to bk client with url
                var message = new Message
                {
                    Destination = bk.email,
                    Subject = "Manage Your Reservation On JalsaVel.example",
                    Body = string.Format("Click This <a href='{0}'>Link</a> To Manage Your Reservation", newUrl)
                };
                //send the email
                await UtilityScripts.ControllerUtility.SendEmailAsync(message);

                msg = "success";
            }
            catch (Exception ex)
            {
                //Set the message to fail
                msg = "fail";
            }

            //return a json object of the result
            return Json(msg);
        }

        //Saves booking progress as bookingdraft table in the db
        [HttpPost]
        public async Task<JsonResult> SaveBookingDraft(BookingForm bookingForm)
        {
            string msg = "";

            //confirm user authentication
            if (!User.Identity.IsAuthenticated)
            {
                // Anonymous callers get "error", which the client can tell apart from "fail".
                return Json("error");
            }
            try
            {
                var user = await _userManager.GetUserAsync(User);
                var userId = await _userManager.GetUserIdAsync(user);

                // If the business does not exist, business.ID throws and the caller gets "fail".
                var business = await db.business.FirstOrDefaultAsync(b => b.ID == bookingForm.businessid);
                //Check if there is an existing incomplete booking for the user
                var bookingDraft = await db.bookingDraft.FirstOrDefaultAsync(bk => 
                    bk.businessId == business.ID && bk.customerId == userId);

                // The flag is taken before binding because bookingDraft is reassigned next. It
                // then decides between inserting a new row and marking an existing one as
                // modified.
                bool update = false;

                if (bookingDraft != null) update = true;

                //Bind the form data to booking draft
                bookingDraft = utility.BindBookingDraft(bookingForm, bookingDraft);
                
                //add the current businness
                bookingDraft.business = business;
                //Add the customer Id
                bookingDraft.customerId = userId;

                //save the draft to the db
                if (!update) db.bookingDraft.Add(bookingDraft);
                else db.Entry(bookingDraft).State = EntityState.Modified;

                await db.SaveChangesAsync();

                msg = "success";
            }
            catch (Exception)
            {
                msg = "fail";
            }

            return Json(msg);
        }

        //Saving Review to the db
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> CreateReview(CreateReview reviewModel)
        {
            string msg = "Unable to Save Review Try Again";

            //instantiate ne review object
            Review review = new Review();

            // A review that fails binding is rejected before any database access.
            if (!review.BindCreate(reviewModel))
                return Json("Invalid Comment");

            //bind to the review
            review.business = await db.business.FindAsync(reviewModel.id); //Find and add the business to the review;

            // A rating of 1 counts as good and any other value counts as bad. If the business was
            // not found, the access here throws and the default message is returned. The counter
            // change and the new review commit in one save.
            try
            {
                //update business rating
                //if rating is 1 increment goodRating else increment badRating
                //check rating
                if (review.rating == 1)
                    review.business.goodRating += 1;
                else
                    review.business.badRating += 1;

                //set state for business
                db.Entry(review.business).State = EntityState.Modified;
                db.reviews.Add(review); //add review model
                await db.SaveChangesAsync();
                // Reviews are stored unapproved in effect, since Detail shows only reviews with
                // approved set.
                msg = "Your Review Will Be Visible After Approval By An Admin";

            }
            catch (Exception)
            {
            }
            return Json(msg);
        }

        public async Task<IActionResult> Gallery()
        {
            try
            {
                //fetch the document containg all the gallery items
                var items = await db.itemlist
                    .FirstOrDefaultAsync(i => i.docName == "gallery");

                //Turn the strings from the document into a list
                var gallery = await UtilityScripts.ControllerUtility.ParseItemListString(items.items);

                // Every gallery string becomes an item, but only the first page of 20 is shown.
                List<GalleryItem> list = new List<GalleryItem>();
                foreach (var str in gallery)
                {
                    list.Add(new GalleryItem(str));
                }

                //return the partial view with the list
                return View(await PaginatedList<GalleryItem>.CreateListAsync(list.AsQueryable(), 1, 20));
            }
            catch (Exception ex)
            {
                // A missing gallery document throws on items.items and ends up as a 400.
                return new StatusCodeResult(400);
            }
        }

        [HttpPost]
        public IActionResult ViewGalleryItem(int? id, string item)
        {
            if (id == null)
            {
                return new StatusCodeResult(400);
            }

            return ViewComponent("GalleryItemDetail", new { id = id, item = item });
        }
        public async Task<IActionResult> Filter(BusinessFilter filter)
        {
            // Only approved businesses are listed. All amenity rows are passed so the filter can
            // match against them.
            IQueryable<Business> business = db.business.Where(b => b.approved == true);
            IQueryable<Amenities> amenities = db.amenities.Select(a => a);

            IQueryable<BusinessListing> busList = UtilityScripts.ControllerUtility.FilterBusiness(business, amenities, filter).Select(b => new BusinessListing(b));

            //pagination
            int page = filter.page == 0 ? 1 : filter.page;

            // A page of 0 is treated as page 1, and results come 10 per page.
            var result = await PaginatedList<BusinessListing>.CreateAsync(busList.AsNoTracking(), page, 10);

            return ViewComponent("ServiceList", new { list = result });
        }
        public async Task<IActionResult> FilterGalleryItem(BusinessFilter filter)
        {
            Category cat = utility.MapCategory(filter.category);
            IQueryable<Business> bus = db.business.Select(b => b);

            // An empty category or "all" skips category filtering, although cat is still mapped.
            if (!string.IsNullOrEmpty(filter.category) && filter.category != "all")
            {
                bus = await Task.Run(() => bus.Where(b => b.category == cat));
            }

            if (!string.IsNullOrEmpty(filter.keyword))
            {
                bus = await Task.Run(() => bus.Where(b => b.name.Contains(filter.keyword)));
            }

            //fetch the document containg all the gallery items
            var items = await db.itemlist
                .FirstOrDefaultAsync(i => i.docName == "gallery");

            //Turn the strings from the document into a list
            var gallery = await UtilityScripts.ControllerUtility.ParseItemListString(items.items);

            List<GalleryItem> list = new List<GalleryItem>();
            foreach (var str in gallery)
            {
                // The first comma-separated field of each gallery string is a business ID. For
                // example, a string starting with "12," is kept only if business 12 passes the
                // category and keyword filters. This runs one query per gallery item.
                var temp = str.Split(',');
                bool result = await bus.AsNoTracking().AnyAsync(b => b.ID.ToString() == temp[0]);
                if (result)
                    await Task.Run(() => list.Add(new GalleryItem(str)));
            }

            //return the partial view with the list
            var gal = await PaginatedList<GalleryItem>.CreateListAsync(list.AsQueryable(), filter.page, 20);

            return PartialView("_DisplayGallery", gal);
        }

        public IActionResult Autocomplete(string term, string state, string category)
        {
            // At most 10 suggestions are returned, each with only a label, so the shape stays
            // small for the autocomplete client.
            var businessList = db.business.Where(b => b.name.Contains(term)).Take(10)
                .Select(b => new { label = b.name });

            return Json(businessList);
        }

        public IActionResult GetFeaturedComponent(string cat = "all")
        {
            return ViewComponent("FeaturedBusiness", new { category = cat });
        }

        public IActionResult ReloadBookingForm(int? id)
        {
            if (id == null)
            {
                return StatusCode(400);
            }
            return ViewComponent("BookingForm", new { serviceId = id });
        }

        public async Task<IActionResult> ReloadFeaturedBusiness(string category)
        {
            return await Task.Run(() => ViewComponent("FeaturedBusiness", new { category = category, maxItems = 5 }));
        }

        public async Task<IActionResult> ReloadServiceFilter(string category)
        {
            return await Task.Run(() => ViewComponent("ServiceFilter", new { category = category }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context injected in the constructor is disposed along with the controller.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
