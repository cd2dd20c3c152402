/*
 * Defines the form models for creating and editing a business, plus the read-only models that
 * format a Business for display. CreateBusiness seeds a default cancellation policy, and
 * EditBusiness inherits it through its base constructor. BusinessDetail combines a Business with
 * its Policy and turns numbers and flags into display text such as "Yes", "N/A", "80%" or "7
 * Days". BusinessListing builds a shorter card from the business alone and can be refilled by
 * calling BindToList again.
 */
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class CreateBusiness
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
        public Category category { get; set; }
        public string address { get; set; }
        public CityState state { get; set; }
        public string description { get; set; }
        public bool flexLocation { get; set; }
        public int capacity { get; set; }
        public int price { get; set; }
        public string amenities { get; set; }
        public int selectedIndex { get; set; }

        [Display(Name = "Cancellation")]
        public bool cancel { get; set; }

        [Display(Name = "Refund")]
        public bool refund { get; set; }

        [Display(Name = "Days Before Cancellation")]
        public int daysToCancel { get; set; }

        [Display(Name = "Refund Percentage")]
        public int refundAmount { get; set; }

        [Display(Name = "Extra Details")]
        public string extraDetails { get; set; }

        /// <summary>
        /// The defaults allow cancellation with a full refund up to seven days out. The second
        /// constructor repeats these four values, so any change to the defaults has to be made in
        /// both places.
        /// </summary>
        public CreateBusiness()
        {
            cancel = true;
            refund = true;
            daysToCancel = 7;
            refundAmount = 100;
        }

        public CreateBusiness(string serviceName, string serviceAddress)
        {
            name = serviceName;
            address = serviceAddress;
            cancel = true;
            refund = true;
            daysToCancel = 7;
            refundAmount = 100;
        }
    }

    public class EditBusiness : CreateBusiness
    {
        public int id { get; set; }
        public string busLogo { get; set; }
        public string[] images { get; set; }

        /// <summary>
        /// Calling base() runs the CreateBusiness defaults, so a new EditBusiness starts with
        /// cancel and refund on, 7 days and 100 percent.
        /// </summary>
        public EditBusiness() : base()
        {

        }

    }

    public class SimpleBusinessDetail
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }

        public SimpleBusinessDetail()
        {

        }
    }

    public class BusinessDetail
    {
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
        public string description { get; set; }
        public int selectedIndex { get; set; }
        public string logo { get; set; }
        public string[] images { get; set; }

        //Extra details
        public string price { get; set; }
        public string capacity { get; set; }
        public string refundAmount { get; set; }
        public string daysToCancel { get; set; }
        public string travel { get; set; }
        public string cancel { get; set; }
        public string refund { get; set; }
        public string extraDetails { get; set; }
        public string amenities { get; set; }
        public bool approved { get; set; }

        //Ratings Extra details
        public List<DisplayReview> reviews { get; set; }

        public BusinessDetail() { }

        /// <summary>
        /// Both bus and policy must be non-null. Empty contact fields become "N/A". Policy numbers
        /// show only when their flag is on: with refund true and standardRefund 80, refundAmount is
        /// "80%", while with refund false it is "N/A" whatever amount is stored.
        /// </summary>
        public BusinessDetail(Business bus, Policy policy)
        {
            id = bus.ID;
            name = bus.name;
            // Unlike in BusinessListing, an empty address is not replaced with "N/A" here, so only
            // the comma and the state show.
            address = bus.address + ", " + bus.state.ToString();
            email = string.IsNullOrEmpty(bus.email) ? "N/A" : bus.email;
            phone = string.IsNullOrEmpty(bus.phone) ? "N/A" : bus.phone;
            website = string.IsNullOrEmpty(bus.website) ? "N/A" : bus.website;

            description = bus.description;
            logo = bus.logo;
            images = ControllerUtility.FilterString(bus.images);
            selectedIndex = bus.featuredIndex;
            travel = bus.flexLocation ? "Yes" : "No";
            price = bus.price.ToString();

            cancel = policy.cancel ? "Yes" : "No";
            refund = policy.refund ? "Yes" : "No";
            // A capacity below 1 counts as unset: 0 gives "N/A" and 50 gives "50".
            capacity = bus.capacity < 1 ? "N/A" : bus.capacity.ToString();
            refundAmount = policy.refund ? policy.standardRefund.ToString() + "%" : "N/A";
            daysToCancel = policy.cancel ? policy.daysToCancel.ToString() + " Days" : "N/A";
            extraDetails = policy.extraDetails;
            approved = bus.approved;
        }
    }

    public class BusinessListing
    {
        public int id { get; set; }
        public int selectedIndex { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string[] images { get; set; }
        public string price { get; set; }

        public BusinessListing(Business b)
        {
            BindToList(b);
        }
        /// <summary>
        /// Every field outside a condition is overwritten on each call. images and selectedIndex
        /// are assigned only when the business has images or a non-zero featured index. So
        /// rebinding an existing listing to a business without them keeps the earlier values of
        /// those two fields.
        /// </summary>
        public void BindToList(Business bus)
        {
            id = bus.ID;
            name = string.IsNullOrEmpty(bus.name) ? "N/A" : bus.name;
            address = string.IsNullOrEmpty(bus.address) ? "N/A" : bus.address;
            // The state is appended even when the address was empty, which gives "N/A, " followed
            // by the state.
            address += ", " + bus.state.ToString();
            email = string.IsNullOrEmpty(bus.email) ? "N/A" : bus.email;
            // int.ToString never returns an empty string, so the price always shows as a number
            // here. An empty phone shows "N/A", as it does in BusinessDetail.
            phone = string.IsNullOrEmpty(bus.phone) ? "N/A" : bus.phone;
            website = string.IsNullOrEmpty(bus.website) ? "N/A" : bus.website;
            price = string.IsNullOrEmpty(bus.price.ToString()) ? "N/A" : bus.price.ToString();

            if (bus.images != null)
                images = ControllerUtility.FilterString(bus.images);

            if (bus.featuredIndex != 0)
                selectedIndex = bus.featuredIndex;
        }
    }

}
