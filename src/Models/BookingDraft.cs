/*
 * Holds a booking's form values before it becomes a Booking, without status, request type or
 * booking date; BookingForm's draft constructor turns one back into form values. eventStart and
 * eventEnd stay DateTime.MinValue until set.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;

namespace JalsaVel.Models
{
    public class BookingDraft
    {
        public int ID { get; set; }
        public int businessId { get; set; }
        public string customerId { get; set; }
        public int duration { get; set; }
        public System.DateTime eventStart { get; set; }
        public System.DateTime eventEnd { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public int capacity { get; set; }
        public int price { get; set; }
        public EventType eventType { get; set; }
        public string phone { get; set; }
        public string email { get; set; }

        public Business business { get; set; }

    }
}
