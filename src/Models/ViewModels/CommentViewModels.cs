/*
 * Carries review input for creating and editing, plus a display form that DisplayReview fills from
 * a stored Review.
 */
namespace JalsaVel.Models.ViewModels
{
    public class CreateReview
    {
        public int id { get; set; }
        public int rating { get; set; }
        
        public string cName { get; set; }
        public string comment { get; set; }
        public string title { get; set; }
    }

    public class EditReview
    {
        public string comment { get; set; }
    }

    public class DisplayReview
    {
        public int id { get; set; }
        public int businessID { get; set; }
        public int goodRating { get; set; }
        public int badRating { get; set; }
        public string cid { get; set; }
        public string cname { get; set; }
        public string comment { get; set; }
        

        /// <summary>
        /// Copies only the id, business id, commenter name and comment. goodRating, badRating and
        /// cid keep their current values (0 and null on a new object) and have to be set
        /// separately.
        /// </summary>
        public void BindCommentToDisplay(Review review)
        {
            id = review.ID;
            businessID = review.businessID;
            cname = review.commenterName;
            comment = review.comment;
        }
    }
}
