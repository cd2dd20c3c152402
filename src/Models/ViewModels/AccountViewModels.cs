/*
 * Holds the form and display models behind the account pages. Most are plain property bags whose
 * data-annotation attributes drive model validation and the labels shown in views. ManageUser is
 * the only model with logic. Its constructor turns a user and that user's role names into flat
 * booleans, so a view can check flags instead of searching role strings.
 */
using JalsaVel.UtilityScripts;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class EditUser
    {
        [Required]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "New Email")]
        public string email { get; set; }

        [Required]
        [DataType(DataType.EmailAddress)]
        [Display(Name = "Confirm Email")]
        public string confirmemail { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string password { get; set; }
    }

    /// <summary>
    /// None of these fields is marked [Required], so model validation passes even when all three
    /// arrive empty.
    /// </summary>
    public class EditPassword
    {
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string oldpassword { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "New Password")]
        public string newpassword { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Confirm Password")]
        public string confirmpassword { get; set; }
    }

    public class ExternalLoginConfirmation
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }

    public class ManageUser
    {
        public string id { get; set; }
        public string email { get; set; }
        public string created { get; set; }
        public bool isSiteAdmin { get; set; }
        public bool isServiceAdmin { get; set; }
        public bool isSubServiceAdmin { get; set; }
        public bool canManageSite { get; set; }
        public bool canManageUser { get; set; }
        public bool canManageAdmin { get; set; }
        public bool canDeleteSiteItem { get; set; }
        public bool canDeleteUser { get; set; }
        public bool canDeleteAdmin { get; set; }

        public ManageUser() { }

        /// <summary>
        /// Every flag starts false and is only ever set true, so a role absent from the list just
        /// leaves its flag off. Role names are compared as the exact strings written below. Site
        /// management needs all three of canmanage, canlistservices and canlistbookings. For
        /// example, roles {canmanage, canlistusers} give canManageUser true but canManageSite
        /// false.
        /// </summary>
        public ManageUser(AppUser user, IList<string> roles)
        {
            id = user.Id;
            email = user.Email;
            // ToShortDateString formats by the current culture, so the same date can read
            // differently under different culture settings.
            created = user.created.ToShortDateString();
            isSiteAdmin = roles.Contains("admin");
            isServiceAdmin = roles.Contains("serviceAdmin");
            isSubServiceAdmin = roles.Contains("subserviceadmin");

            if (roles.Contains("canmanage") && roles.Contains("canlistservices") && roles.Contains("canlistbookings"))
            {
                canManageSite = true;
            }

            if (roles.Contains("canmanage") && roles.Contains("canlistusers"))
            {
                canManageUser = true;
            }

            if (roles.Contains("canmanageadmin"))
            {
                canManageAdmin = true;
            }

            if (roles.Contains("candelete"))
            {
                canDeleteSiteItem = true;
            }

            if (roles.Contains("candeleteuser"))
            {
                canDeleteUser = true;
            }

            if (roles.Contains("candeleteadmin"))
            {
                canDeleteAdmin = true;
            }
        }
    }

    public class RegisterModel
    {
        [Required]
        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.EmailAddress)]
        public string ConfirmEmail { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// ReturnUrl carries no validation attribute, so it can be null when the form leaves it
        /// out.
        /// </summary>
        public string ReturnUrl { get; set; }
    }

    public class ServiceFilterSection
    {
        public string category { get; set; }
        public string[] categoryList { get; set; }
        public string[] amenities { get; set; }
    }

    public class UserAction
    {
        public string actionType { get; set; }
        public string email { get; set; }
        public string userId { get; set; }
        public int serviceId { get; set; }
    }
}
