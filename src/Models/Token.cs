using System;

namespace JalsaVel.Models {
    /// <summary>
    /// A pair of random GUIDs made afresh on every construction.
    /// </summary>
    public class Token {
        public Guid id { get; set; }
        public Guid value { get; set; }
        /// <summary>
        /// The booking whose mailed link carries the token; the portal opens no other.
        /// </summary>
        public int bookingId { get; set; }

        public Token()
        {
            this.id = Guid.NewGuid();
            this.value = Guid.NewGuid();
        }
    }
}
