using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalsaVel.Models;
using Xunit;

namespace JalsaVel.Tests
{
    public class AdminTests : IClassFixture<SiteFactory>
    {
        private readonly SiteFactory site;

        public AdminTests(SiteFactory site)
        {
            this.site = site;
        }

        private async Task<HttpClient> SuperAsync()
        {
            var client = site.Client();
            await client.LoginAsync(SiteFactory.SuperEmail, SiteFactory.SuperPassword);
            return client;
        }

        private string[] Roles(string email)
        {
            return site.Db(db => db.UserRoles.Where(ur => ur.UserId == db.Users.Single(u => u.Email == email).Id)
                .Join(db.Roles, ur => ur.RoleId, r => r.Id, (ur, r) => r.Name).ToArray());
        }

        private static string Location(HttpResponseMessage response)
        {
            return response.Headers.Location?.OriginalString;
        }

        [Fact]
        public async Task AdminHomeShowsMenuOnlyToAdmins()
        {
            var page = await (await SuperAsync()).GetStringAsync("/Admin/Index");
            Assert.Contains("dashboard-menu", page);
            Assert.Contains("/Admin/ManageSiteList", page);

            var regular = await site.RegisteredClientAsync("plain-home@example.com");
            Assert.Contains("/Auth/AccessDenied", Location(await regular.GetAsync("/Admin/Index")));
        }

        [Fact]
        public async Task UsersAreListedFilteredAndSuggested()
        {
            await site.RegisteredClientAsync("listed-user@example.com");
            var super = await SuperAsync();
            Assert.Contains("listed-user@example.com", await super.GetStringAsync("/Admin/ListUsers"));

            var filtered = await super.GetStringAsync("/Admin/FilterUsers?keyword=listed-user");
            Assert.Contains("listed-user@example.com", filtered);
            Assert.DoesNotContain(SiteFactory.SuperEmail, filtered);

            Assert.Contains("listed-user@example.com", await super.GetStringAsync("/Admin/UserAutoComplete?term=listed"));
        }

        [Fact]
        public async Task CreatedUserGetsRolesAndSignsInWithMailedPassword()
        {
            var super = await SuperAsync();
            var created = await super.PostFormAsync("/Admin/CreateUser", "/Admin/CreateUser", new Dictionary<string, string>
            {
                ["Email"] = "made-admin@example.com", ["role"] = "Admin"
            });
            Assert.Equal("/Admin/ListUsers", Location(created));
            Assert.Equal(new[] { "admin", "regular" }, Roles("made-admin@example.com").OrderBy(r => r));

            var mail = Assert.Single(site.MailsTo("made-admin@example.com"));
            var password = Regex.Match(mail, "Your Password ------ ([A-Za-z0-9]+) ").Groups[1].Value;
            var client = site.Client();
            Assert.Equal("/Home", Location(await client.LoginAsync("made-admin@example.com", password)));
            Assert.Contains("dashboard-menu", await client.GetStringAsync("/Admin/Index"));

            // Only a super creates users, so an admin cannot make itself a super this way.
            var denied = await client.PostFormAsync("/Admin/Index", "/Admin/CreateUser", new Dictionary<string, string>
            {
                ["Email"] = "made-super@example.com", ["role"] = "SuperAdmin"
            });
            Assert.Contains("/Auth/AccessDenied", Location(denied));
            Assert.Empty(site.MailsTo("made-super@example.com"));
        }

        [Fact]
        public async Task DeleteUserKeepsItsRules()
        {
            await site.RegisteredClientAsync("to-delete@example.com");
            var super = await SuperAsync();
            var deleted = await super.PostFormAsync("/Admin/ListUsers", "/Admin/DeleteUser",
                new Dictionary<string, string> { ["id"] = site.UserId("to-delete@example.com") });
            Assert.Equal("/Admin/ListUsers", Location(deleted));
            Assert.False(site.Db(db => db.Users.Any(u => u.Email == "to-delete@example.com")));

            var self = await super.PostFormAsync("/Admin/ListUsers", "/Admin/DeleteUser",
                new Dictionary<string, string> { ["id"] = site.UserId(SiteFactory.SuperEmail) });
            Assert.Contains("/Auth/AccessDenied", Location(self));
            Assert.Equal(HttpStatusCode.Forbidden, (await super.GetAsync(Location(self))).StatusCode);

            // An admin without candeleteadmin may not delete another admin (here the super).
            await site.RegisteredClientAsync("weak-admin@example.com");
            site.Db(db =>
            {
                db.UserRoles.Add(new Microsoft.AspNetCore.Identity.IdentityUserRole<string>
                {
                    UserId = site.UserId("weak-admin@example.com"), RoleId = db.Roles.Single(r => r.Name == "admin").Id
                });
                return db.SaveChanges();
            });
            var admin = site.Client();
            await admin.LoginAsync("weak-admin@example.com");
            var other = await admin.PostFormAsync("/Admin/Index", "/Admin/DeleteUser",
                new Dictionary<string, string> { ["id"] = site.UserId(SiteFactory.SuperEmail) });
            Assert.Contains("/Auth/AccessDenied", Location(other));
            Assert.True(site.Db(db => db.Users.Any(u => u.Email == SiteFactory.SuperEmail)));
        }

        [Fact]
        public async Task ManageUserGrantsAndRemovesRoles()
        {
            await site.RegisteredClientAsync("promoted@example.com");
            var id = site.UserId("promoted@example.com");
            var super = await SuperAsync();
            var form = new Dictionary<string, string>
            {
                ["id"] = id, ["isSiteAdmin"] = "true", ["isServiceAdmin"] = "true", ["canManageUser"] = "true"
            };
            Assert.Equal("/Admin/listusers", Location(await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form)));
            // Saving the same flags again keeps them (canmanage is not dropped on the second save).
            await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form);
            Assert.Equal(new[] { "admin", "canlistusers", "canmanage", "regular", "serviceAdmin" }, Roles("promoted@example.com").OrderBy(r => r));

            var page = await super.GetStringAsync("/Admin/ManageUser/" + id);
            Assert.Matches("checked=\"checked\"[^>]*name=\"isServiceAdmin\"", page);
            Assert.Matches("checked=\"checked\"[^>]*name=\"canManageUser\"", page);

            form["isServiceAdmin"] = "false";
            await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form);
            Assert.DoesNotContain("serviceAdmin", Roles("promoted@example.com"));

            var client = site.Client();
            await client.LoginAsync("promoted@example.com");
            Assert.Contains("promoted@example.com", await client.GetStringAsync("/Admin/ListUsers"));
        }

        [Fact]
        public async Task ListingsAreFilteredApprovedGivenOwnersAndDeleted()
        {
            await site.RegisteredClientAsync("first-owner@example.com");
            await site.RegisteredClientAsync("second-owner@example.com");
            var id = site.AddBusiness("Pending Palace", price: 700, approved: false, ownerId: site.UserId("first-owner@example.com"));
            var other = site.AddBusiness("Catering Corner", Category.Catering, price: 50);
            var super = await SuperAsync();

            Assert.Contains("Pending Palace", await super.GetStringAsync("/Admin/ListBusiness"));
            var filtered = await super.GetStringAsync("/Admin/FilterBusiness?category=eventcenter&minPrice=600");
            Assert.Contains("Pending Palace", filtered);
            Assert.DoesNotContain("Catering Corner", filtered);
            Assert.Contains("Pending Palace", await super.GetStringAsync("/Admin/ServiceAutoComplete?term=palace"));
            Assert.Contains("Waiting for approval", await super.GetStringAsync("/Admin/ManageBusiness/" + id));

            var approved = await super.PostFormAsync("/Admin/ManageBusiness/" + id, "/Admin/ApproveService",
                new Dictionary<string, string> { ["serviceId"] = id.ToString() });
            Assert.Contains("The listing is approved.", await approved.Content.ReadAsStringAsync());
            Assert.True(site.Db(db => db.business.Find(id).approved));
            Assert.True(site.Db(db => db.ventures.Single(v => v.businessId == id).approvedByAdmin));

            var added = await super.PostFormAsync("/Admin/AdminAddOwner/" + id, "/Admin/AdminAddOwner",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["newOwner"] = "second-owner@example.com" });
            Assert.Equal("/Admin/ListBusiness", Location(added));
            var owners = await super.GetStringAsync("/Admin/AdminAddOwner/" + id);
            Assert.Contains("first-owner@example.com", owners);
            Assert.Contains("second-owner@example.com", owners);
            var unknown = await super.PostFormAsync("/Admin/AdminAddOwner/" + id, "/Admin/AdminAddOwner",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["newOwner"] = "nobody@example.com" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);

            await super.PostFormAsync("/Admin/ListBusiness", "/Admin/DeleteBusiness", new Dictionary<string, string> { ["id"] = other.ToString() });
            Assert.Null(site.Db(db => db.business.Find(other)));
        }

        [Fact]
        public async Task BookingsAreListedFilteredAndDeleted()
        {
            var business = site.AddBusiness("Booked Barn");
            var id = site.Db(db =>
            {
                var booking = new Booking { businessId = business, name = "Clara Client", email = "clara@example.com", price = 90 };
                db.booking.Add(booking);
                db.SaveChanges();
                return booking.ID;
            });
            var super = await SuperAsync();
            Assert.Contains("Clara Client", await super.GetStringAsync("/Admin/ListBooking"));
            Assert.Contains("Booked Barn", await super.GetStringAsync("/Admin/FilterBooking?keyword=Clara"));
            Assert.DoesNotContain("Clara Client", await super.GetStringAsync("/Admin/FilterBooking?keyword=Zed"));
            Assert.Contains("Booked Barn", await super.GetStringAsync("/Admin/BookingAutoComplete?term=Booked"));

            await super.PostFormAsync("/Admin/ListBooking", "/Admin/DeleteBooking", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Null(site.Db(db => db.booking.Find(id)));
        }

        [Fact]
        public async Task ReviewsAreApprovedOrDeleted()
        {
            var business = site.AddBusiness("Reviewed Room");
            var ids = site.Db(db =>
            {
                var good = new Review { businessID = business, commenterName = "Dora", comment = "Spotless room" };
                var bad = new Review { businessID = business, commenterName = "Spam", comment = "Buy cheap pills" };
                db.reviews.AddRange(good, bad);
                db.SaveChanges();
                return new[] { good.ID, bad.ID };
            });
            var super = await SuperAsync();
            var waiting = await super.GetStringAsync("/Admin/ManageReviews");
            Assert.Contains("Spotless room", waiting);
            Assert.Contains("Reviewed Room", waiting);

            await super.PostFormAsync("/Admin/ManageReviews", "/Admin/ApproveReview", new Dictionary<string, string> { ["id"] = ids[0].ToString() });
            await super.PostFormAsync("/Admin/ManageReviews", "/Admin/DeleteReview", new Dictionary<string, string> { ["id"] = ids[1].ToString() });
            Assert.True(site.Db(db => db.reviews.Find(ids[0]).approved));
            Assert.Null(site.Db(db => db.reviews.Find(ids[1])));
            Assert.DoesNotContain("Buy cheap pills", await super.GetStringAsync("/Admin/ManageReviews"));
            Assert.Contains("Dora: Spotless room", await super.GetStringAsync("/Admin/ManageBusiness/" + business));
        }
    }
}
