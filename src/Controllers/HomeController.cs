/*
 * Serves the public site pages, each action rendering its matching view, and the class-level
 * attribute opens them to anonymous visitors.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Authorization;
using JalsaVel.Models.ViewModels;

namespace JalsaVel.Controllers
{
    [AllowAnonymous]
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
        public IActionResult Contact()
        {
            return View();
        }
        public IActionResult About()
        {
            return View();
        }
        public IActionResult FAQ()
        {
            return View();
        }
        public IActionResult ReloadNavBar()
        {
            // Returns only the NavBar view component's output rather than a full page view.
            return ViewComponent("NavBar");
        }
    }
}
