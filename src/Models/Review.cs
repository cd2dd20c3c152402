/*
 * Holds one customer review of a business; BindCreate fills it from a submitted CreateReview form.
 */
using System;
using JalsaVel.Models.ViewModels;

namespace JalsaVel.Models
{
    public class Review
    {
        public int ID { get; set; }
        public int businessID { get; set; }
        public int rating { get; set; }
        public string commenterID { get; set; }
        public string commenterName { get; set; }
        public string comment { get; set; }
        public bool approved { get; set; }
        public DateTime dateCreated { get; set; }
        public Business business { get; set; }

        /// <summary>
        /// Returns false and changes nothing when the commenter name is null or empty. Otherwise
        /// copies name, comment and rating, marks the review unapproved, stamps today's date with
        /// no time part and returns true; commenterID and businessID are left as they were.
        /// </summary>
        public bool BindCreate(CreateReview cr)
        {
            if (String.IsNullOrEmpty(cr.cName))
            {
                return false;
            }
            else
            {
                this.commenterName = cr.cName;
                this.comment = cr.comment;
                this.rating = cr.rating;
                this.approved = false;
                this.dateCreated = DateTime.Today;
                return true;
            }
        }

        
    }
}
