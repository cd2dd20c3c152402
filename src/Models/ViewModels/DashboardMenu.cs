/*
 * Holds three role flags for building the dashboard menu.
 */
using System.ComponentModel.DataAnnotations;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Models.ViewModels
{
    public class DashboardMenu
    {
        public bool isSuper { get; set; }
        public bool isAdmin { get; set; }
        public bool isServiceAdmin { get; set; }
    }
}
