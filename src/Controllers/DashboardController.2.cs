using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using SendGrid;
using SendGrid.Helpers.Mail;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using Microsoft.AspNetCore.Hosting;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Controllers
{
    public partial class DashboardController : Controller
    {
        /// <summary>
        /// Shows a venue to its owner. Ownership is judged only against ventures an admin has
        /// approved, so an owner whose venture is still pending is refused here.
        /// </summary>
        public async Task<IActionResult> Details(int? id)
        {
            if (!id.HasValue)
            {
                // A missing id is treated as a bad request rather than a missing venue.
                return new StatusCodeResult(400);
            }

            try
            {
                var business = await db.business.FindAsync(id);
                // Task.Run only returns the query. Where is deferred, so the database is read when
                // IsOwner enumerates it, not on this line.
                var ventures = await Task.Run(() => db.ventures.Where(x => x.businessId == id && x.approvedByAdmin == true));

                var user = await _userManager.GetUserAsync(User);
                var userId = await _userManager.GetUserIdAsync(user);
                // A failed ownership check returns 400, the same code as a missing id, so the
                // caller cannot tell the two apart.
                if (!ControllerUtility.IsOwner(ventures, userId))
                {
                    return new StatusCodeResult(400);
                }
                // If FindAsync found no venue, business is null and reading business.ID throws.
                // The catch below then turns that into a redirect to Index.
                var policy = await db.policy
                    .FirstOrDefaultAsync(p => p.businessId == business.ID);
                var busmodel = new BusinessDetail(business, policy);
                var amenit = await db.amenities
                    .FirstOrDefaultAsync(m => m.businessId == business.ID);
                // Amenities are read as a single row per venue. FirstOrDefault takes the first
                // match if there are several, or null if there are none.
                busmodel.amenities = utility.BindAmenitiesToModel(amenit);

                // reviews
                var reviews = await db.reviews
                    .Where(r => r.businessID == id && r.approved)
                    .ToListAsync();
                // Only reviews flagged approved reach the view.
                busmodel.reviews = utility.GetReviews(reviews);

                return View(busmodel);
            }
            catch
            {
                // Any failure in the steps above, including a missing venue, lands here. The user
                // is sent to Index and no error is shown.
                return RedirectToAction("Index");
            }
        }

        /// <summary>
        /// Edit form. Unlike Details, any venture row linking this user to the venue is enough,
        /// whether or not an admin approved it.
        /// </summary>
        [HttpGet]
        [AuthorizeAttribute(Roles = "regular")]
        public async Task<IActionResult> Edit(int? id)
        {
            if (!id.HasValue)
            {
                return new StatusCodeResult(400);
            }

            var business = await db.business.FindAsync(id);
            var user = await _userManager.GetUserAsync(User);
            var userId = await _userManager.GetUserIdAsync(user);
            var venture = await db.ventures
                .FirstOrDefaultAsync(v => v.businessId == id && v.userId == userId);
            // Ownership is checked before existence. A non-owner asking for a venue that does not
            // exist gets 400, not 404.
            if (venture == null)
            {
                return new StatusCodeResult(400);
            }

            if (business == null)
            {
                return new StatusCodeResult(404);
            }
            var busModel = utility.BindEditBusinessModel(business);

            // Policy info
            var policy = await db.policy
                  .FirstOrDefaultAsync(m => m.businessId == business.ID);
            // The policy row may be null here. BindPolicyToModel receives it as it is.
            busModel = utility.BindPolicyToModel(busModel, policy);

            // Amenities info
            var amenit = await db.amenities
                .FirstOrDefaultAsync(m => m.businessId == business.ID);
            busModel.amenities = utility.BindAmenitiesToModel(amenit);

            return View(busModel);
        }

        /// <summary>
        /// Saves an owner's edits and answers with JSON: either an error message or a success link.
        /// Each section is saved with its own SaveChangesAsync, so a failure partway through leaves
        /// the earlier sections already stored.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [AuthorizeAttribute(Roles = "regular")]
        public async Task<JsonResult> Edit(EditBusiness busModel)
        {
            try
            {

                var user = await _userManager.GetUserAsync(User);
                var userId = await _userManager.GetUserIdAsync(user);
                var ownedVenture = await db.ventures
                    .FirstOrDefaultAsync(v => v.businessId == busModel.ID && v.userId == userId);
                // Ownership is re-checked on post. The business id comes from the form, so a user
                // cannot edit a venue they have no venture for.
                if (ownedVenture == null)
                {
                    return new JsonResult(
                        new { error = "Error.. Problem updating business edits" });
                }
                var businessupdate = await db.business
                    .FirstOrDefaultAsync(m => m.ID == busModel.ID);

                if (businessupdate == null)
                {
                    return new JsonResult(
                        new { error = "Error.. Duplicate information" });
                }
                // The chosen location must exist before anything is changed.
                var location = db.location.FirstOrDefault(a => a.ID == busModel.locationID);

                if (location == null)
                {
                    return new JsonResult(
                        new { error = "Error.. Location not available" });
                }

                // Name, address and email are stored trimmed and lower-cased. A null name, address
                // or email throws on Trim, and the catch below reports it as a general error.
                businessupdate.businessName = busModel.name.Trim().ToLower();
                businessupdate.businessAddress = busModel.address.Trim().ToLower() + "";
                // Description, phone and website are stored exactly as submitted.
                businessupdate.businessDesc = busModel.desc;
                businessupdate.businessPhone = busModel.phone;
                businessupdate.websiteUrl = busModel.websiteUrl;
                businessupdate.email = busModel.email.Trim().ToLower();
                businessupdate.locationID = busModel.locationID;

                // Amenities related info update
                Amenities amenityupdate = await db.amenities
                .FirstOrDefaultAsync(m => m.businessId == businessupdate.ID);

                // amenityupdate is null when the venue has no amenities row. The first assignment
                // then throws, and nothing further is saved.
                amenityupdate.eventSpace = busModel.amenities.eventSpace;
                amenityupdate.wifi = busModel.amenities.wifi;
                amenityupdate.parking = busModel.amenities.parking;
                amenityupdate.kitchen = busModel.amenities.kitchen;
                amenityupdate.dayOfCatering = busModel.amenities.dayOfCatering;
                amenityupdate.dressingRoom = busModel.amenities.dressingRoom;
                amenityupdate.venueProvidedOfficiant = busModel.amenities.venueProvidedOfficiant;
                amenityupdate.standingRoomOnly = busModel.amenities.standingRoom;
                amenityupdate.seatedofroom = busModel.amenities.seatedofroom;
                amenityupdate.seatedwithfoodbar = busModel.amenities.seatedwithfoodbar;
                amenityupdate.outdoors = busModel.amenities.outdoors;
                amenityupdate.outdoorswithshade = busModel.amenities.outdoorswithshade;
                amenityupdate.outdoorswithlight = busModel.amenities.outdoorswithlight;
                amenityupdate.dressingRoom = busModel.amenities.dressingRoom;
                amenityupdate.indooroutdoorcombo = busModel.amenities.indooroutdoorcombo;
                amenityupdate.localCatering = busModel.amenities.localCatering;
                amenityupdate.riser1x44 = busModel.amenities.riser1x44;
                amenityupdate.riser1x44small = busModel.amenities.riser1x44small;
                amenityupdate.riser2x44 = busModel.amenities.riser2x44;
                amenityupdate.riser2x44small = busModel.amenities.riser2x44small;
                amenityupdate.riser3x44 = busModel.amenities.riser3x44;
                amenityupdate.riser3x44small = busModel.amenities.riser3x44small;
                amenityupdate.riser4x44 = busModel.amenities.riser4x44;
                amenityupdate.riser4x44small = busModel.amenities.riser4x44small;
                amenityupdate.venuedecoritem1 = busModel.amenities.venuedecoritem1;
                amenityupdate.venuedecoritem2 = busModel.amenities.venuedecoritem2;
                amenityupdate.venuedecoritem3 = busModel.amenities.venuedecoritem3;
                amenityupdate.venuedecoritem4 = busModel.amenities.venuedecoritem4;
                amenityupdate.venuedecoritem5 = busModel.amenities.venuedecoritem5;
                amenityupdate.venuedecoritem6 = busModel.amenities.venuedecoritem6;
                amenityupdate.venuedecoritem7 = busModel.amenities.venuedecoritem7;
                amenityupdate.venuedecoritem8 = busModel.amenities.venuedecoritem8;
                amenityupdate.venuedecoritem9 = busModel.amenities.venuedecoritem9;
                amenityupdate.eventchairs1 = busModel.amenities.eventchairs1;
                amenityupdate.eventchairs2 = busModel.amenities.eventchairs2;
                amenityupdate.eventchairs3 = busModel.amenities.eventchairs3;
                amenityupdate.eventchairs4 = busModel.amenities.eventchairs4;
                amenityupdate.eventchairs5 = busModel.amenities.eventchairs5;
                amenityupdate.eventchairs6 = busModel.amenities.eventchairs6;
                amenityupdate.eventchairs7 = busModel.amenities.eventchairs7;
                amenityupdate.eventchairs8 = busModel.amenities.eventchairs8;
                amenityupdate.eventchairs9 = busModel.amenities.eventchairs9;
                amenityupdate.eventchairs10 = busModel.amenities.eventchairs10;
                amenityupdate.eventchairs11 = busModel.amenities.eventchairs11;
                amenityupdate.eventchairs12 = busModel.amenities.eventchairs12;
                amenityupdate.eventchairs13 = busModel.amenities.eventchairs13;
                amenityupdate.eventchairs14 = busModel.amenities.eventchairs14;
                amenityupdate.eventchairs15 = busModel.amenities.eventchairs15;
                amenityupdate.eventchairs16 = busModel.amenities.eventchairs16;
                amenityupdate.eventchairs17 = busModel.amenities.eventchairs17;
                amenityupdate.eventchairs18 = busModel.amenities.eventchairs18;
                amenityupdate.eventchairs19 = busModel.amenities.eventchairs19;
                amenityupdate.eventchairs20 = busModel.amenities.eventchairs20;
                amenityupdate.eventchairs21 = busModel.amenities.eventchairs21;
                amenityupdate.eventchairs22 = busModel.amenities.eventchairs22;
                amenityupdate.eventchairs23 = busModel.amenities.eventchairs23;
                amenityupdate.eventchairs24 = busModel.amenities.eventchairs24;
                amenityupdate.eventtables72immovable = busModel.amenities.eventtables72in;
                amenityupdate.eventtables72movable = busModel.amenities.eventtables72inmove;
                amenityupdate.eventtables48movable = busModel.amenities.eventtables48inmove;
                amenityupdate.eventtables48immovable = busModel.amenities.eventtables48in;
                amenityupdate.eventtables30 = busModel.amenities.eventtables30;
                amenityupdate.eventtables60 = busModel.amenities.eventtables60;
                amenityupdate.eventtables60device = busModel.amenities.eventtables60device;
                amenityupdate.eventtables5ft = busModel.amenities.eventtables5ft;
                amenityupdate.eventtables8ft = busModel.amenities.eventtables8ft;
                amenityupdate.eventtablesnonspecified = busModel.amenities.eventtablesnonspecified;
                amenityupdate.eventFurnitureCouch = busModel.amenities.eventFurnitureCouch;
                amenityupdate.eventFurnitureChair = busModel.amenities.eventFurnitureChair;
                amenityupdate.eventFurnitureBenches = busModel.amenities.eventFurnitureBenches;
                amenityupdate.eventFurnitureOttomans = busModel.amenities.eventFurnitureOttomans;
                amenityupdate.eventFurnitureDecorativeItem = busModel.amenities.eventFurnitureDecorativeItem;
                amenityupdate.eventFurnitureCoffeeTable = busModel.amenities.eventFurnitureCoffeeTable;
                amenityupdate.eventFurnitureHighTopTable = busModel.amenities.eventFurnitureHighTopTable;
                amenityupdate.eventFurnitureEventLinens = busModel.amenities.eventFurnitureEventLinens;
                amenityupdate.audio = busModel.amenities.audio;
                amenityupdate.video = busModel.amenities.video;

                amenityupdate.cocktailstation = busModel.amenities.cocktailstation;
                amenityupdate.appetizerstation = busModel.amenities.appetizerstation;
                amenityupdate.salademspresentation = busModel.amenities.salademspresentation;
                amenityupdate.displayboothbarkitchen = busModel.amenities.displayboothbarkitchen;
                amenityupdate.miscstations = busModel.amenities.miscstations;
                amenityupdate.bartender = busModel.amenities.bartender;
                amenityupdate.bartenderservesystem = busModel.amenities.bartenderservesystem;
                amenityupdate.cooking = busModel.amenities.cooking;
                amenityupdate.microwavesystem = busModel.amenities.microwavesystem;
                amenityupdate.stemware = busModel.amenities.stemware;
                amenityupdate.handiedrinksystem = busModel.amenities.handiedrinksystem;
                amenityupdate.licensedcoffee = busModel.amenities.licensedcoffee;
                amenityupdate.cateringeventplanner = busModel.amenities.cateringeventplanner;
                amenityupdate.cateringPartyRentalPlanning = busModel.amenities.cateringPartyRentalPlanning;
                amenityupdate.priceListPerPerson = busModel.amenities.priceListPerPerson;
                amenityupdate.priceListPerPlate = busModel.amenities.priceListPerPlate;
                amenityupdate.cateringavglowprice = busModel.amenities.cateringavglowprice;
                amenityupdate.cateringavghighprice = busModel.amenities.cateringavghighprice;
                amenityupdate.hospitColumn = busModel.amenities.hospitColumn;

                // The policy answers are also copied onto the amenities row, so both tables hold
                // the same policy flags after a save.
                amenityupdate.setupAfterNoon = busModel.policy.setupAfterNoon;
                amenityupdate.insurancerequired = busModel.policy.insurancerequired;
                amenityupdate.liabilitywaiver = busModel.policy.liabilitywaiver;
                amenityupdate.alcohols = busModel.policy.alcohols;
                amenityupdate.bars = busModel.policy.bars;
                amenityupdate.bottles = busModel.policy.bottles;
                amenityupdate.confetti = busModel.policy.confetti;
                amenityupdate.tacks = busModel.policy.tacks;
                amenityupdate.signage = busModel.policy.signage;
                amenityupdate.candles = busModel.policy.candles;
                amenityupdate.glitter = busModel.policy.glitter;
                amenityupdate.ribbon = busModel.policy.ribbon;
                amenityupdate.securityRequired = busModel.policy.securityRequired;
                amenityupdate.eventPlannersRequired = busModel.policy.eventPlannersRequired;
                amenityupdate.flowerPlannersRequired = busModel.policy.flowerPlannersRequired;
                amenityupdate.guestCountRequired = busModel.policy.guestCountRequired;
                amenityupdate.designPlanningFee = busModel.policy.designPlanningFee;

                // The row was loaded through this context and is already tracked. Marking it
                // Modified writes every column, not only the ones that changed.
                db.Attach(amenityupdate).State = EntityState.Modified;
                db.Update(amenityupdate);

                // From this point the business fields and amenities are committed, even if a later
                // step fails.
                await db.SaveChangesAsync();

                // Policy related info update
                Policy policyUpdate = await db.policy
                .FirstOrDefaultAsync(m => m.businessId == businessupdate.ID);

                // A venue without a policy row gets a new one, keyed to this business.
                if (policyUpdate == null)
                {
                    policyUpdate = new Policy();
                    policyUpdate.businessId = businessupdate.ID;
                }
                policyUpdate.setupAfterNoon = busModel.policy.setupAfterNoon;
                policyUpdate.insurancerequired = busModel.policy.insurancerequired;
                policyUpdate.liabilitywaiver = busModel.policy.liabilitywaiver;
                policyUpdate.alcohols = busModel.policy.alcohols;
                policyUpdate.bars = busModel.policy.bars;
                policyUpdate.bottles = busModel.policy.bottles;
                policyUpdate.confetti = busModel.policy.confetti;
                policyUpdate.tacks = busModel.policy.tacks;
                policyUpdate.signage = busModel.policy.signage;
                policyUpdate.candles = busModel.policy.candles;
                policyUpdate.glitter = busModel.policy.glitter;
                policyUpdate.ribbon = busModel.policy.ribbon;
                policyUpdate.securityRequired = busModel.policy.securityRequired;
                policyUpdate.eventPlannersRequired = busModel.policy.eventPlannersRequired;
                policyUpdate.flowerPlannersRequired = busModel.policy.flowerPlannersRequired;
                policyUpdate.guestCountRequired = busModel.policy.guestCountRequired;
                policyUpdate.designPlanningFee = busModel.policy.designPlanningFee;

                db.Attach(policyUpdate).State = EntityState.Modified;

                await db.SaveChangesAsync();

                // Update Venture table
                Venture venture = await db.ventures
                    .FirstOrDefaultAsync(c => c.businessId == businessupdate.ID && c.userId == userId);

                // The ownership check above already found a venture for this user and venue, so
                // this branch only runs if that row disappeared between the two reads. A venture
                // created here starts unapproved.
                if (venture == null)
                {
                    venture = new Venture();                    
                    venture.userId = userId ;
                    venture.businessId = businessupdate.ID;
                    venture.approvedByAdmin = false;

                    await db.ventures.AddAsync(venture);
                }
                // The place id is copied from the business row, keeping the venture's value in
                // step with it.
                venture.placeId = businessupdate.placeId;
                venture.googlePlusLink = busModel.googlepluslink;
                venture.yelpLink = busModel.yelplink;
                venture.instagramLink = busModel.instagramlink;
                venture.twitterLink = busModel.twitterlink;
                venture.facebookLink = busModel.facebooklink;
                // Each document is replaced only when a new file was posted. Leaving the upload
                // empty keeps the stored value.
                if (busModel.copyOfLicenseInsurance != null)
                {
                    venture.licenseInsurance = PostUploadToServer(busModel.copyOfLicenseInsurance);
                }

                if (busModel.copyOfLicenseBusiness != null)
                {
                    venture.licenseBusiness = PostUploadToServer(busModel.copyOfLicenseBusiness);
                }

                if (busModel.officialDocumentVentureWithOwner != null)
                {
                    venture.officialDoc = PostUploadToServer(busModel.officialDocumentVentureWithOwner);
                }
                db.Attach(venture).State = EntityState.Modified;

                await db.SaveChangesAsync();

                // Location update
                Location locationupdate = db.location.FirstOrDefault(
                    a => a.ID == businessupdate.locationID);

                // The address is rebuilt from the lower-cased street address plus the location's
                // own city, state and country. For example, "12 main st" with Springfield, IL, USA
                // gives "12 main st, Springfield, IL, USA".
                locationupdate.address = businessupdate.businessAddress + ", " +  locationupdate.city + ", " + locationupdate.state + ", " + locationupdate.country;
                // Coordinates come straight from the form with no range check.
                locationupdate.lat = busModel.lat;
                locationupdate.lon = busModel.lon;

                db.Attach(locationupdate).State = EntityState.Modified;

                await db.SaveChangesAsync();

            }
            catch (Exception ex)
            {
                // The exception is logged, but the client only sees a generic message, whichever
                // step failed.
                WebEventSource.Log.Error("Problem updating business edits", ex);
                return new JsonResult(new { error = "Error.. Problem updating business edits" });
            }
            // On success the client gets a link to the venue's detail page, built from the posted
            // id.
            return new JsonResult(
                new { success = @"https://eventportal.example/#business-detail?bid=" + busModel.ID});
        }
    }
}
