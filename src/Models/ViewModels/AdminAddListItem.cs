/*
 * Both properties are private, so model binding and other classes can neither set nor read them.
 */
using System.ComponentModel.DataAnnotations;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Models.ViewModels
{
    public class AdminAddListItem
    {
        private int id  { get; set; }
        private int itemId { get; set; }
    }
}
