/*
 * Search input of keyword, state and category; state is a number here, where BusinessFilter keeps
 * it as text.
 */
using Microsoft.AspNetCore.Routing;
using JalsaVel.Models;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Models.ViewModels
{
    public class BusinessSearch
    {
        public string keyword { get; set; }
        public int state { get; set; }
        public string category { get; set; }
    }
}
