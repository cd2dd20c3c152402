/*
 * Flattens a booking and its business into text for one row of an admin booking table.
 */
using System;
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    public class AdminListBooking
    {
        public int id { get; set; }
        public string cName { get; set; }  // customer's name
        public string bName { get; set; }  // service's name
        public string customerPrice { get; set; }
        public string standardPrice { get; set; }
        public string eventType { get; set; }
        public string bookingDate { get; set; }

        public AdminListBooking()
        {

        }

        /// <summary>
        /// id, cName and eventType come from the booking, bName and standardPrice from the
        /// business; eventType becomes the enum member's name and standardPrice the price as text,
        /// e.g. 5000 gives "5000".
        /// </summary>
        public AdminListBooking(Booking booking, Business business)
        {
            this.id = booking.ID;
            this.cName = booking.name;
            this.bName = business.name;
            this.standardPrice = String.IsNullOrEmpty(business.price.ToString()) ? "N/A" : business.price.ToString();
            this.eventType = booking.eventType.ToString();
        }
    }
}
