/*
 * Checks the public and sign-in flows through fresh clients from the shared SiteFactory: the home
 * page for a visitor, registering then signing out and in, a mismatched confirm email, the seeded
 * super admin's sign-in with right and wrong passwords, and where a signed-out visitor is sent
 * from a booking link. Sign-in state is read from whether the home page shows Sign out.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace JalsaVel.Tests
{
    public class HomeAuthTests : IClassFixture<SiteFactory>
    {
        private readonly SiteFactory site;

        public HomeAuthTests(SiteFactory site)
        {
            this.site = site;
        }

        [Fact]
        public async Task HomePageRendersWithFeaturedServices()
        {
            var page = await site.Client().GetStringAsync("/");
            Assert.Contains("Featured services", page);
            Assert.Contains("Sign in", page);
        }

        [Fact]
        public async Task RegisterSignOutSignIn()
        {
            var client = site.Client();
            // RegisterAsync leaves the client signed in, as the Sign out link shows.
            var registered = await client.RegisterAsync("visitor@example.com");
            Assert.Equal(HttpStatusCode.Redirect, registered.StatusCode);
            Assert.Contains("Sign out", await client.GetStringAsync("/"));

            // Logout takes no fields, only the token from the home page.
            var signedOut = await client.PostFormAsync("/", "/Auth/Logout", new Dictionary<string, string>());
            Assert.Equal(HttpStatusCode.Redirect, signedOut.StatusCode);
            Assert.DoesNotContain("Sign out", await client.GetStringAsync("/"));

            var signedIn = await client.LoginAsync("visitor@example.com");
            // A plain sign-in lands on /Home.
            Assert.Equal("/Home", signedIn.Headers.Location.OriginalString);
            Assert.Contains("Sign out", await client.GetStringAsync("/"));
        }

        [Fact]
        public async Task RegisterWithDifferentConfirmEmailShowsFormAgain()
        {
            var response = await site.Client().PostFormAsync("/Auth/Register", "/Auth/Register", new Dictionary<string, string>
            {
                ["Email"] = "a@example.com", ["ConfirmEmail"] = "b@example.com", ["Password"] = "Passw0rd", ["ConfirmPassword"] = "Passw0rd"
            });
            // A mismatch shows the form again with 200 instead of redirecting.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("The emails do not match", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SeededSuperAdminSignsIn()
        {
            var client = site.Client();
            var signedIn = await client.LoginAsync(SiteFactory.SuperEmail, SiteFactory.SuperPassword);
            Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
            var wrong = await site.Client().LoginAsync(SiteFactory.SuperEmail, "wrong-password");
            // A wrong password answers 200 with the form, not a redirect.
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
        }

        [Fact]
        public async Task BookingLinkSendsSignedOutVisitorToSignIn()
        {
            // The returnUrl is URL-encoded, and the visitor is sent to Login first.
            var response = await site.Client().GetAsync("/Auth/RedirectToBooking?returnUrl=%2Faccount%2Freservationportal");
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.StartsWith("/Auth/Login", response.Headers.Location.OriginalString);
        }
    }
}
