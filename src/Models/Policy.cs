/*
 * Holds one business's cancellation and refund terms, linked by businessId; the same five terms
 * also appear on BusinessDraft.
 */
namespace JalsaVel.Models
{
    public class Policy
    {
        public int ID { get; set; }
        public int businessId { get; set; }
        public Business business { get; set; }
        public bool cancel { get; set; }
        public bool refund { get; set; }
        public int daysToCancel { get; set; }
        public int standardRefund { get; set; }
        public string extraDetails { get; set; }
    }
}
