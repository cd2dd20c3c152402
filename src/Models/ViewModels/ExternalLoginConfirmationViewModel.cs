/*
 * Asks for an email after external sign-in; [EmailAddress] checks its format.
 */
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class ExternalLoginConfirmationViewModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
