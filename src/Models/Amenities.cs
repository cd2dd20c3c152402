/*
 * Records which facilities, entertainment and catering options one business offers, as one bool
 * flag each, tied to the business by businessId. SetAmenities turns a list of flag names into true
 * values by matching them against this class's own property names through reflection.
 */
using System;

namespace JalsaVel.Models
{
    public class Amenities
    {
        public int ID { get; set; }
        public int businessId { get; set; }
        public bool sound { get; set; }
        public bool power { get; set; }
        public Business business { get; set; }
        public bool aircon { get; set; }
        public bool fan { get; set; }
        public bool tablechair { get; set; }
        public bool projector { get; set; }
        public bool restroom { get; set; }
        public bool stage { get; set; }
        public bool board { get; set; }
        public bool parking { get; set; }
        public bool security { get; set; }
        public bool outdoor { get; set; }
        public bool indoor { get; set; }
        public bool tent { get; set; }
        public bool hall { get; set; }
        public bool bar { get; set; }
        public bool liveband { get; set; }
        public bool dj { get; set; }
        public bool mc { get; set; }
        public bool comedy { get; set; }
        public bool dance { get; set; }
        public bool kids { get; set; }
        public bool drama { get; set; }
        public bool traditional { get; set; }
        public bool pastries { get; set; }
        public bool buffet { get; set; }
        public bool native { get; set; }
        public bool african { get; set; }
        public bool italian { get; set; }
        public bool french { get; set; }
        public bool chinese { get; set; }
        public bool foreign { get; set; }
        public bool coldroom { get; set; }
        public bool server { get; set; }
        public bool delivery { get; set; }
        public bool vegetarian { get; set; }
        public bool drinks { get; set; }
        public bool alcohol { get; set; }

        /// <summary>
        /// For each property, scans every entry of am and sets the property to true on an exact,
        /// case-sensitive name match; e.g. {"stage", "dj", "Stage"} sets stage and dj only. Flags
        /// are only ever raised, never cleared, so a flag already true stays true and duplicate
        /// names are harmless. Entries must name bool properties: a match on ID, businessId or
        /// business would make SetValue throw, as true can't be assigned to those types. A null
        /// array throws on am.Length.
        /// </summary>
        public void SetAmenities(string[] am)
        {
            var properties = this.GetType().GetProperties();
            foreach(var property in properties)
            {
                for(int i = 0;i < am.Length; i++)
                {
                    if (property.Name.Equals(am[i]))
                    {
                        property.SetValue(this, true);
                    }
                }
            }
        }
    }
}
