/*
 * Enumerates reservation states; Not_Started is zero and therefore the default value.
 */
namespace JalsaVel.Models
{
    public enum ReservationStatus
    {
        Not_Started,
        Accepted,
        In_Negotiation,
        Declined,
        Cancelled
    }
}
