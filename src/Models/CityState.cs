/*
 * Enumerates Nigerian states together with Abuja, numbered from zero in declared order.
 */
namespace JalsaVel.Models
{
    public enum CityState
    {
        Abia,
        Adamawa,
        AkwaIbom,
        Anambra,
        Bauchi,
        Bayelsa,
        Benue,
        Borno,
        CrossRiver,
        Delta,
        Ebonyi,
        Edo,
        Ekiti,
        Enugu,
        /// <summary>
        /// Abuja sits between Enugu and Gombe rather than first, so its value is 14; inserting or
        /// moving members shifts every later value.
        /// </summary>
        Abuja,
        Gombe,
        Imo,
        Jigawa,
        Kaduna,
        Kano,
        Katsina,
        Kebbi,
        Kogi,
        Kwara,
        Lagos,
        Nasarawa,
        Niger,
        Ogun,
        Ondo,
        Osun,
        Oyo,
        Plateau,
        Rivers,
        Sokoto,
        Taraba,
        Yobe,
        Zamfara
    }
}
