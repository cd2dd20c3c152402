using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Data;
using Microsoft.AspNetCore.Identity;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;
using JalsaVel.Models.TempModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;

namespace JalsaVel.Controllers
{
    [Authorize(Roles = "regular")]
    public partial class DashboardController : Controller
    {
        private readonly IHostingEnvironment _hostingEnv;

        public DashboardController(IHostingEnvironment env)
        {
            _hostingEnv = env;
            utility = new UtilityObject(_hostingEnv);
        }

        /// <summary>
        /// The index view of the page. Controller for /Dashboard/Index. Lists the businesses of the
        /// current user a page at a time.
        /// </summary>
        /// <param name="filter">Instance of the BusinessFilter viewmodel</param>
        /// <returns>The IActionResult to be displayed</returns>
        public async Task<IActionResult> Index(BusinessFilter filter)
        {
            AppUser user = await _userManager.GetUserAsync(User);
            string id = await _userManager.GetUserIdAsync(user);
            int pg = filter.curpage;
            int buz = filter.buzpage;
            IQueryable<BusinessListing> data = (from business in db.business
                                                where business.venture.userId == id
                                                select new BusinessListing()
                                                {
                                                    id = business.ID,
                                                    band = business.venture.tier.band,
                                                    business_name = business.venture.businessName,
                                                    category = business.venture.category.name,
                                                    subcategory = business.venture.subCategory.name,
                                                    district = business.venture.district.name,
                                                    location = business.venture.location
                                                }).AsNoTracking();
            PaginatedList<BusinessListing> filtered = await PaginatedList<BusinessListing>.CreateAsync(data.AsNoTracking(),
                pg == 0 ? 1 : pg, 10);
            return View(filtered);
        }

        /// <summary>
        /// The view to get create to business. Gets accessed from /Dashboard/Create
        /// </summary>
        /// <returns>Returns the Create view for the business</returns>
        public IActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// Creates the business in the database. Uses AJAX to complete the request. 
        /// Invalidates the request if the asp-validation fails or if the transaction 
        /// does not complete. Saves the image of the business to the disk using the utility
        /// object. Uses the model to populate the datafields
        /// </summary>
        /// <param name="newBusiness">The model instance of the business</param>
        /// <returns>Returns a JsonResult after the request completes</returns>
        [HttpPost]
        public async Task<IActionResult> Create(CreateBusiness newBusiness)
        {

            if (ModelState.IsValid)
            {
                try
                {
                    var modelData = new List<string> { newBusiness.closing, newBusiness.registration_number,
                     newBusiness.opening, newBusiness.business_name, newBusiness.building_name, newBusiness.door_number,
                     newBusiness.phone_number, newBusiness.website };

                    var validatedModelData = new List<bool>();

                        foreach(var item in modelData)
                    {
                        validatedModelData.Add(utility.validateLength(item));
                    }

                    foreach (var item in validatedModelData)
                    {
                        if (item != true)
                        {
                            newBusiness.Invalidate();
                            return Json("CreateBusiness Model data length exceeded. Please check your entries");
                        }
                    }
                    Business bus = MapperData.MapToBusiness(newBusiness);
                    bus.establishment_date = DateTime.UtcNow;
                    bus.status = 0;
                    if (Request.Form.Files.Count > 0)
                    {
                        string path = await utility.SaveImageAsync(Request.Form.Files.GetFile("logo"));
                        bus.logo = path;
                        List<IFormFile> files = Request.Form.Files.ToList();
                        files.Remove(Request.Form.Files.GetFile("logo"));

                        bus.images = await utility.HandleSaveImageAsync(files);
                    }
                    db.business.Add(bus);
                    await db.SaveChangesAsync();
                    return Json("Success");
                }
                catch (Exception ex)
                {
                    string message = ex.StackTrace;
                    return Json("Error " + message);
                }
            }
            else
            {
                return Json("Error");
            }
        }

        /// <summary>
        /// The view to edit the business. Has asychronous implementation where three entities are calculated
        /// concurrently. Sends the newly created EditBusiness view model for the business view. Redirects 
        /// to the Index view in case of error.
        /// </summary>
        /// <param name="id">The id of the business to edit</param>
        /// <returns></returns>
        public async Task<IActionResult> Edit(int id)
        {
            try
            {
                Business business = await db.business.FindAsync(id);
                AppUser user = await _userManager.GetUserAsync(User);
                string userId = await _userManager.GetUserIdAsync(user);

                Venture venture;
                Task<Venture> venturequery = (from v in db.ventures
                                              where v.businessId == id && v.userId == userId
                                              select v).AsNoTracking().FirstOrDefaultAsync();

                Amenities amenities;
                Task<Amenities> amenitiesquery = (from am in db.amenities
                                                  where am.businessId == business.ID
                                                  select am).AsNoTracking().FirstOrDefaultAsync();
                Policy policy;
                Task<Policy> policyquery = (from p in db.policy
                                            where p.businessId == business.ID
                                            select p).AsNoTracking().FirstOrDefaultAsync();
                await Task.WhenAll(venturequery, amenitiesquery, policyquery);

                venture = venturequery.Result;
                if (venture == null)
                {
                    return RedirectToAction("Index");
                }
                amenities = amenitiesquery.Result;
                if (amenities == null)
                {
                    amenities = new Amenities();
                }
                policy = policyquery.Result;
                if (policy == null)
                {
                    policy = new Policy();
                }
                EditBusiness editModel = MapperData.MapFromModels(business, venture, amenities, policy);
                return View(editModel);
            }
            catch (Exception ex)
            {
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// This is used to update the changes made in the business. Uses AJAX to do the process. 
        /// The differences are updated using the id in the edited model. Returns an error status
        /// in case of error.
        /// </summary>
        /// <param name="busModel">The business model</param>
        /// <returns>Returns a JsonResult indicating the status of the response</returns>
        [HttpPost]
        public async Task<JsonResult> Edit(EditBusiness busModel)
        {

            if (busModel.id != 0)
            {
                try
                {
                    Business businessupdate;
                    businessupdate = await db.business.FindAsync(busModel.id);
                    AppUser user = await _userManager.GetUserAsync(User);
                    string userId = await _userManager.GetUserIdAsync(user);
                    var ventures = await (from v in db.ventures
                                          where v.businessId == busModel.id && v.userId == userId
                                          select v).FirstOrDefaultAsync();
                    if (ventures == null)
                    {
                        return Json("BadRequest");
                    }
                    else
                    {
                        /*
                         * Process of completing the update:
                         * Firstly, pull the vessels into this context. This allows all the amenities, business, and policy to populated
                         * Next, bind their corresponding values from edit model to the databinding
                         * Set the appropriate entity state while saving changes
                         */
                        var amenities = await (from m in db.amenities
                                               where m.businessId == businessupdate.ID
                                               select m).FirstOrDefaultAsync();

                        amenities = utility.BindAmenities(businessupdate.category, busModel.amenities, amenities);

                        var policy = await (from m in db.policy
                                            where m.businessId == businessupdate.ID
                                            select m).FirstOrDefaultAsync();

                        policy = utility.BindPolicy(busModel, policy);

                        businessupdate = utility.BindBusinessModel(busModel, businessupdate);

                        string file_path = await utility.SaveImageAsync(Request.Form.Files["logo"]);

                        if (!string.IsNullOrEmpty(file_path))
                        {
                            utility.DeleteImage(businessupdate.logo);
                            businessupdate.logo = file_path;
                        }

                        Business business = businessupdate;
                        var images = business.images;
                        business.images = images + await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

                        db.Entry(businessupdate).State = EntityState.Modified;
                        db.Entry(amenities).State = EntityState.Modified;
                        db.Entry(policy).State = EntityState.Modified;
                        await db.SaveChangesAsync();
                        return Json("Success");
                    }
                }
                catch (Exception ex)
                {
                    return Json("BadRequest");
                }
            }
            else
            {
                return Json("BadRequest");
            }
        }

        /// <summary>
        /// Deletes the business from the database and the folder. Firstly, checks if the business 
        /// belongs to the user and removes all associations and then deletes the files. Returns a
        /// bad request if the business is not the user's, and redirects if a database error occurs.
        /// </summary>
        /// <param name="id">Id of the business to delete</param>
        /// <returns>Returns an IActionResult to redirect appropriately</returns>
        public async Task<IActionResult> Delete(int id)
        {
            Business business = await db.business.FindAsync(id);

            AppUser user = await _userManager.GetUserAsync(User);
            string user_id = await _userManager.GetUserIdAsync(user);
            if (!(ControllerUtility.IsOwner(business.venture, user_id)))
            {
                return new StatusCodeResult(400);
            }
            try
            {
                var venture = from v in db.ventures.Select(v => v)
                              where v.businessId.Equals(business.ID)
                              select v;

                utility.DeleteImage(business.logo);
                foreach (var item in business.images.Split('|'))
                {
                    utility.DeleteImage(item);
                }

                db.business.Remove(business);
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                return RedirectToAction("Delete", new { id = id, confirmation = false });
            }
            return RedirectToAction("Index");
        }
    }
}
