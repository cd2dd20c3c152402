/*
 * Renders a confirmation for adding another user as admin of a service. The caller must hold the
 * "serviceAdmin" role and be judged owner of the service's ventures by Utility.IsOwner. The target
 * is then looked up by the email in the action and wrapped, with the service name, in a
 * ListServiceAdmin model. A failed check or an unknown email renders the default view.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models.ViewModels;
using JalsaVel.Models;
using JalsaVel.Data.Context;
using Microsoft.AspNetCore.Identity;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System;
using Microsoft.Extensions.Logging;
using Utility = JalsaVel.UtilityScripts.ControllerUtility;

namespace JalsaVel.ViewComponents{
    [ViewComponent]
    public class ConfirmUserActionViewComponent : ViewComponent{
        readonly AppDbContext db;

        readonly UserManager<AppUser> _userManager;

        public ConfirmUserActionViewComponent(AppDbContext context, UserManager<AppUser> manager){
            db = context;
            _userManager = manager;
        }
        public async Task <IViewComponentResult> InvokeAsync(UserAction action){
            var user = await _userManager.GetUserAsync(HttpContext.User);
            var roles = await _userManager.GetRolesAsync(user);
            // Task.Run only builds the query here; the database is read when the query is
            // enumerated.
            var venture = await Task.Run(()=>db.ventures.Where(v=>v.businessId==action.serviceId));
            if(roles.Contains("serviceAdmin") && Utility.IsOwner(venture,user.Id)){
                // From here on, user refers to the account being added, not the caller.
                user = await _userManager.FindByEmailAsync(action.email);
                if(user == null){
                    return View();
                }
                var newAdmin = new ListServiceAdmin(user,action.serviceId);
                var business = await db.business.FindAsync(action.serviceId);
                // If the business is not found, the exception is swallowed and the model keeps its
                // default serviceName.
                try{
                    newAdmin.serviceName = business.name;
                }catch(Exception){}
                return View("ConfirmServiceAdmin",newAdmin);
            }
            return View();
            
        }
    }
}
