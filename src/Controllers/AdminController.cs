/*
 * Runs the admin area: paged lists of users, businesses and bookings with filter and autocomplete
 * endpoints, user creation and role editing, deletions, review moderation, business approval and
 * curated item lists. Account data goes through the injected Identity user and role managers, and
 * everything else through the injected EF context, which the controller disposes in Dispose. List
 * actions build an untracked query, project it to a view model and pass it to
 * PaginatedList.CreateAsync; the Filter actions return partial views of the same shape so a page
 * can refresh in place. Item lists hold their contents in one string; each entry written here has
 * the form businessId,name,image,date and ends in "|", and the add and remove actions parse,
 * append to and rebuild that string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.Services;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    /// <summary>
    /// Every action needs the admin role. A method-level Authorize attribute adds its own check on
    /// top of this one, and the comma list in that check is met by any one of its roles.
    /// </summary>
    [Authorize(Roles = "admin")]
    public class AdminController : Controller
    {
        /// <summary>
        /// Shared EF context for all non-account data; it is disposed together with the user
        /// manager in Dispose.
        /// </summary>
        private AppDbContext db;
        /// <summary>
        /// Built over the same context as db, so anything it loads or binds uses the same change
        /// tracker.
        /// </summary>
        private AdminUtility adUtility;
        private readonly UserManager<AppUser> _userManager;
        private readonly RoleManager<IdentityRole> _roleManager;
        private readonly SignInManager<AppUser> _signInManager;
        private readonly IEmailSender _emailSender;
        private readonly ISmsSender _smsSender;

        /// <summary>
        /// Instance helper for category mapping, amenities and reviews; other actions call
        /// ControllerUtility's static members directly.
        /// </summary>
        private ControllerUtility utility = new ControllerUtility();

        public AdminController(AppDbContext context, UserManager<AppUser> userManager,
            SignInManager<AppUser> signInManager, RoleManager<IdentityRole> roleManager,
            IOptions<IdentityCookieOptions> identityCookieOptions,
             IEmailSender emailSender,
            ISmsSender smsSender)
        {
            _userManager = userManager;
            _roleManager = roleManager;
            _signInManager = signInManager;
            _emailSender = emailSender;
            _smsSender = smsSender;

            db = context;
            adUtility = new AdminUtility(context);
        }

        public ActionResult Index()
        {
            return View();
        }

        [Authorize(Roles = "admin, canlistusers")]
        public async Task<IActionResult> ListUsers(int page = 1)
        {
            var list = _userManager.Users;
            // Each row's venture flag is computed inside the projection, so the database answers
            // it per user and no venture rows are loaded.
            var userModels = list.AsNoTracking<AppUser>().Select(u => new AdminListUser(u, u.venture.Any()));
            // Takes the requested page with a size of 10; the same page size is passed by every
            // list action here.
            var paginatedList = await PaginatedList<AdminListUser>.CreateAsync(userModels, page, 10);
            return View(paginatedList);
        }

        [Authorize(Roles = "admin, canlistservice")]
        public async Task<IActionResult> ListBusiness(int page = 1)
        {
            var list = from b in db.business select b;

            var adminList = list.AsNoTracking<Business>().Select(b => new AdminListBusiness(b));
            var paginatedList = await PaginatedList<AdminListBusiness>.CreateAsync(adminList, page, 10);
            return View(paginatedList);
        }

        [Authorize(Roles = "admin, canlistbooking")]
        public async Task<ActionResult> ListBooking(int page = 1)
        {
            var list = from b in db.booking select b;

            // The booking's business navigation is passed into the projection, so each row can
            // show its business without a separate lookup.
            var adminList = list.AsNoTracking<Booking>().Select(b => new AdminListBooking(b, b.business));
            var paginatedList = await PaginatedList<AdminListBooking>.CreateAsync(adminList, page, 10);
            return View(paginatedList);
        }

        // GET: Admin/CreateUser
        [Authorize(Roles = "super")]
        public ActionResult CreateUser()
        {
            var model = new AdminCreateUser();
            return View(model);
        }

        // POST: Admin/CreateUser
        [HttpPost]
        [ActionName("CreateUser")]
        [Authorize(Roles = "super")]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> CreateUser(AdminCreateUser userModel)
        {
            // On invalid input the form is shown again without the posted model.
            if (!ModelState.IsValid)
            {
                return View();
            }
            try
            {
                var user = adUtility.BindListUser(userModel);
                // Generates a password of length 8 for the new account. It is sent by email below
                // and is not shown in the response.
                var password = adUtility.GeneratePassword(8);

                var result = await _userManager.CreateAsync(user, password);
                if (result.Succeeded)
                {
                    // The role enum value is used as an index into the role-name array, and
                    // "regular" is always added. For example, role 1 picks "admin", giving
                    // {"regular","admin"}; role 3 picks "regular" again, and Distinct collapses
                    // the pair to one role.
                    await _userManager.AddToRolesAsync(user, new[] { "regular", new[] { "super", "admin", "owner", "regular" }[(int)userModel.role] }.Distinct());
                    var message = new Message
                    {
                        Destination = user.Email,
                        Subject = "Login Details For JalsaVel.example",
                        Body = "Your Password ------ " + password + " ---------------"
                    };
                    // The mail is sent only when creation succeeded. If sending throws, the catch
                    // below shows the generic error even though the account already exists.
                    await ControllerUtility.SendEmailAsync(message);
                }
                // Identity's errors, such as a duplicate name or a rejected password, are copied
                // into ModelState so the view can list them.
                foreach (var error in result.Errors) ModelState.AddModelError("", error.Description);
                if (!result.Succeeded) return View(userModel);

                return RedirectToAction("ListUsers");
            }
            catch
            {
                ModelState.AddModelError("", "Unable To Save Changes, Try Again");
                return View(userModel);
            }
        }

        // POST: Admin/DeleteUser
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "admin, candeleteuser")]
        public async Task<ActionResult> DeleteUser(string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            // An unknown id is not an error; it falls through to the redirect with nothing
            // deleted.
            var user = await _userManager.FindByIdAsync(id);
            if (user != null)
            {
                var role = await _userManager.GetRolesAsync(user);
                var curUser = await _userManager.GetUserAsync(User);
                var curUserRole = await _userManager.GetRolesAsync(curUser);
                bool same = user.Id == _userManager.GetUserId(User);
                // && binds tighter than ||, so this forbids three cases: an admin target when the
                // caller lacks candeleteadmin, a super target when the caller is not super, and
                // any attempt to delete oneself. For example, a caller with only admin and
                // candeleteuser can delete a regular user but not another admin.
                if (role.Contains("admin") && !curUserRole.Contains("candeleteadmin") || 
                    (role.Contains("super") && !curUserRole.Contains("super")) || same)
                    return Forbid();

                await _userManager.DeleteAsync(user);
            }
            return RedirectToAction("ListUsers");
        }

        [Authorize(Roles = "admin, candelete")]
        // POST: Admin/DeleteBusiness
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteBusiness(int? id)
        {
            // A missing id gives 400; an id with no matching business just redirects.
            if (id == null)
                return new StatusCodeResult(400);

            // Find looks in the tracked entities first and queries the database only when the row
            // is not already loaded.
            var business = db.business.Find(id);
            if (business != null)
            {
                db.business.Remove(business);
                await db.SaveChangesAsync();
            }
            return RedirectToAction("ListBusiness");
        }

        [Authorize(Roles = "admin, candelete")]
        // POST: Admin/DeleteBooking
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteBooking(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            // As with businesses, a booking that is not found is ignored and the caller still goes
            // back to the list.
            var booking = db.booking.Find(id);
            if (booking != null)
            {
                db.booking.Remove(booking);
                await db.SaveChangesAsync();
            }
            return RedirectToAction("ListBooking");
        }

        public async Task<IActionResult> AdminAddOwner(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var business = await db.business.FindAsync(id);
            if (business == null)
            {
                return new StatusCodeResult(404);
            }

            AdminAddOwner model = new AdminAddOwner();
            model.id = business.ID;

            // This is a deferred query, so the null test below never fails. The query runs twice:
            // once for the count and once for the loop.
            var venture = db.ventures.Where(v => v.businessId == business.ID);
            if (venture != null)
            {
                var vSize = await venture.CountAsync();
                // The array is sized by the venture count. A venture whose user can't be found
                // leaves its slot at the end null, because count only advances on a hit.
                string[] curOwners = new string[vSize];
                int count = 0;

                foreach (var v in venture)
                {
                    var user = await _userManager.FindByIdAsync(v.userId);
                    if (user != null)
                        curOwners[count++] = user.UserName;
                }

                model.curOwners = curOwners;
            }

            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AdminAddOwner(AdminAddOwner form)
        {
            var business = await db.business.FindAsync(form.id);
            if (business == null)
            {
                return new StatusCodeResult(404);
            }

            // The new owner is looked up by the email typed into the form, not by user name or id.
            // A form with no matching account gets 400.
            var user = _userManager.Users.FirstOrDefault(u => u.Email == form.newOwner);
            if (user == null)
            {
                return new StatusCodeResult(400);
            }

            try
            {
                var venture = new Venture();
                venture.business = business;
                venture.businessId = business.ID;
                venture.user = user;
                venture.userId = user.Id;
                // An owner added from here counts as approved at once, unlike ventures that
                // ApproveService has not yet approved.
                venture.approvedByAdmin = true;
                db.ventures.Add(venture);
                await db.SaveChangesAsync();
                return RedirectToAction("ListBusiness");
            }
            catch (Exception)
            {
                ModelState.AddModelError("", "Failed to Add User To This Business, Try Again");
                return View(form);
            }
        }

        #region userMgmt

        // GET: Admin/ManageUser
        [Authorize(Roles = "admin, canmanageuser")]
        public async Task<IActionResult> ManageUser(string id)
        {
            var currentUser = await _userManager.GetUserAsync(User);
            var curUserRoles = await _userManager.GetRolesAsync(currentUser);
            // The caller must hold admin or canmanage and must supply an id; failing either gives
            // 400 instead of 403.
            if ((!curUserRoles.Contains("admin") && !curUserRoles.Contains("canmanage")) || 
                String.IsNullOrEmpty(id))
            {
                return BadRequest();
            }

            var user = await _userManager.FindByIdAsync(id);
            if (user == null)
            {
                return NotFound();
            }

            var userRoles = await _userManager.GetRolesAsync(user);
            var same = user.Id == _userManager.GetUserId(User);
            // Users may not edit themselves, and only a super may open a super account.
            if ((userRoles.Contains("super") && !curUserRoles.Contains("super")) || same)
            {
                return Forbid();
            }

            // The view model is filled from the target's current roles, so the checkboxes start in
            // their stored state.
            return View(new ManageUser(user, userRoles));
        }

        // POST: Admin/ManageUser
        [HttpPost]
        [Authorize(Roles = "admin, canmanageuser")]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ManageUser(ManageUser model)
        {
            if (String.IsNullOrEmpty(model.id))
            {
                return BadRequest();
            }

            var user = await _userManager.FindByIdAsync(model.id);
            if (user == null)
            {
                return NotFound();
            }
            // curRoles is read once before any change. Every later check compares against these
            // pre-request roles, not roles granted earlier in this same request.
            var curRoles = await _userManager.GetRolesAsync(user);
            var currentUser = await _userManager.GetUserAsync(User);
            var curUserRoles = await _userManager.GetRolesAsync(currentUser);
            // The same guards as the GET action are repeated here, so a forged post can't edit
            // oneself or, from a non-super caller, a super account.
            if ((curRoles.Contains("super") && !curUserRoles.Contains("super")) || user.Id == currentUser.Id)
            {
                return Forbid();
            }

            // A new admin grant needs a caller holding both canmanageadmin and admin. Otherwise
            // isSiteAdmin is turned off on the model, which also skips the whole permission block
            // further down.
            if (model.isSiteAdmin)
            {
                if (!curRoles.Contains("admin"))
                {
                    if (!curUserRoles.Contains("canmanageadmin") || !curUserRoles.Contains("admin"))
                    {
                        model.isSiteAdmin = false;
                    }
                    else
                    {
                        await _userManager.AddToRoleAsync(user, "admin");
                    }
                }
            }
            else //Uncheck all admin options
            {
                // Revoking admin also strips every related permission role. It happens only if the
                // caller holds canmanageadmin; otherwise the unchecked box is ignored and the
                // target keeps admin.
                if (curRoles.Contains("admin") && curUserRoles.Contains("canmanageadmin"))
                {
                    await _userManager.RemoveFromRoleAsync(user, "admin");
                    await _userManager.RemoveFromRoleAsync(user, "canmanage");
                    await _userManager.RemoveFromRoleAsync(user, "canmanageadmin");
                    await _userManager.RemoveFromRoleAsync(user, "canmanageuser");
                    await _userManager.RemoveFromRoleAsync(user, "canlistusers");
                    await _userManager.RemoveFromRoleAsync(user, "canlistservices");
                    await _userManager.RemoveFromRoleAsync(user, "canlistbookings");
                    await _userManager.RemoveFromRoleAsync(user, "candelete");
                    await _userManager.RemoveFromRoleAsync(user, "candeleteadmin");
                    await _userManager.RemoveFromRoleAsync(user, "candeleteuser");
                }
            }

            // These service-admin flags are applied whatever the caller's admin permissions,
            // unlike the block further down.
            if (model.isServiceAdmin)
            {
                if (!curRoles.Contains("serviceAdmin"))
                {
                    await _userManager.AddToRoleAsync(user, "serviceadmin");
                }
            }
            else
            {
                if (curRoles.Contains("serviceAdmin"))
                {
                    await _userManager.RemoveFromRoleAsync(user, "serviceadmin");
                }
            }

            // Add or remove runs only when the stored role differs from the checkbox, so an
            // unchanged box causes no write.
            if (model.isSubServiceAdmin)
            {
                if (!curRoles.Contains("subserviceadmin"))
                {
                    await _userManager.AddToRoleAsync(user, "subserviceadmin");
                }
            }
            else
            {
                if (curRoles.Contains("subserviceadmin"))
                {
                    await _userManager.RemoveFromRoleAsync(user, "subserviceadmin");
                }
            }

            // Permission roles are changed only when the target is or has just been made an admin
            // and the caller holds canmanageadmin.
            if (model.isSiteAdmin && curUserRoles.Contains("canmanageadmin"))
            {
                // canManageSite grants the shared canmanage role plus the service and booking list
                // roles.
                if (model.canManageSite)
                {
                    if (!curRoles.Contains("canmanage"))
                    {
                        await _userManager.AddToRoleAsync(user, "canmanage");
                    }

                    if (!curRoles.Contains("canlistservices"))
                    {
                        await _userManager.AddToRoleAsync(user, "canlistservices");
                    }

                    if (!curRoles.Contains("canlistbookings"))
                    {
                        await _userManager.AddToRoleAsync(user, "canlistbookings");
                    }
                }
                else
                {
                    // canmanage is shared by the site and user checkboxes, so it is removed only
                    // when both are unchecked. For example, site off and user on keeps canmanage
                    // and drops only the two list roles.
                    if (curRoles.Contains("canmanage") && !model.canManageUser)
                    {
                        await _userManager.RemoveFromRoleAsync(user, "canmanage");
                    }

                    if (curRoles.Contains("canlistservices"))
                    {
                        await _userManager.RemoveFromRoleAsync(user, "canlistservices");
                    }

                    if (curRoles.Contains("canlistbookings"))
                    {
                        await _userManager.RemoveFromRoleAsync(user, "canlistbookings");
                    }
                }

                // canManageUser grants canmanage plus canlistusers; the same shared-role rule
                // applies in reverse when it is unchecked.
                if (model.canManageUser)
                {
                    if (!curRoles.Contains("canmanage"))
                    {
                        await _userManager.AddToRoleAsync(user, "canmanage");
                    }

                    if (!curRoles.Contains("canlistusers"))
                    {
                        await _userManager.AddToRoleAsync(user, "canlistusers");
                    }
                }
                else
                {
                    if (curRoles.Contains("canmanage"))
                    {
                        if (!model.canManageSite)
                        {
                            await _userManager.RemoveFromRoleAsync(user, "canmanage");
                        }
                    }

                    if (curRoles.Contains("canlistusers"))
                    {
                        await _userManager.RemoveFromRoleAsync(user, "canlistusers");
                    }
                }

                if (model.canManageAdmin)
                {
                    if (!curRoles.Contains("canmanageadmin"))
                    {
                        await _userManager.AddToRoleAsync(user, "canmanageadmin");
                    }
                }
                else
                {
                    if (curRoles.Contains("canmanageadmin"))
                    {
                        await _userManager.RemoveFromRoleAsync(user, "canmanageadmin");
                    }
                }

                // Only a super caller can change the three delete permissions; for anyone else
                // these checkboxes are ignored.
                if (curUserRoles.Contains("super"))
                {

                    if (model.canDeleteSiteItem)
                    {
                        if (!curRoles.Contains("candelete"))
                        {
                            await _userManager.AddToRoleAsync(user, "candelete");
                        }
                    }
                    else
                    {
                        if (curRoles.Contains("candelete"))
                        {
                            await _userManager.RemoveFromRoleAsync(user, "candelete");
                        }
                    }

                    if (model.canDeleteUser)
                    {
                        if (!curRoles.Contains("candeleteuser"))
                        {
                            await _userManager.AddToRoleAsync(user, "candeleteuser");
                        }
                    }
                    else
                    {
                        if (curRoles.Contains("candeleteuser"))
                        {
                            await _userManager.RemoveFromRoleAsync(user, "candeleteuser");
                        }
                    }

                    if (model.canDeleteAdmin)
                    {
                        if (!curRoles.Contains("candeleteadmin"))
                        {
                            await _userManager.AddToRoleAsync(user, "candeleteadmin");
                        }
                    }
                    else
                    {
                        if (curRoles.Contains("candeleteadmin"))
                        {
                            await _userManager.RemoveFromRoleAsync(user, "candeleteadmin");
                        }
                    }
                }
            }

            // Route names are matched without regard to case, so this reaches ListUsers.
            return RedirectToAction("listusers");
        }

        #endregion //userMgmt

        [Authorize(Roles = "admin, canmanage")]
        // GET: Admin/ManageBusiness
        public async Task<IActionResult> ManageBusiness(int? id)
        {
            if (id == null)
            {
                return BadRequest();
            }

            var business = await db.business.FindAsync(id);
            if (business == null)
            {
                return new StatusCodeResult(404);
            }

            // Policy and amenities are the first row tied to the business and may be null when
            // none exists; the binding helpers receive that value as is.
            var policy = await db.policy.FirstOrDefaultAsync(p => p.businessId == business.ID);

            var businessDetail = new BusinessDetail(business, policy);
            
            var amenities = await db.amenities.FirstOrDefaultAsync(a => a.businessId == business.ID);
            businessDetail.amenities = utility.BindAmenitiesToModel(amenities);

            // Only approved reviews are shown here; unapproved ones are handled in ManageReviews.
            var reviews = await db.reviews.Where(r => r.businessID == id && r.approved == true).ToListAsync();
            businessDetail.reviews = utility.GetReviews(reviews);

            return View(businessDetail);
        }

        [Authorize(Roles = "admin, canmanage")]
        // GET: Admin/ManageReviews
        public async Task<IActionResult> ManageReviews()
        {
            // Reviews still waiting for approval are listed. Each one's business is loaded into
            // its navigation property so the display binder can show the business.
            var reviews = db.reviews.Where(r => r.approved == false);
            var list = new List<AdminManageReview>();
            foreach (var r in reviews)
            {
                r.business = await db.business.FindAsync(r.businessID);
                list.Add(adUtility.BindReviewDisplay(r));
            }
            return View(list);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "admin, canmanage")]
        public async Task<ActionResult> ApproveReview(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var review = await db.reviews.FindAsync(id);
            if (review == null)
            {
                return new StatusCodeResult(404);
            }

            try
            {
                review.approved = true;
                // Marking the entry Modified makes SaveChanges write all of the review's columns,
                // not just the approved flag.
                db.Entry(review).State = EntityState.Modified;

                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                // A failed save is reported as 502 and not shown on the page.
                return new StatusCodeResult(502);
            }
            
            return RedirectToAction("ManageReviews");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "admin, canmanage")]
        public async Task<ActionResult> DeleteReview(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var review = await db.reviews.FindAsync(id);
            if (review == null)
            {
                return new StatusCodeResult(404);
            }

            try
            {
                // The review is removed for good, not just hidden; there is no separate reject
                // state.
                db.reviews.Remove(review);

                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                return new StatusCodeResult(502);
            }
            return RedirectToAction("ManageReviews");
        }

        public async Task<IActionResult> FilterUsers(UserFilter filter)
        {
            var list = _userManager.Users;
            // Works like ListUsers but keeps only user names that contain the keyword.
            var userModels = list.Where(u => u.UserName.Contains(filter.keyword)).AsNoTracking<AppUser>().Select(u => new AdminListUser(u, u.venture.Any()));
            // When the request has no page value, it binds to 0, which is treated as page 1.
            var page = filter.page == 0 ? 1 : filter.page;
            var paginatedList = await PaginatedList<AdminListUser>.CreateAsync(userModels, page, 10);
            return PartialView("_ListUsers", paginatedList);
        }

        public async Task<IActionResult> FilterBusiness(BusinessFilter filter)
        {
            var bus = await AdminGlobalFilterBusiness(filter);
            var adminList = bus.AsNoTracking<Business>().Select(b => new AdminListBusiness(b));
            var page = filter.page == 0 ? 1 : filter.page;
            var paginatedList = await PaginatedList<AdminListBusiness>.CreateAsync(adminList, page, 10);
            return PartialView("_ListBusiness", paginatedList);
        }

        public async Task<IActionResult> FilterBooking(BookingFilter filter)
        {
            IQueryable<Booking> list = db.booking;
            // RequestType.none means no type filter; any other value keeps only bookings of that
            // type before the name filter.
            if (filter.reqType != JalsaVel.Models.RequestType.none)
            {
                list = list.Where(u => u.reqType == filter.reqType);
            }
            var bookingList = list.Where(u => u.name.Contains(filter.keyword)).AsNoTracking<Booking>().Select(b => new AdminListBooking(b, b.business));
            var page = filter.page == 0 ? 1 : filter.page;
            var paginatedList = await PaginatedList<AdminListBooking>.CreateAsync(bookingList, page, 10);
            return PartialView("_ListBooking", paginatedList);
        }

        public IActionResult CreateItemList()
        {
            return View();
        }

        // POST: Admin/CreateItemList
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CreateItemList(CreateList listModel)
        {
            if (!ModelState.IsValid)
            {
                // Invalid form input gives status 502 and not the form with errors.
                return new StatusCodeResult(502);
            }

            try
            {
                var list = new ItemList(listModel);

                db.itemlist.Add(list);
                await db.SaveChangesAsync();
                // On success the action goes to the list overview; the view below is shown only
                // after the catch.
                return RedirectToAction("ManageSiteList");
            }
            catch (Exception)
            {
                ModelState.AddModelError("", "Unable To Save Changes, Try Again");
            }

            return View(listModel);
        }

        public async Task<ActionResult> ManageSiteList()
        {
            var list = db.itemlist.AsNoTracking<ItemList>().Select(i => new AdminListItem(i));
            // Only the first page of item lists is ever built here.
            var paginatedList = await PaginatedList<AdminListItem>.CreateAsync(list, 1, 10);
            return View(paginatedList);
        }

        public async Task<ActionResult> ManageItemList(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var itemlist = await db.itemlist.FindAsync(id);
            if (itemlist == null)
            {
                return new StatusCodeResult(404);
            }

            // Only the list's id and name go to the view; the list's contents are loaded
            // separately through FilterItemListContent.
            var detail = new AdminListDetail();
            detail.id = itemlist.ID;
            detail.name = itemlist.name;

            return View(detail);
        }

        // GET: Admin/AddToList
        public async Task<ActionResult> AddToList(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var itemlist = await db.itemlist.FindAsync(id);
            if (itemlist == null)
            {
                return new StatusCodeResult(404);
            }

            string action = "AddServiceItem";
            // Image lists go to the image picker and every other list type to the business picker,
            // both with the same list id.
            if (itemlist.listType == ListType.image)
                action = "AddImageItem";

            return RedirectToAction(action, new { id = id });            
        }

        
        // GET: Admin/AddServiceItem
        public async Task<ActionResult> AddServiceItem(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var itemlist = await db.itemlist.FindAsync(id);
            if (itemlist == null)
            {
                return new StatusCodeResult(404);
            }
            
            List<string> parsedList = await ControllerUtility.ParseItemListString(itemlist.items);
            // Builds a delimited ID set such as "|5|9|" from the first field of each entry.
            // Matching on "|id|" keeps ID 5 from matching inside 15 or 59.
            string idList = "|";
            foreach (string item in parsedList)
            {
                string[] temp = item.Split(',');
                idList += temp[0] + "|";
            }

            // Shows only businesses not already in the list, so the picker can't offer a
            // duplicate.
            var businessItems = db.business.Where(b => !idList.Contains("|" + b.ID.ToString() + "|"))
                                    .AsNoTracking<Business>().Select(b => new AdminListBusinessItem(b, itemlist.ID));
            
            var paginatedList = await PaginatedList<AdminListBusinessItem>.CreateAsync(businessItems, 1, 10);

            return View(paginatedList);
        }

        // POST: Admin/AddServiceItem
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> AddServiceItem(int? itemListId, int? itemId)
        {
            // add to existing list
            if (itemListId == null || itemId == null)
            {
                return new StatusCodeResult(400);
            }
            var itemList = await db.itemlist.FirstOrDefaultAsync(il => il.ID == itemListId);
            var business = await db.business.FirstOrDefaultAsync(b => b.ID == itemId);
            if (itemList == null || business == null)
            {
                return new StatusCodeResult(404);
            }

            List<string> parsedList = await ControllerUtility.ParseItemListString(itemList.items);
            // A business already in the list is not added twice; the request just returns to the
            // list page.
            foreach (var item in parsedList)
            {
                string[] temp = item.Split(',');
                if (temp[0] == business.ID.ToString())
                {
                    // already exists
                    return RedirectToAction("ManageItemList", new { id = itemList.ID });
                }
            }

            try
            {
                // Appends one entry: the business ID, its name, the image picked by featuredIndex
                // from its image string, and today's date in the server culture's format. A name
                // containing a comma would shift later fields for any code that splits entries on
                // commas.
                itemList.items += business.ID.ToString() + "," + business.name + "," + 
                    ControllerUtility.FilterString(business.images)[business.featuredIndex] + "," + DateTime.Today.ToString()
                    + "|";
                // The whole row is marked Modified so the longer items string is written.
                db.Entry(itemList).State = EntityState.Modified;
                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                // Add failed
                return new StatusCodeResult(502);
            }

            return RedirectToAction("ManageItemList", new { id = itemListId});            
        }

        // GET: Admin/AddImageItem
        public async Task<ActionResult> AddImageItem(int? id)
        {
            if (id == null)
                return new StatusCodeResult(400);

            var itemlist = await db.itemlist.FindAsync(id);
            if (itemlist == null)
            {
                return new StatusCodeResult(404);
            }

            // Unlike the service picker, this one offers every business, because one business can
            // add several different images.
            var businessItems = db.business.Select(b => b)
                                    .AsNoTracking<Business>().Select(b => new AdminListBusinessItem(b, itemlist.ID));
            
            var paginatedList = await PaginatedList<AdminListBusinessItem>.CreateAsync(businessItems, 1, 10);

            return View(paginatedList);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> AddImageItem(AdminAddItem model)
        {
            // An empty image string or an invalid model is rejected before any lookup.
            if (String.IsNullOrEmpty(model.image) || !ModelState.IsValid)
            {
                return new StatusCodeResult(400);
            }

            var itemList = await db.itemlist.FirstOrDefaultAsync(il => il.ID == model.listId);
            var business = await db.business.FirstOrDefaultAsync(b => b.ID == model.serviceId);
            // A list that is not an image list is treated as not found, so only image lists accept
            // entries from here.
            if (itemList == null || business == null || itemList.listType != ListType.image)
            {
                return new StatusCodeResult(404);
            }

            string[] images = ControllerUtility.FilterString(model.image);
            for (int i=0; i < images.Length; ++i)
            {
                // Each image is added only if it appears nowhere in the list as a middle field,
                // whichever business added it. For example, posting "a.jpg" twice for two
                // businesses stores it once.
                if(!itemList.items.Contains("," + images[i] + ","))
                {
                    itemList.items += business.ID.ToString() + "," + business.name + "," + 
                        images[i] + "," + DateTime.Today.ToString() + "|";
                }
            }

            try
            {
                // A save failure is swallowed and the same empty view is returned as on success.
                db.Entry(itemList).State = EntityState.Modified;
                await db.SaveChangesAsync();
            }
            catch (Exception)
            {
                // Add failed
            }

            return View();
        }

        public async Task<IActionResult> GetListServiceImageItem(int? listId, int? serviceId)
        {
            // Task.Run only wraps creating the view-component result; the component itself renders
            // later in the pipeline.
            return await Task.Run(() => ViewComponent("ListServiceImageItem",
                                new { listId = listId, serviceId = serviceId }));
        }
        // POST: Admin/RemoveServiceItemFromList
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveServiceItemFromList(int? id, int? itemId)
        {
            // Here id is the business ID to remove and itemId is the item list's ID, the reverse
            // of the parameter names in AddServiceItem.
            if (id == null || itemId == null)
            {
                return new StatusCodeResult(400);
            }

            var itemList = await db.itemlist.FirstOrDefaultAsync(il => il.ID == itemId);
            if (itemList == null)
            {
                return new StatusCodeResult(502);
            }

            string[] items = ControllerUtility.FilterString(itemList.items);
            string temp = "";
            // Rebuilds the items string from every entry whose first field isn't the business ID,
            // adding "|" after each. Every image entry for that business is dropped.
            for (int i=0; i < items.Length; ++i)
            {   
                string[] parseStr = items[i].Split(',');                
                if (parseStr[0] == id.ToString())
                    items[i] = "";
                else
                    temp += items[i] + "|";
            }
            itemList.items = temp;

            // The list was loaded with tracking, so changing items is enough for SaveChanges to
            // update it.
            await db.SaveChangesAsync();
            
            return RedirectToAction("ManageItemList", new { id = itemList.ID});            
        }

        // POST: Admin/RemoveImageItemFromList
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveImageItemFromList(int? id, int? itemId, string image)
        {
            if (id == null || itemId == null)
            {
                return new StatusCodeResult(400);
            }

            var itemList = await db.itemlist.FirstOrDefaultAsync(il => il.ID == itemId);
            if (itemList == null)
            {
                return new StatusCodeResult(502);
            }

            string[] items = ControllerUtility.FilterString(itemList.items);
            string temp = "";
            for (int i=0; i < items.Length; ++i)
            {   
                string[] parseStr = items[i].Split(',');                
                // Only the entry that matches both the business ID and the image in its third
                // field is dropped, so the business's other images stay.
                if (parseStr[0] == id.ToString() && parseStr[2] == image)
                    items[i] = "";
                else
                    temp += items[i] + "|";
            }
            itemList.items = temp;

            await db.SaveChangesAsync();
            
            return RedirectToAction("ManageItemList", new { id = itemList.ID});            
        }

        // POST: Admin/FilterBusinessListItem
        public async Task<ActionResult> FilterBusinessListItem(FilterListItems filter)
        {
            // Category, name keyword and price bounds are applied through the shared filter; the
            // page and list id are used after it.
            var business = await AdminGlobalFilterBusiness(new BusinessFilter {
                keyword = filter.keyword, category = filter.category,
                maxPrice = filter.maxPrice, minPrice = filter.minPrice
            });

            if (!string.IsNullOrEmpty(filter.keyword))
            {
                // When a keyword is given, the name-filtered set is narrowed again by
                // ControllerUtility.BusinessKeywordSearch using the lowercased keyword.
                business = await Task.Run(() => ControllerUtility.BusinessKeywordSearch(business, filter.keyword.ToLower()));
            }

            var list = business.AsNoTracking<Business>().Select(b => new AdminListBusinessItem(b, filter.id));
            var page = filter.page == 0 ? 1 : filter.page;
            var paginatedList = await PaginatedList<AdminListBusinessItem>.CreateAsync(list, page, 10);
            var viewName = "_ListServiceItems";
            // The origin field is compared without regard to case: the image picker gets the image
            // partial and every other origin gets the service partial.
            if (filter.origin.ToLower() == "addimageitem")
                viewName = "_ListServiceImageItems";
            return PartialView(viewName, paginatedList);
        }

        // POST: Admin/FilterItemListContent
        public async Task<IActionResult> FilterItemListContent(int? id, int page = 1)
        {
            if (id == null)
            {
                return new StatusCodeResult(400);
            }

            // The list's contents are paged by the ManageItemList view component, not by this
            // controller.
            return await Task.Run(() => ViewComponent("ManageItemList", new { itemId = id, page = page }));
        }

        public ActionResult UserAutoComplete(string term)
        {
            // A deferred query over all roles except "admin". It is nested below so that the whole
            // match runs as one database query.
            var role = _roleManager.Roles.Where(m => m.Name != "admin");
            // Keeps users who hold at least one role other than admin, which leaves out users with
            // no roles at all.
            var list = _userManager.Users.Where(u => u.Roles.Any(r => role.Any(rl => rl.Id == r.RoleId)));
            var filteredList = 
                    list.Where(u => u.UserName.Contains(term)).Take(10)
                    .Select(u => new { label = u.UserName});
            // Returns at most 10 objects, each with a single label property holding the user name.
            return Json(filteredList);
        }

        public ActionResult ServiceAutoComplete(string term, string category)
        {
            var list = db.business.Select(b => b);
            // Matching is left to BusinessKeywordSearch with the lowercased term; unlike the other
            // autocompletes, this result has no size limit.
            list = ControllerUtility.BusinessKeywordSearch(list, term.ToLower());
            var filteredList =
                    list.Select(b => new { label = b.name });
            return Json(filteredList);
        }

        public ActionResult BookingAutoComplete(string term, int reqType = 0)
        {
            var booking = db.booking.Select(b => b);
            // Up to 10 names of businesses that have at least one booking and whose name contains
            // the term.
            var service = db.business
                            .Where(b => booking.Any(bk => bk.businessId == b.ID))
                            .Where(b => b.name.Contains(term)).Take(10)
                            .Select(b => new { label = b.name });
            
            // Up to 10 booking names, joined with the business names above; Union removes
            // duplicate labels, so the result holds at most 20 entries.
            var filteredList = 
                    booking.Where(b => b.name.Contains(term)).Take(10)
                    .Select(b => new { label = b.name })
                    .Union(service);

            return Json(filteredList);
        }


        /// <summary>
        /// Builds one deferred business query from the filter; nothing reaches the database until
        /// the caller enumerates or pages it. Each Task.Run only adds a Where clause.
        /// </summary>
        private async Task<IQueryable<Business>> AdminGlobalFilterBusiness(BusinessFilter filter)
        {
            var cat = utility.MapCategory(filter.category);
            var bus = from b in db.business select b;
            // An empty category or "all" means no category filter; the mapped category is used
            // only otherwise.
            if (!string.IsNullOrEmpty(filter.category) && filter.category != "all")
            {
                bus = await Task.Run(() => bus.Where(b => b.category == cat));
            }

            if (!string.IsNullOrEmpty(filter.keyword))
            {
                bus = await Task.Run(() => bus.Where(b => b.name.Contains(filter.keyword)));
            }

            // A price of 0 means no bound. For example, minPrice 100 and maxPrice 0 keep
            // businesses priced at 100 or more with no upper limit.
            if (filter.maxPrice != 0)
            {
                bus = await Task.Run(() => bus.Where(b => b.price <= filter.maxPrice));
            }

            if (filter.minPrice != 0)
            {
                bus = await Task.Run(() => bus.Where(b => b.price >= filter.minPrice));
            }

            return bus;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ApproveService(int serviceId)
        {
            var business = await db.business.FirstOrDefaultAsync(b => b.ID == serviceId);
            var msg = "fail";
            try
            {
                business.approved = true;
                // The ventures are tracked as the loop reads them, so the same SaveChanges call
                // also writes their approval along with the business.
                foreach (var v in db.ventures.Where(x => x.businessId == business.ID)) v.approvedByAdmin = true;
                db.Entry(business).State = EntityState.Modified;

                await db.SaveChangesAsync();
                msg = "success";
            }
            catch (Exception)
            {
            }


            // The status string "success" or "fail" is passed as the view model of the
            // ApproveService view.
            return View("ApproveService", msg);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult CheckRequest()
        {
            // Returns an empty JSON string and reads nothing from the request.
            return Json("");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the injected user manager and EF context when the controller is
                // disposed.
                if (_userManager != null)
                {
                    _userManager.Dispose();
                }
                if (db != null)
                {
                    db.Dispose();
                }
            }

            base.Dispose(disposing);
        }

    }
}
