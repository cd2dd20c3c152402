/*
 * Carries one user's email address, shown with the label "Email".
 */
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class UserInfo
    {
        [Display(Name = "Email")]
        public string email { get; set; }
    }
}
