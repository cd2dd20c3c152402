/*
 * Admin form for a new user and role; [DataType] only hints rendering and does not validate
 * Email's format.
 */
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class AdminCreateUser
    {
        [Required]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        public UserRole role {get; set;}
    }
}
