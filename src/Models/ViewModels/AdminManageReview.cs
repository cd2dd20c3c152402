/*
 * Carries a review's commenter, business, comment, category and a rating flag for admin
 * moderation.
 */
namespace JalsaVel.Models.ViewModels
{
    public class AdminManageReview
    {
        public int id { get; set; }
        public string cName { get; set; }
        public string bName { get; set; }

        public string comment { get; set; }
        public string category { get; set; }
        public bool rating { get; set; }

    }
}
