/*
 * Handles account creation, password sign-in, sign-out and the entry point from booking emails,
 * using ASP.NET Core Identity. When a post action fails, it shows the same view again with the
 * model errors. When it succeeds, it signs the user in and redirects to the return URL, but only
 * if that URL is local; otherwise it goes to the site root. RedirectToBooking checks its URL
 * first. It then either redirects straight to it or sends the user to Login, whose GET action puts
 * the URL into the login model.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;

namespace JalsaVel.Controllers
{
    /// <summary>
    /// Registration, sign-in and sign-out, and the way in from a booking email's link.
    /// </summary>
    [AllowAnonymous]
    public class AuthController : Controller
    {
        private readonly UserManager<AppUser> _userManager;
        private readonly SignInManager<AppUser> _signInManager;

        public AuthController(UserManager<AppUser> userManager, SignInManager<AppUser> signInManager)
        {
            _userManager = userManager;
            _signInManager = signInManager;
        }

        public IActionResult Register(string returnUrl = null)
        {
            return View(new RegisterModel { ReturnUrl = returnUrl });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Register(RegisterModel model)
        {
            // Both mismatch checks run before the ModelState test, so their errors appear in the
            // same response as any validation errors.
            if (model.Email != model.ConfirmEmail)
                ModelState.AddModelError("", "The emails do not match");
            if (model.Password != model.ConfirmPassword)
                ModelState.AddModelError("", "The passwords do not match");
            if (!ModelState.IsValid)
                return View(model);

            // The email is also the user name, which is why Login can pass model.Email to
            // PasswordSignInAsync.
            var user = new AppUser { UserName = model.Email, Email = model.Email };
            var result = await _userManager.CreateAsync(user, model.Password);
            if (!result.Succeeded)
            {
                // Identity's errors, for example a password shorter than the eight characters
                // Startup requires, are shown as form-level messages.
                foreach (var error in result.Errors)
                    ModelState.AddModelError("", error.Description);
                return View(model);
            }
            // Every self-registered account gets the regular role before the non-persistent
            // sign-in cookie is issued.
            await _userManager.AddToRoleAsync(user, "regular");
            await _signInManager.SignInAsync(user, false);
            // IsLocalUrl rejects null, absolute and protocol-relative URLs. Any of those falls
            // back to "/", so LocalRedirect always gets a local path here.
            return LocalRedirect(Url.IsLocalUrl(model.ReturnUrl) ? model.ReturnUrl : "/");
        }

        public IActionResult Login(string returnUrl = null)
        {
            var model = new LoginModel();
            // A null returnUrl leaves the model's own default ReturnUrl in place instead of
            // overwriting it.
            if (returnUrl != null) model.ReturnUrl = returnUrl;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginModel model)
        {
            if (!ModelState.IsValid)
                return View(model);

            // The final false turns off lockout counting, so repeated failures never lock the
            // account. RememberMe decides whether the cookie persists.
            var result = await _signInManager.PasswordSignInAsync(model.Email, model.Password, model.RememberMe, false);
            if (!result.Succeeded)
            {
                // One generic message covers both unknown users and wrong passwords.
                ModelState.AddModelError("", "Invalid sign-in attempt");
                return View(model);
            }
            return LocalRedirect(Url.IsLocalUrl(model.ReturnUrl) ? model.ReturnUrl : "/");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Logout()
        {
            await _signInManager.SignOutAsync();
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// The booking email's link: a signed-in user goes straight on, any other signs in first.
        /// </summary>
        public IActionResult RedirectToBooking(string returnUrl)
        {
            // The URL is checked before the sign-in test, so neither branch can send the user
            // off-site.
            if (!Url.IsLocalUrl(returnUrl))
                return BadRequest();
            if (User.Identity.IsAuthenticated)
                return LocalRedirect(returnUrl);
            // An anonymous user is sent to Login with returnUrl, so after signing in they can come
            // back to the booking page.
            return RedirectToAction("Login", new { returnUrl });
        }

        public IActionResult AccessDenied()
        {
            // Startup sets this as the cookie's access-denied path, so forbidden requests end here
            // with a bare 403.
            return StatusCode(403);
        }
    }
}
