using System;
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// One business row in an admin table, with text fields ready for display.
    /// </summary>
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

        public AdminListBusiness(Business bus){
            this.id = bus.ID;
            this.name = bus.name;
            // phone is an int, so its string is never empty; zero shows as "0", not "N/A".
            this.phone = String.IsNullOrEmpty(bus.phone.ToString()) ? "N/A" : bus.phone.ToString();
            this.email = String.IsNullOrEmpty(bus.email) ? "N/A" : bus.email;
            // address is never filled here, so it stays null.
            this.category = bus.category.ToString();
        }

    }
}
