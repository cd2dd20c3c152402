/*
 * Defines the booking form and the views built around Booking. BookingForm is the form model,
 * prefilled from a BookingDraft when one exists; Booking.BindBooking copies it onto a Booking, and
 * EditBooking adds the booking id for edits. ListBooking, BookingDetails and
 * DisplayCustomerBookingInfo flatten a booking, with its business where given, into display text,
 * while ManageReservationResponse carries a reply to a booking.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JalsaVel.UtilityScripts;
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// Fields map onto Booking through BindBooking, with bookingprice going to price; businessid
    /// and displayLocation are not read there.
    /// </summary>
    public class BookingForm
    {
        public int businessid { get; set; }
        /// <summary>
        /// Shows only the date part, as year-month-day, in edit inputs too, which is the value
        /// format HTML date inputs expect.
        /// </summary>
        [Display(Name = "Start Date")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime eventStart { get; set; }
        [Display(Name = "End Date")]
        [DataType(DataType.Date)]
        [DisplayFormat(DataFormatString = "{0:yyyy-MM-dd}", ApplyFormatInEditMode = true)]
        public DateTime eventEnd { get; set; }
        [Display(Name = "Name")]
        public string name { get; set; }
        [Display(Name = "Your Price")]
        public int bookingprice { get; set; }
        [Display(Name = "Type of Event")]
        public EventType eventType { get; set; }
        [Display(Name = "Phone")]
        public string phone { get; set; }
        [Display(Name = "Email")]
        public string email { get; set; }
        [Display(Name = "Number of Guests")]
        public int capacity { get; set; }

        [Display(Name = "Event Location")]
        public string address { get; set; }
        
        public bool displayLocation { get; set; }

        /// <summary>
        /// Dates start at today's midnight and capacity at 2. A posted form that leaves these
        /// fields out keeps those values instead of DateTime.MinValue and 0, so BindBooking's
        /// MinValue checks do not skip the dates.
        /// </summary>
        public BookingForm()
        {
            this.eventStart = DateTime.Today;
            this.eventEnd = DateTime.Today;
            this.capacity = 2;
        }
        
        /// <summary>
        /// Does not chain to the parameterless constructor, so every value shown comes from the
        /// draft.
        /// </summary>
        public BookingForm(BookingDraft draft)
        {
            this.eventStart = draft.eventStart;
            this.eventEnd = draft.eventEnd;
            // Capacity has a floor of 2: a draft with 0, 1 or -3 gives 2, and one with 40 keeps
            // 40.
            this.capacity = (draft.capacity == 0 || draft.capacity < 2) ? 2 : draft.capacity;
            this.name = draft.name;
            this.email = draft.email;
            this.phone = draft.phone;
            this.address = draft.address;
            this.bookingprice = draft.price;
            this.eventType = draft.eventType;
        }
    }

    /// <summary>
    /// Edit form for an existing booking, with id naming the booking being edited. Its constructors
    /// run BookingForm's parameterless constructor first.
    /// </summary>
    public class EditBooking : BookingForm
    {
        public int id { get; set; }
        public EditBooking()
        {
        }

        /// <summary>
        /// Prefills an edit form from the saved booking, its price included.
        /// </summary>
        public EditBooking(Booking booking)
        {
            this.name = booking.name;
            this.phone = booking.phone;
            this.email = booking.email;
            this.address = booking.address;
            // Copies capacity as stored, with no floor of 2, so a stored 0 overwrites the base
            // default of 2.
            this.capacity = booking.capacity;
            this.eventStart = booking.eventStart;
            this.eventEnd = booking.eventEnd;
            this.eventType = booking.eventType;
            this.bookingprice = booking.price;
        }
    }

    /// <summary>
    /// One row of a booking list. eventType holds the enum's numeric value, and both dates are
    /// formatted by GetDateString.
    /// </summary>
    public class ListBooking
    {
        public int id { get; set; }
        public int businessId { get; set; }
        public string customerName { get; set; }
        public string businessName { get; set; }
        public string offeredPrice { get; set; }
        public int eventType { get; set; }
        public int duration { get; set; }
        public string eventEnd { get; set; }
        public string eventStart { get; set; }
        public DateTime bookingDate { get; set; }
        public ReservationStatus status { get; set; }
        public LastResponder responder { get; set; }
        public ListBooking(Booking booking, Business business)
        {
            this.customerName = booking.name;
            this.businessName = business.name;
            this.eventType = (int) booking.eventType;
            this.eventStart = ControllerUtility.GetDateString(booking.eventStart);
            this.eventEnd = ControllerUtility.GetDateString(booking.eventEnd);
            // offeredPrice is the customer's booking price as text, e.g. 2500 gives "2500".
            this.offeredPrice = booking.price.ToString();
            this.status = booking.status;
            this.id = booking.ID;
            this.businessId = business.ID;
            this.bookingDate = booking.bookingDate;
        }
        
    }

    /// <summary>
    /// Full view of one booking for both parties. Optional text fields read "N/A" when null or
    /// empty; the customer's name is copied as it is.
    /// </summary>
    public class BookingDetails
    {
        public int id { get; set; }
        public int eventType { get; set; }
        public int duration { get; set; }
        public string askingPrice { get; set; }
        public string standardPrice { get; set; }

        public string customerPhone { get; set; }
        public string businessPhone { get; set; }

        //Client info
        public string customerName { get; set; }
        public string customerEmail { get; set; }

        //Business info
        public string businessName { get; set; }
        public string businessEmail { get; set; }
        public string businessAddress { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string bookingDate { get; set; }
        public ReservationStatus status { get; set; }
        public LastResponder responder { get; set; }
        public ManageReservationResponse response {get; set;}

        public BookingDetails(Booking booking, Business business)
        {
            this.id = booking.ID;
            this.customerName = booking.name;
            this.customerEmail = String.IsNullOrEmpty(booking.email) ? "N/A": booking.email;
            // An empty phone shows "N/A".
            this.customerPhone = String.IsNullOrEmpty(booking.phone) ? "N/A" : booking.phone;
            this.businessName = String.IsNullOrEmpty(business.name) ? "N/A" : business.name;
            this.businessEmail = String.IsNullOrEmpty(business.email) ? "N/A" : business.email;
            this.businessPhone = String.IsNullOrEmpty(business.phone) ? "N/A" : business.phone;
            // The business's stored address and state, as BusinessDetail shows them.
            this.businessAddress = business.address + ", " + business.state.ToString();
            this.eventType = (int) booking.eventType;
            this.askingPrice = booking.price.ToString();
            // standardPrice is the business's list price, shown next to askingPrice, the price
            // from the booking.
            this.standardPrice = business.price.ToString();
            this.start = ControllerUtility.GetDateString(booking.eventStart);
            this.end = ControllerUtility.GetDateString(booking.eventEnd);
            this.status = booking.status;
        }
    }

    /// <summary>
    /// Customer-side summary of one booking. start and end use DateTime.ToString, so they carry the
    /// time and follow the current culture, unlike the GetDateString text used by the other classes
    /// here.
    /// </summary>
    public class DisplayCustomerBookingInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string price { get; set; }
        public string start { get; set; }
        public string end { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public int businessId { get; set; }
        public ReservationStatus status { get; set; }

        public DisplayCustomerBookingInfo(Booking booking)
        {
            this.id = booking.ID;
            this.businessId = booking.businessId;
            this.name = booking.name;
            this.price = booking.price.ToString();
            this.start = booking.eventStart.ToString();
            this.end = booking.eventEnd.ToString();
            this.phone = booking.phone;
            this.email = booking.email;
            this.status = booking.status;
        }
    }

    /// <summary>
    /// Carries a reply to a booking, either bound through the parameterless constructor or copied
    /// from a stored ReservationResponse.
    /// </summary>
    public class ManageReservationResponse
    {
        public int bookingId {get; set;}
        public int responder {get; set;}
        public int offeredPrice {get; set;}
        public string reason {get; set;}

        public ManageReservationResponse()
        {

        }

        public ManageReservationResponse(ReservationResponse response)
        {
            this.bookingId = response.ID;
            this.responder = response.responder;
            this.offeredPrice = response.offeredPrice;
            this.reason = response.reason;
        }
    }
}
