/*
 * Flattens a business into text for one row of an admin business table.
 */
using System;
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    public class AdminListBusiness
    {   
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string category { get; set; }

        public AdminListBusiness()
        {

        }

        /// <summary>
        /// An empty email also shows "N/A", and category becomes the enum member's name; bus must
        /// not be null, as its members are read directly.
        /// </summary>
        public AdminListBusiness(Business bus){
            this.id = bus.ID;
            this.name = bus.name;
            // An empty phone shows "N/A".
            this.phone = String.IsNullOrEmpty(bus.phone) ? "N/A" : bus.phone;
            this.email = String.IsNullOrEmpty(bus.email) ? "N/A" : bus.email;
            this.category = bus.category.ToString();
        }

    }
}
