/*
 * Records one reply to a booking: who responded, the price offered, the resulting status, a reason
 * and its creation time.
 */
using System;

namespace JalsaVel.Models
{
    public class ReservationResponse
    {
        public int ID { get; set; }
        public int responder { get; set; }
        public int bookingId { get; set; }
        public int offeredPrice { get; set; }
        public ReservationStatus status { get; set; }
        public string reason { get; set; }
        public DateTime created{ get; set; }
    }
}
