/*
 * Holds a business listing as entered, with most of Business's descriptive fields, amenities as
 * one string, and the same cancellation and refund terms as Policy, linked to its user by userId.
 */
namespace JalsaVel.Models
{
    public class BusinessDraft
    {
        public int ID { get; set; }
        public string userId { get; set; }
        /// <summary>
        /// user is a public field, unlike the other members, so model binding and reflection over
        /// properties do not see it.
        /// </summary>
        public AppUser user;
        public string logo { get; set; }
        public string name { get; set; }
        public int featuredIndex { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string website { get; set; }
        public Category category { get; set; }
        public string description { get; set; }
        public string images { get; set; }
        public string address { get; set; }
        public CityState state { get; set; }
        public int capacity { get; set; }
        public int price { get; set; }
        public bool flexLocation { get; set; }
        public string amenities { get; set; }
        public bool cancel { get; set; }
        public bool refund { get; set; }
        public int daysToCancel { get; set; }
        public int standardRefund { get; set; }
        public string extraDetails { get; set; }
    }
}
