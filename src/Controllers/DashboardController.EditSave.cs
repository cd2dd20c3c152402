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
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;

namespace JalsaVel.Controllers
{
    [Authorize(Roles = "regular")]
    public partial class DashboardController : Controller
    {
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
                    var venture = await (from v in db.ventures
                                          where v.businessId == busModel.id && v.userId == userId
                                          select v).FirstOrDefaultAsync();
                    if (venture == null)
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

                        businessupdate.images += await utility.HandleSaveImageAsync(Request.Form.Files.ToList());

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
    }
}
