/*
 * Holds a listed business's public details, pricing, capacity, ratings and discount window. The
 * constructor starts every new business unapproved, without a discount, with zero ratings, and
 * with discountStart and discountEnd set to the current local time, so the initial window has no
 * length.
 */
using System;
using System.Collections.Generic;

namespace JalsaVel.Models
{
    public class Business
    {
        public int ID { get; set; }
        public bool approved { get; set; }
        public string logo { get; set; }
        public string name { get; set; }
        public int featuredIndex { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
        public Category category { get; set; }
        public string description { get; set; }
        public string images { get; set; }
        public virtual ICollection<Venture> venture { get; set; }
        public string address { get; set; }
        public CityState state { get; set; } 
        public int capacity { get; set; }
        public int price { get; set; }
        public bool flexLocation { get; set; }
        public int goodRating { get; set; }
        public int badRating { get; set; }
        public bool discount { get; set; }
        public int discountPercent { get; set; }
        public DateTime discountStart { get; set; }
        public DateTime discountEnd { get; set; }

        /// <summary>
        /// Runs before any object initializer or later property assignment, so values set by
        /// callers override these defaults.
        /// </summary>
        public Business()
        {
            approved = false;
            discount = false;
            discountPercent = 0;
            goodRating = 0;
            badRating = 0;
            discountStart = DateTime.Now;
            discountEnd = DateTime.Now;
        }
    }
}
