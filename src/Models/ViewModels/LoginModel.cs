/*
 * Login form input. ReturnUrl defaults to "/Home" and, as a hidden input, is rendered into the
 * form and posted back, so binding replaces the default with whatever the form sends.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace JalsaVel.Models.ViewModels
{
    public class LoginModel
    {
        [Required]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }
        public bool RememberMe { get; set; }
        [HiddenInput]
        public string ReturnUrl { get; set; }

        public LoginModel()
        {
            ReturnUrl = "/Home";
        }
    }
}
