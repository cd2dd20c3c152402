/*
 * Holds the filter and paging inputs for the business, booking, user and list-item searches.
 * Fields left unset keep their defaults, so an empty filter carries 0 for ints, false for bools
 * and DateTime.MinValue for dates.
 */
using System;

namespace JalsaVel.Models.ViewModels
{
    public class BusinessFilter
    {
        /// <summary>
        /// If page is passed to PaginatedList it must start at 1, since page 1 skips no rows and
        /// page 0 would ask for a negative skip.
        /// </summary>
        public int page { get; set; }
        public string amenities { get; set; }

        public string keyword { get; set; }
        public string state { get; set; }
        public string category { get; set; }
        public int capacity { get; set; }
        public bool travel { get; set; }
        public int maxPrice { get; set; }
        public int minPrice { get; set; }
        /// <summary>
        /// Unlike the other fields, businesses and policies hold lists of Business and Policy
        /// records.
        /// </summary>
        public System.Collections.Generic.List<Business> businesses { get; set; }
        public System.Collections.Generic.List<Policy> policies { get; set; }
    }

    public class BookingFilter
    {
        public int page { get; set; }
        public string route { get; set; }

        public string keyword { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public int maxPrice { get; set; }
        public int minPrice { get; set; }
        public Models.RequestType reqType { get; set; }
    }

    public class UserFilter
    {
        public int page { get; set; }

        public string keyword { get; set; }
        public string role { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }

    public class FilterListItems
    {
        public int id { get;set;}
        public string keyword { get; set; }
        public int page { get; set; }
        public string origin { get; set; }
        public string category { get; set; }
        public int maxPrice { get; set; }
        public int minPrice { get; set; }
    }
}
