/*
 * Runs the signed-in user's dashboard for business listings: it lists, shows, creates, drafts,
 * publishes, deletes and filters businesses. Form posts bind to CreateBusiness or EditBusiness,
 * which ControllerUtility turns into Business, Policy and Amenities rows saved through
 * AppDbContext. After that, a Venture row links the user to the new business, and the user is
 * added to the serviceAdmin role. Access checks compare the current user id with the venture
 * (ControllerUtility.IsOwner) or with a draft's userId. Image file names are kept in one
 * '|'-separated string per business or draft, and the files are saved and deleted through the
 * shared utility instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using JalsaVel.Models;
using Microsoft.AspNetCore.Identity;
using JalsaVel.Services;
using JalsaVel.Data.Context;
using Microsoft.AspNetCore.Http;
using JalsaVel.UtilityScripts;
using JalsaVel.Models.ViewModels;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using JalsaVel.ExtensionMethods;
using Microsoft.AspNetCore.Http.Features;

namespace JalsaVel.Controllers
{
    [Authorize(Roles = "regular")]
    public partial class DashboardController : Controller
    {
        #region Initialization
        private AppDbContext db;
        private readonly UserManager<AppUser> _userManager;
        private readonly IEmailSender _emailSender;
        private readonly ISmsSender _smsSender;
        /// <summary>
        /// One ControllerUtility per controller instance; it binds models and does all image file
        /// work for the actions below.
        /// </summary>
        private ControllerUtility utility = new ControllerUtility();
        private readonly IHostingEnvironment _environment;

        public DashboardController(
            UserManager<AppUser> userManager,
            IEmailSender emailSender,
            ISmsSender smsSender,
            AppDbContext context,
            IHostingEnvironment environment)
        {
            _userManager = userManager;
            _emailSender = emailSender;
            _smsSender = smsSender;
            db = context;
            _environment = environment;
            // Hands the hosting environment to the utility in the constructor, so every action's
            // image save or delete call runs after the environment is set.
            utility.SetEnv(_environment);
        }
        #endregion

        #region Index Page

        /// <summary>
        /// Builds the dashboard from the user's ventures and lists their drafts in ViewBag.drafts.
        /// </summary>
        [ActionName("Index")]
        public async Task<IActionResult> Index(int page = 1)
        {
            var user = await _userManager.GetUserAsync(User);
            var userId = await _userManager.GetUserIdAsync(user);
            User.GetSubscriptionContext(user);
            // subscribedBus is both the page size passed to Take and the multiplier for the skip
            // count: it is 1 only when GetActiveSubscription returns SubscriptionContext.None, and
            // 0 otherwise.
            var subscribedBus = 0;
            if (User.GetActiveSubscription(user) == SubscriptionContext.None)
            {
                subscribedBus = 1;
            }
            // Worked example: page 3 with subscribedBus 1 skips 2 ventures and takes 1; with
            // subscribedBus 0 the skip is 0 and Take(0) returns no rows.
            int amountToSkip = (page - 1) * subscribedBus;
            var viewModel = new BusinessFilter();
            //get business where user is service admin
            if (User.IsInRole("serviceAdmin"))
            {
                // Each venture is mapped to its Business through a per-row FirstOrDefault, so a
                // venture whose business row is gone yields a null entry in the list.
                var list = db.ventures
                .Where(v => v.userId == userId)
                .Skip(amountToSkip)
                .Take(subscribedBus)
                .Select(b => db.business.FirstOrDefault(x => x.ID == b.businessId))
                .ToList();

                viewModel.businesses = list;
            }

            //get all businesses the user is an owner of
            if (User.IsInRole("owner"))
            {
                var businessVentures = db.ventures
                .Where(b => b.userId == userId)
                .Skip(amountToSkip)
                .Take(subscribedBus)
                .Select(b => db.business.FirstOrDefault(x => x.ID == b.businessId))
                .ToList();

                // Runs after the serviceAdmin branch, so a user in both roles gets this list; with
                // identical queries the result is the same.
                viewModel.businesses = businessVentures;
            }

            //drafts of the user, with links to edit, publish or discard them
            ViewBag.drafts = db.businessDraft.Where(d => d.userId == userId).ToList();
            return View("Index", viewModel);
        }

        #endregion

        #region Details Page

        /// <summary>
        /// Shows one business only when it exists, has both a Policy and an Amenities row, and the
        /// current user owns it through its venture; any other case returns 400 rather than 404.
        /// </summary>
        [ActionName("Detail")]
        public async Task<IActionResult> Detail(int? id)
        {
            BusinessFilter viewModel = null;
            if (id == null)
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            AppUser user = await _userManager.GetUserAsync(User);
            String userId = await _userManager.GetUserIdAsync(user);

            Business business = await db.business.FirstOrDefaultAsync(b => b.ID == id);
            Policy policy = await db.policy.FirstOrDefaultAsync(p => p.business.ID == id);
            Amenities amenity = await db.amenities.FirstOrDefaultAsync(p => p.business.ID == id);

            if (business != null &&
                policy != null &&
                amenity != null &&
                ControllerUtility.IsOwner(business.venture, userId))
            {
                // The policy and amenity loaded above serve only as existence checks; the view
                // model reloads the business and policies as lists and does not carry amenities.
                viewModel = new BusinessFilter()
                {
                    businesses = db.business
                        .Where(v => v.ID == id)
                        .ToList(),
                    policies = db.policy
                        .Where(p => p.business.ID == id)
                        .ToList(),
                };
                return View(viewModel);
            }
            else
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }
        }

        #endregion

        #region Create Business
         //creating business
        public IActionResult Create(string name, string address)
        {
            // The GET form is prefilled from the name and address query values, which may be null.
            CreateBusiness myModel = new CreateBusiness(name, address);
            return View(myModel);
        }

        /// <summary>
        /// Creates a business and answers with a JSON string: "success", or one of three messages
        /// telling the client which stage failed.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> Create(CreateBusiness busModel)
        {
            bool valid = ModelState.IsValid;
            string err_msg = "";
            // Stops before any file is written when model validation fails.
            if (!valid) return Json("Invalid Business Details, Please Check the Form");

            try
            {
                Business business = utility.BindBusinessModel(busModel);

                // The logo is read from the "logo" form file, while the whole form file
                // collection, logo included, goes to HandleSaveImageAsync.
                business.logo = await utility.SaveImageAsync(Request.Form.Files["logo"]);
                business.images = await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

                Policy policy = utility.BindPolicy(busModel);
                policy.business = business;

                Amenities amenity = utility.BindAmenities(busModel.category, busModel.amenities);
                amenity.business = business;

                // Policy and Amenities point at the unsaved Business, so this single
                // SaveChangesAsync inserts all three and assigns business.ID.
                db.policy.Add(policy);
                db.amenities.Add(amenity);
                db.business.Add(business);
                await db.SaveChangesAsync();

                // Linking happens in a second save; if it throws, the business from the first save
                // stays stored and the client receives the link message instead of the create
                // message.
                Venture venture = new Venture();
                venture.business = await db.business.FindAsync(business.ID);
                try
                {
                    if (venture.business != null)
                    {
                        venture.user = await _userManager.GetUserAsync(User);
                        if (venture.user != null)
                        {
                            venture.userId = await _userManager.GetUserIdAsync(venture.user);
                        }

                        venture.businessId = venture.business.ID;
                        db.ventures.Add(venture);

                        await db.SaveChangesAsync();

                        try
                        {
                            // Adding the role happens after the venture is saved, and any
                            // exception here is swallowed, so "success" is still returned.
                            await _userManager.AddToRoleAsync(venture.user, "serviceAdmin");
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    return Json("success");
                }
                catch (Exception ex)
                {
                    err_msg = "Unable to Create and Link Business to User, Please Try Again";
                }
            }
            catch (Exception ex)
            {
                err_msg = "Unable to Create Business, Please Try Again";
            }

            return Json(err_msg);
        }
        #endregion

        #region Draft
        /// <summary>
        /// Saves the form as a BusinessDraft owned by the current user id, with no ModelState
        /// check; any exception gives "error".
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> CreateDraft(CreateBusiness busModel)
        {
            try
            {
                BusinessDraft draft = utility.BindBusinessDraftModel(busModel);
                draft.userId = _userManager.GetUserId(User);

                draft.logo = await utility.SaveImageAsync(Request.Form.Files["logo"]);
                draft.images = await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

                db.businessDraft.Add(draft);
                await db.SaveChangesAsync();

                return Json("success");
            }
            catch (Exception ex)
            {

            }

            return Json("error");
        }

        /// <summary>
        /// Returns 404 both for a missing draft and for a draft owned by another user.
        /// </summary>
        public async Task<IActionResult> EditDraft(int? id)
        {
            if (id == null)
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            BusinessDraft draft = await db.businessDraft.FindAsync(id);
            if (draft == null || draft.userId != _userManager.GetUserId(User))
            {
                return new StatusCodeResult(StatusCodes.Status404NotFound);
            }

            EditBusiness edit = utility.BindEditBusinessDraft(draft);

            return View(edit);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> EditDraft(EditBusiness draftModel)
        {
            BusinessDraft draft = await db.businessDraft.FindAsync(draftModel.id);
            if (draft == null || draft.userId != _userManager.GetUserId(User))
            {
                return Json("error");
            }

            try
            {
                draft = utility.BindEditDraftToModel(draftModel, draft);
                db.Entry(draft).State = EntityState.Modified;

                // An empty or null result from SaveImageAsync means no new logo was uploaded, so
                // the old logo file is deleted only when a replacement exists.
                string logo = await utility.SaveImageAsync(Request.Form.Files["logo"]);
                if (!string.IsNullOrEmpty(logo))
                {
                    utility.DeleteImage(draft.logo);
                    draft.logo = logo;
                }

                // New images are appended to the existing string, so earlier draft images are
                // kept.
                draft.images += await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

                await db.SaveChangesAsync();
                return Json("success");
            }
            catch (Exception ex)
            {

            }

			return Json("error");
		}

        /// <summary>
        /// Publishes a draft: it builds a business from the posted fields and moves the draft's
        /// logo and images onto it.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> DraftToProduct(EditBusiness draft)
        {
            Business business = utility.BindBusinessModel(draft);
            //the listing keeps the draft's logo and images
            BusinessDraft saved = await db.businessDraft.FindAsync(draft.id);
            // The ownership check on the stored draft happens before any file is saved.
            if (saved == null || saved.userId != _userManager.GetUserId(User)) return Json("error");
            business.logo = saved.logo;

            string logo = await utility.SaveImageAsync(Request.Form.Files["logo"]);
            if (!string.IsNullOrEmpty(logo))
            {
                // business.logo still holds the draft's logo at this point, so the draft's logo
                // file is deleted when a new one replaces it.
                utility.DeleteImage(business.logo);
                business.logo = logo;
            }

            // The stored draft images come first, followed by any newly uploaded ones.
            business.images = saved.images + await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

            Policy policy = utility.BindPolicy<EditBusiness>(draft);
            policy.business = business;

            Amenities amenity = utility.BindAmenities(draft.category, draft.amenities);
            amenity.business = business;


            db.policy.Add(policy);
            db.amenities.Add(amenity);
            db.business.Add(business);
            await db.SaveChangesAsync();

            Venture venture = new Venture();
            venture.business = await db.business.FindAsync(business.ID);
            try
            {
                // Find returns the draft already tracked above; its removal is written only by the
                // SaveChangesAsync inside the next block, so the draft remains when
                // venture.business is null.
                BusinessDraft draftObj = await db.businessDraft.FindAsync(draft.id);
                db.businessDraft.Remove(draftObj);

                if (venture.business != null)
                {
                    venture.user = await _userManager.GetUserAsync(User);
                    if (venture.user != null)
                    {
                        venture.userId = await _userManager.GetUserIdAsync(venture.user);
                    }

                    venture.businessId = venture.business.ID;
                    db.ventures.Add(venture);

                    await db.SaveChangesAsync();

                    try
                    {
                        await _userManager.AddToRoleAsync(venture.user, "serviceAdmin");
                    }
                    catch (Exception e)
                    {

                    }
                }

                return Json("success");
            }
            catch (Exception ex)
            {

            }

			return Json("error");
		}
        #endregion

        #region Delete Business
        /// <summary>
        /// Renders the DeleteConfirmation view component with the item id, type and user id from
        /// the request.
        /// </summary>
        public IActionResult ConfirmDeleteItem(DeleteItemConfirmation delete)
        {
            return ViewComponent("DeleteConfirmation", new { 
                itemId = delete.itemId, 
                itemType = delete.itemType, 
                userId = delete.userId 
            });
        }

        /// <summary>
        /// Shows the delete confirmation page for a business the current user owns;
        /// saveChangesError is set by the POST action's redirect when its delete fails.
        /// </summary>
        [Authorize(Roles = "serviceAdmin")]
        public async Task<IActionResult> Delete(int? id, bool? saveChangesError = false)
        {
            if (id == null)
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            if (saveChangesError.GetValueOrDefault())
            {
                ViewBag.ErrorMessage = "Delete failed. Try again, and if the problem persists see your system administrator.";
            }


            Business business = await db.business.FindAsync(id);

            if (business == null)
            {
                return new StatusCodeResult(StatusCodes.Status404NotFound);
            }

            AppUser user = await _userManager.GetUserAsync(User);
            string userId = await _userManager.GetUserIdAsync(user);
            // A non-owner gets 400, the same status as a missing id.
            if (!ControllerUtility.IsOwner(business.venture, userId))
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            EditBusiness delete = utility.BindEditBusinessModel(business);

            return View(delete);
        }

        [Authorize(Roles = "serviceAdmin")]
        [ActionName("Delete")]
        [HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteConfirmed(int id)
        {
            // Deletes the business row, then its files; a failed save redirects back to the
            // confirmation page with the error flag set.
            Business business = await db.business.FindAsync(id);
            if (business == null) return new StatusCodeResult(StatusCodes.Status404NotFound);

            AppUser user = await _userManager.GetUserAsync(User);
            string userId = await _userManager.GetUserIdAsync(user);
            if (!ControllerUtility.IsOwner(business.venture, userId))
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            try
            {
                // The row is removed before the files, so files are deleted only after
                // SaveChangesAsync succeeds.
                db.business.Remove(business);
                await db.SaveChangesAsync();

                utility.DeleteImage(business.logo);
                // Split on '|' yields every stored name, plus an empty last element when the
                // string ends with '|'; each element goes to DeleteImage.
                string[] images = business.images.Split('|');
                for (int i = 0; i < images.Length; i++)
                {
                    utility.DeleteImage(images[i]);
                }
            }
            catch (Exception ex)
            {
                return RedirectToAction("Delete", new
                {
                    id = id,
                    saveChangesError = true
                });
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// GET side of discarding a draft; it uses the same 404 rule for missing and foreign drafts
        /// as EditDraft.
        /// </summary>
        [ActionName("Discard")]
        public async Task<IActionResult> DiscardDraft(int? id, bool? saveChangesError = false)
        {
            if (id == null)
            {
                return new StatusCodeResult(StatusCodes.Status400BadRequest);
            }

            if (saveChangesError.GetValueOrDefault())
            {
                ViewBag.ErrorMessage = "Delete failed. Try again, and if the problem persists see your system administrator.";
            }


            BusinessDraft draft = await db.businessDraft.FindAsync(id);
            if (draft == null || draft.userId != _userManager.GetUserId(User))
            {
                return new StatusCodeResult(StatusCodes.Status404NotFound);
            }

            EditBusiness delete = utility.BindEditBusinessDraft(draft);

            return View(delete);
        }

        [ActionName("Discard")]
        [HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> DiscardDraft(int id)
        {
            BusinessDraft draft = await db.businessDraft.FindAsync(id);
            if (draft == null || draft.userId != _userManager.GetUserId(User)) return new StatusCodeResult(StatusCodes.Status404NotFound);

            try
            {
                utility.DeleteImage(draft.logo);
                string[] images = draft.images.Split('|');
                for (int i = 0; i < images.Length; i++)
                {
                    utility.DeleteImage(images[i]);
                }

                db.businessDraft.Remove(draft);
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                return  RedirectToAction("Discard", new {
                    id = id,
                    saveChangesError = true
                });
                
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Removes one image from an owned business and answers with "success" or "error" as JSON.
        /// </summary>
        [Authorize(Roles = "serviceAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> DeleteImage(DeleteImage delete)
        {
            string msg = "error";
            if (ModelState.IsValid)
            {
                Business bus = await db.business.FindAsync(delete.id);
                AppUser user = await _userManager.GetUserAsync(User);
                string userId = await _userManager.GetUserIdAsync(user);
                // Prefixing images with '|' lets the first name match too. Worked example: images
                // "a.jpg|b.jpg|" becomes "|a.jpg|b.jpg|", which contains "|b.jpg|"; a name that is
                // only part of another name does not match.
                if (bus != null && ControllerUtility.IsOwner(bus.venture, userId) &&
                    (delete.name == bus.logo || ("|" + bus.images).Contains("|" + delete.name + "|")))
                {
                    // The file is deleted before the database update, so a later save failure
                    // leaves the file gone while the name stays stored.
                    utility.DeleteImage(delete.name);
                    if (delete.name != bus.logo)
                    {
                        string temp = delete.name + "|";
                        try
                        {
                            // The index into the prefixed string equals the name's start in the
                            // unprefixed one. Worked example: "|a.jpg|b.jpg|" has "|b.jpg|" at 6,
                            // and removing 6 characters ("b.jpg|") at 6 from "a.jpg|b.jpg|" leaves
                            // "a.jpg|".
                            int index = ("|" + bus.images).IndexOf("|" + temp);
                            string tempImage = bus.images.Remove(index, temp.Length);
                            bus.images = tempImage;
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    else
                    {
                        // Deleting the logo clears the field rather than removing a list entry.
                        bus.logo = "";
                    }

                    try
                    {
                        db.Entry(bus).State = EntityState.Modified;
                        await db.SaveChangesAsync();

                        msg = "success";
                    }
                    catch(Exception ex)
                    {

                    }
                    
                }
            }

            return Json(msg);
        }
        #endregion

        #region Service Request Actions

        [ValidateAntiForgeryToken]
        [HttpPost]
        public JsonResult CheckRequest()
        {
            // Accepts a posted, antiforgery-checked request and returns an empty JSON string
            // without reading anything.
            return Json("");
        }
        #endregion

        #region Filter User Service
        /// <summary>
        /// Filters the serviceAdmin user's own businesses by keyword on name or address and, unless
        /// category is "0", by category; the result reuses the Index view.
        /// </summary>
        public async Task<IActionResult> FilterUserService(BusinessFilter filter)
        {
            Expression<Func<Business, bool>> expr;
            //filter.category follows GetDisplayCategory: "0" all, "1" EventCenter and so on
            int businessType = Convert.ToInt32(filter.category) - 1;
            if (filter.category == "0")
            {
                expr = b => b.name.Contains(filter.keyword) ||
                            b.address.Contains(filter.keyword);

            }
            else
            {
                // The keyword test is grouped in parentheses so the category condition applies to
                // both the name and the address match.
                expr = b => (b.name.Contains(filter.keyword) ||
                            b.address.Contains(filter.keyword)) &&
                            (int)b.category == businessType;
            }

            var user = await _userManager.GetUserAsync(User);
            var userId = await _userManager.GetUserIdAsync(user);

            var viewModel = new BusinessFilter();
            //get business where user is service admin
            if (User.IsInRole("serviceAdmin"))
            {
                // The expression is applied after ventures are mapped to businesses, so only
                // businesses linked to this user are filtered; users outside serviceAdmin get an
                // unfilled view model.
                var list = db.ventures
                .Where(v => v.userId == userId)
                .Select(v => db.business.FirstOrDefault(b => b.ID == v.businessId))
                .Where(expr)
                .ToList();

                viewModel.businesses = list;
            }

            return View("Index" ,viewModel);
        }
        #endregion
    }
}
