/*
 * Carries a business id, a new owner to add, and the current owners.
 */
namespace JalsaVel.Models.ViewModels
{
    public class AdminAddOwner
    {
        public int id { get; set; }
        public string newOwner { get; set; }
        public string[] curOwners{get; set;}        

    }
}
