using System;

namespace JalsaVel.Models {
    /// <summary>
    /// A pair of random GUIDs made afresh on every construction.
    /// </summary>
    public class Token {
        public Guid id { get; set; }
        public Guid value { get; set; }

        public Token()
        {
            this.id = Guid.NewGuid();
            this.value = Guid.NewGuid();
        }
    }
}
