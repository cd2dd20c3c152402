/*
 * Holds one customer booking of a business; BindBooking copies a submitted BookingForm onto it and
 * leaves businessId, customerId, status and reqType unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using JalsaVel.Models.ViewModels;

namespace JalsaVel.Models
{
    public class Booking
    {
        public int ID { get; set; }
        public int businessId { get; set; }
        public string customerId { get; set; }
        public int duration { get; set; }
        public DateTime eventStart { get; set; }
        public DateTime eventEnd { get; set; }
        public DateTime bookingDate { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public int capacity { get; set; }
        public int price { get; set; }
        public EventType eventType { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public ReservationStatus status { get; set; }
        public RequestType reqType { get; set; }

        public Business business { get; set; }

        /// <summary>
        /// name and email are replaced only when the form has text, so blank form fields keep the
        /// stored values; phone and address are copied even when empty. bookingDate is reset to the
        /// current local time on every call.
        /// </summary>
        public void BindBooking(BookingForm form)
        {
            eventType = form.eventType;
            if(!String.IsNullOrEmpty(form.name))
                name = form.name;
            if(!String.IsNullOrEmpty(form.email))
                email = form.email;
            phone = form.phone;
            address = form.address;
            capacity = form.capacity;
            price = form.bookingprice;
            bookingDate = DateTime.Now;
            // A DateTime.MinValue start leaves both dates and duration as they were, and the end
            // is taken only together with a start. duration counts whole days only, e.g. a start
            // on the 1st at noon and an end on the 3rd at 9:00 give 1.
            if(form.eventStart != DateTime.MinValue)
            {
                eventStart = form.eventStart;
                if(form.eventEnd != DateTime.MinValue)
                {
                    eventEnd = form.eventEnd;
                    duration = (form.eventEnd - form.eventStart).Days;
                }
            }
        }
    }
}
