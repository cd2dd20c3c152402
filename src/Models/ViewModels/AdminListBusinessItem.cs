/*
 * Flattens a business held in an admin item list into a row: id is the list entry's id passed in
 * as itemId, serviceId is the business's own ID, and images is whatever FilterString returns for
 * the business's images string.
 */
using JalsaVel.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Models.ViewModels
{
    public class AdminListBusinessItem{
        public int id { get; set; }
        public int serviceId { get; set; }
        public string name { get; set; }
        public string email{ get; set; }
        public string category { get; set; }
        public string[] images { get; set; }
        public AdminListBusinessItem(Business business, int itemId){
            this.id = itemId;
            this.serviceId = business.ID;
            this.name = business.name;
            this.email = business.email;
            this.category = business.category.ToString();
            this.images = ControllerUtility.FilterString(business.images);
        }
    }
}
