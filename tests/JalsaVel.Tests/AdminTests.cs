/*
 * Integration tests for the admin area that drive the site over HTTP through a SiteFactory and
 * check both the returned pages and the database rows through site.Db. Most tests sign in as the
 * configured super admin. Others register plain users, or give a user roles by inserting rows
 * directly, to check that restricted actions end at /Auth/AccessDenied. One SiteFactory serves
 * every test in the class as an xUnit class fixture, and each test uses its own emails and
 * business names. Redirects are checked through the Location header.
 */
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

        /// <summary>
        /// Returns a new client signed in with the super admin's email and password from
        /// SiteFactory.
        /// </summary>
        private async Task<HttpClient> SuperAsync()
        {
            var client = site.Client();
            await client.LoginAsync(SiteFactory.SuperEmail, SiteFactory.SuperPassword);
            return client;
        }

        private string[] Roles(string email)
        {
            // Reads role names straight from the Identity tables by joining the user's UserRoles
            // rows to Roles on RoleId. Single throws if no user, or more than one, has the email.
            return site.Db(db => db.UserRoles.Where(ur => ur.UserId == db.Users.Single(u => u.Email == email).Id)
                .Join(db.Roles, ur => ur.RoleId, r => r.Id, (ur, r) => r.Name).ToArray());
        }

        private static string Location(HttpResponseMessage response)
        {
            // Returns null when the response has no Location header. OriginalString keeps a
            // relative path such as /Admin/ListUsers exactly as sent.
            return response.Headers.Location?.OriginalString;
        }

        [Fact]
        public async Task AdminHomeShowsMenuOnlyToAdmins()
        {
            // The super admin sees the admin menu and its link to the site lists.
            var page = await (await SuperAsync()).GetStringAsync("/Admin/Index");
            Assert.Contains("dashboard-menu", page);
            Assert.Contains("/Admin/ManageSiteList", page);

            var regular = await site.RegisteredClientAsync("plain-home@example.com");
            // A registered user without admin roles is redirected to the access-denied path set in
            // Startup.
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
            // The keyword narrows the list, so the super admin's own email must drop out.
            Assert.DoesNotContain(SiteFactory.SuperEmail, filtered);

            Assert.Contains("listed-user@example.com", await super.GetStringAsync("/Admin/UserAutoComplete?term=listed"));

            site.Db(db =>
            {
                // Eleven users matching "pager-" are inserted directly, without roles, so the
                // filter can be asked for a second page.
                for (var i = 0; i < 11; i++) db.Users.Add(new AppUser { UserName = $"pager-{i}@example.com", Email = $"pager-{i}@example.com" });
                return db.SaveChanges();
            });
            Assert.Contains("pager-", await super.GetStringAsync("/Admin/FilterUsers?keyword=pager-&page=2"));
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
            // The roles are sorted because the join returns them in no fixed order.
            Assert.Equal(new[] { "admin", "regular" }, Roles("made-admin@example.com").OrderBy(r => r));

            var mail = Assert.Single(site.MailsTo("made-admin@example.com"));
            // The generated password is only known from the mail, so it is cut from the letters
            // and digits that follow the "Your Password ------ " label.
            var password = Regex.Match(mail, "Your Password ------ ([A-Za-z0-9]+) ").Groups[1].Value;
            Assert.Equal(8, password.Length);
            // GeneratePassword is also called twenty times directly, with null passed to its
            // constructor, to check that each result has exactly the requested eight characters.
            Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(8, new JalsaVel.UtilityScripts.AdminUtility(null).GeneratePassword(8).Length));
            var client = site.Client();
            // A successful sign-in redirects to /Home, which shows that the mailed password works.
            Assert.Equal("/Home", Location(await client.LoginAsync("made-admin@example.com", password)));
            Assert.Contains("dashboard-menu", await client.GetStringAsync("/Admin/Index"));

            // Only a super creates users, so an admin cannot make itself a super this way.
            var denied = await client.PostFormAsync("/Admin/Index", "/Admin/CreateUser", new Dictionary<string, string>
            {
                ["Email"] = "made-super@example.com", ["role"] = "SuperAdmin"
            });
            // The request is refused, and no mail ever reaches the requested address.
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
            // Deleting oneself is refused with the access-denied redirect, and following that
            // redirect gives the 403 from AuthController.AccessDenied.
            Assert.Contains("/Auth/AccessDenied", Location(self));
            Assert.Equal(HttpStatusCode.Forbidden, (await super.GetAsync(Location(self))).StatusCode);

            // An admin without candeleteadmin may not delete another admin (here the super).
            await site.RegisteredClientAsync("weak-admin@example.com");
            site.Db(db =>
            {
                // The admin role is granted by adding a UserRoles row directly, without
                // candeleteadmin.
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
            // The super admin still exists after the refused request.
            Assert.True(site.Db(db => db.Users.Any(u => u.Email == SiteFactory.SuperEmail)));
        }

        [Fact]
        public async Task ManageUserGrantsAndRemovesRoles()
        {
            await site.RegisteredClientAsync("promoted@example.com");
            var id = site.UserId("promoted@example.com");
            var super = await SuperAsync();
            // isSiteAdmin, isServiceAdmin and canManageUser are checkbox values posted as "true"
            // or "false".
            var form = new Dictionary<string, string>
            {
                ["id"] = id, ["isSiteAdmin"] = "true", ["isServiceAdmin"] = "true", ["canManageUser"] = "true"
            };
            // The redirect target is the lower-case /Admin/listusers, compared exactly.
            Assert.Equal("/Admin/listusers", Location(await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form)));
            // Saving the same flags again keeps them (canmanage is not dropped on the second save).
            await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form);
            // From the three flags, the user ends up with admin, serviceAdmin, canmanage and
            // canlistusers, plus regular from registration.
            Assert.Equal(new[] { "admin", "canlistusers", "canmanage", "regular", "serviceAdmin" }, Roles("promoted@example.com").OrderBy(r => r));

            var page = await super.GetStringAsync("/Admin/ManageUser/" + id);
            // The rendered checkboxes must reflect the saved roles: checked="checked" comes before
            // the input's name attribute.
            Assert.Matches("checked=\"checked\"[^>]*name=\"isServiceAdmin\"", page);
            Assert.Matches("checked=\"checked\"[^>]*name=\"canManageUser\"", page);

            // Posting false for one flag removes only that flag's role.
            form["isServiceAdmin"] = "false";
            await super.PostFormAsync("/Admin/ManageUser/" + id, "/Admin/ManageUser", form);
            Assert.DoesNotContain("serviceAdmin", Roles("promoted@example.com"));

            var client = site.Client();
            await client.LoginAsync("promoted@example.com");
            // canlistusers lets the promoted user open the user list.
            Assert.Contains("promoted@example.com", await client.GetStringAsync("/Admin/ListUsers"));

            // An admin does not change its own roles.
            form["isServiceAdmin"] = "true";
            // The form still holds the user's own id, so this request would change the user's own
            // roles.
            var self = await client.PostFormAsync("/Admin/Index", "/Admin/ManageUser", form);
            Assert.Contains("/Auth/AccessDenied", Location(self));
            Assert.DoesNotContain("serviceAdmin", Roles("promoted@example.com"));
        }

        [Fact]
        public async Task ListingsAreFilteredApprovedGivenOwnersAndDeleted()
        {
            await site.RegisteredClientAsync("first-owner@example.com");
            var secondOwner = await site.RegisteredClientAsync("second-owner@example.com");
            // This listing is unapproved, priced at 700 and owned by the first user.
            var id = site.AddBusiness("Pending Palace", price: 700, approved: false, ownerId: site.UserId("first-owner@example.com"));
            var other = site.AddBusiness("Catering Corner", Category.Catering, price: 50);
            var super = await SuperAsync();

            Assert.Contains("Pending Palace", await super.GetStringAsync("/Admin/ListBusiness"));
            // The category and minimum price of 600 must keep Pending Palace, added with
            // AddBusiness's default category at price 700, and drop Catering Corner, a catering
            // listing at 50.
            var filtered = await super.GetStringAsync("/Admin/FilterBusiness?category=eventcenter&minPrice=600");
            Assert.Contains("Pending Palace", filtered);
            Assert.DoesNotContain("Catering Corner", filtered);
            Assert.Contains("Pending Palace", await super.GetStringAsync("/Admin/ServiceAutoComplete?term=palace"));
            Assert.Contains("Waiting for approval", await super.GetStringAsync("/Admin/ManageBusiness/" + id));

            var approved = await super.PostFormAsync("/Admin/ManageBusiness/" + id, "/Admin/ApproveService",
                new Dictionary<string, string> { ["serviceId"] = id.ToString() });
            Assert.Contains("The listing is approved.", await approved.Content.ReadAsStringAsync());
            // Approval sets both the business's approved flag and its venture's approvedByAdmin.
            Assert.True(site.Db(db => db.business.Find(id).approved));
            Assert.True(site.Db(db => db.ventures.Single(v => v.businessId == id).approvedByAdmin));

            var added = await super.PostFormAsync("/Admin/AdminAddOwner/" + id, "/Admin/AdminAddOwner",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["newOwner"] = "second-owner@example.com" });
            // After the owner is added, the owners page lists both owners and the second owner can
            // open the listing's dashboard details.
            Assert.Equal("/Admin/ListBusiness", Location(added));
            var owners = await super.GetStringAsync("/Admin/AdminAddOwner/" + id);
            Assert.Contains("first-owner@example.com", owners);
            Assert.Contains("second-owner@example.com", owners);
            Assert.Equal(HttpStatusCode.OK, (await secondOwner.GetAsync("/Dashboard/Details/" + id)).StatusCode);
            var unknown = await super.PostFormAsync("/Admin/AdminAddOwner/" + id, "/Admin/AdminAddOwner",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["newOwner"] = "nobody@example.com" });
            // An email with no account gets a 400 instead of a redirect.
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
                // The booking is inserted directly, so only the admin list, filter, autocomplete
                // and delete are exercised.
                var booking = new Booking { businessId = business, name = "Clara Client", email = "clara@example.com", price = 90 };
                db.booking.Add(booking);
                db.SaveChanges();
                return booking.ID;
            });
            var super = await SuperAsync();
            Assert.Contains("Clara Client", await super.GetStringAsync("/Admin/ListBooking"));
            // The keyword matches the customer's name, but the result is checked by the business
            // name it shows.
            Assert.Contains("Booked Barn", await super.GetStringAsync("/Admin/FilterBooking?keyword=Clara"));
            Assert.DoesNotContain("Clara Client", await super.GetStringAsync("/Admin/FilterBooking?keyword=Zed"));
            // Booking autocomplete matches on the business name.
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
                // Two reviews are added without setting approved: one to approve and one to
                // delete.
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
            // The approved review shows on the business page in the form commenter: comment.
            Assert.Contains("Dora: Spotless room", await super.GetStringAsync("/Admin/ManageBusiness/" + business));
        }

        private int ListId(string docName)
        {
            // Finds a list's id by docName, as with the inbuilt gallery and featuredlist lists
            // seeded by Startup.
            return site.Db(db => db.itemlist.Single(l => l.docName == docName).ID);
        }

        private string Items(int listId)
        {
            // Returns the list's raw items text, which stores its entries as comma-separated
            // fields.
            return site.Db(db => db.itemlist.Find(listId).items);
        }

        [Fact]
        public async Task ItemListIsCreatedListedAndShown()
        {
            var super = await SuperAsync();
            var created = await super.PostFormAsync("/Admin/CreateItemList", "/Admin/CreateItemList",
                new Dictionary<string, string> { ["name"] = "Summer picks", ["listType"] = "image" });
            Assert.Equal("/Admin/ManageSiteList", Location(created));
            var list = site.Db(db => db.itemlist.Single(l => l.name == "Summer picks"));
            Assert.Equal(ListType.image, list.listType);

            var lists = await super.GetStringAsync("/Admin/ManageSiteList");
            Assert.Contains("Summer picks", lists);
            Assert.Contains("featuredlist", lists);
            Assert.Contains("gallery", lists);
            // A new list has no items, so both its page and the first page of its content say that
            // it is empty.
            Assert.Contains("The list is empty.", await super.GetStringAsync("/Admin/ManageItemList/" + list.ID));
            Assert.Contains("The list is empty.", await super.GetStringAsync("/Admin/FilterItemListContent?id=" + list.ID + "&page=1"));
        }

        [Fact]
        public async Task ServicesAddedToFeaturedListShowAndOneIsRemoved()
        {
            var first = site.AddBusiness("Feature Hall", images: new[] { "feature-hall.jpg" });
            var second = site.AddBusiness("Feature Band", Category.Entertainment, images: new[] { "feature-band.jpg" });
            var listId = ListId("featuredlist");
            var super = await SuperAsync();
            // AddToList redirects by list type: the featured list, a service list, goes to
            // AddServiceItem.
            Assert.Equal("/Admin/AddServiceItem/" + listId, Location(await super.GetAsync("/Admin/AddToList/" + listId)));
            Assert.Contains("Feature Band", await super.GetStringAsync("/Admin/AddServiceItem/" + listId));

            // The first service is posted twice, and each post still redirects to the list's page.
            foreach (var id in new[] { first, second, first })
            {
                var added = await super.PostFormAsync("/Admin/AddServiceItem/" + listId, "/Admin/AddServiceItem",
                    new Dictionary<string, string> { ["itemListId"] = listId.ToString(), ["itemId"] = id.ToString() });
                Assert.Equal("/Admin/ManageItemList/" + listId, Location(added));
            }
            // The service added twice is in the list once.
            Assert.Single(Regex.Matches(Items(listId), "Feature Hall,feature-hall.jpg"));
            // A service already in the list is no longer offered for adding.
            Assert.DoesNotContain("Feature Hall", await super.GetStringAsync("/Admin/AddServiceItem/" + listId));
            var entries = await super.GetStringAsync("/Admin/FilterItemListContent?id=" + listId + "&page=1");
            Assert.Contains("Feature Hall", entries);
            Assert.Contains("Feature Band", entries);
            // The site list's count column shows 2 entries for featuredlist, not 3.
            Assert.Matches("featuredlist</a></td>\\s*<td>2</td>", await super.GetStringAsync("/Admin/ManageSiteList"));

            // The home page shows the featured service's image from the uploads folder that
            // Startup creates.
            Assert.Contains("/uploads/images/feature-hall.jpg", await site.Client().GetStringAsync("/"));
            Assert.Contains("Feature Band", await site.Client().GetStringAsync("/Business/GetFeaturedComponent?cat=entertainment"));

            // Here id is the service and itemId is the list. After removal, the home page drops
            // Feature Hall but keeps Feature Band.
            await super.PostFormAsync("/Admin/ManageItemList/" + listId, "/Admin/RemoveServiceItemFromList",
                new Dictionary<string, string> { ["id"] = first.ToString(), ["itemId"] = listId.ToString() });
            var home = await site.Client().GetStringAsync("/");
            Assert.DoesNotContain("Feature Hall", home);
            Assert.Contains("Feature Band", home);
        }

        [Fact]
        public async Task ImagesAddedToGalleryListAndOneIsRemoved()
        {
            var first = site.AddBusiness("Gallery Garden", images: new[] { "garden-1.jpg", "garden-2.jpg" });
            var second = site.AddBusiness("Gallery Decor", Category.Decoration, images: new[] { "decor-1.jpg" });
            var listId = ListId("gallery");
            var super = await SuperAsync();
            // The gallery, an image list, goes to AddImageItem instead.
            Assert.Equal("/Admin/AddImageItem/" + listId, Location(await super.GetAsync("/Admin/AddToList/" + listId)));
            Assert.Contains("garden-2.jpg", await super.GetStringAsync("/Admin/AddImageItem/" + listId));

            // image carries several file names separated by '|', with a trailing separator.
            var added = await super.PostFormAsync("/Admin/AddImageItem/" + listId, "/Admin/AddImageItem", new Dictionary<string, string>
            {
                ["listId"] = listId.ToString(), ["serviceId"] = first.ToString(), ["image"] = "garden-1.jpg|garden-2.jpg|"
            });
            Assert.Contains("The chosen images are in the list.", await added.Content.ReadAsStringAsync());
            await super.PostFormAsync("/Admin/AddImageItem/" + listId, "/Admin/AddImageItem", new Dictionary<string, string>
            {
                ["listId"] = listId.ToString(), ["serviceId"] = second.ToString(), ["image"] = "decor-1.jpg|"
            });
            var items = Items(listId);
            // Each image is stored as the service id, service name and file name, ending in a
            // comma. For example, the second garden image appears as the first service's id
            // followed by ",Gallery Garden,garden-2.jpg,".
            Assert.Contains(first + ",Gallery Garden,garden-2.jpg,", items);
            Assert.Contains(second + ",Gallery Decor,decor-1.jpg,", items);

            var offered = await super.GetStringAsync("/Admin/GetListServiceImageItem?listId=" + listId + "&serviceId=" + first);
            // Both images of the first service are offered marked as already in the list.
            Assert.Equal(2, Regex.Matches(offered, "In the list").Count);
            Assert.Contains("decor-1.jpg", await super.GetStringAsync("/Admin/ManageItemList/" + listId));

            // Removing garden-1.jpg by service id, list id and file name leaves the same service's
            // other image in place.
            await super.PostFormAsync("/Admin/ManageItemList/" + listId, "/Admin/RemoveImageItemFromList", new Dictionary<string, string>
            {
                ["id"] = first.ToString(), ["itemId"] = listId.ToString(), ["image"] = "garden-1.jpg"
            });
            Assert.DoesNotContain("garden-1.jpg", Items(listId));
            Assert.Contains("garden-2.jpg", Items(listId));
        }

        [Fact]
        public async Task ServicesToAddAreFoundAndUnknownListIsNotFound()
        {
            site.AddBusiness("Findable Venue", images: new[] { "findable.jpg" });
            var super = await SuperAsync();
            // origin picks what is shown: addserviceitem lists matching services in a table with
            // id services, while addimageitem lists their images without that table.
            var services = await super.GetStringAsync("/Admin/FilterBusinessListItem?id=" + ListId("featuredlist") + "&origin=addserviceitem&keyword=Findable");
            Assert.Contains("id=\"services\"", services);
            Assert.Contains("Findable Venue", services);
            var images = await super.GetStringAsync("/Admin/FilterBusinessListItem?id=" + ListId("gallery") + "&origin=addimageitem&keyword=Findable");
            Assert.Contains("findable.jpg", images);
            Assert.DoesNotContain("id=\"services\"", images);

            // A list id with no list behind it gets a 404.
            Assert.Equal(HttpStatusCode.NotFound, (await super.GetAsync("/Admin/AddToList/9999")).StatusCode);
        }
    }
}
