using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using JalsaVel.Models;
using Xunit;

namespace JalsaVel.Tests
{
    /// <summary>
    /// The owner dashboard (issues 5 and 6). The serviceAdmin role that Create grants reaches the
    /// sign-in cookie only at the next sign-in, so the helpers sign in again after creating.
    /// </summary>
    public class DashboardTests : IClassFixture<SiteFactory>
    {
        private readonly SiteFactory site;

        public DashboardTests(SiteFactory site)
        {
            this.site = site;
        }

        private static async Task<string> TokenAsync(HttpClient client, string getUrl)
        {
            var page = await client.GetStringAsync(getUrl);
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>
        /// Posts a multipart form with a logo and further image files, as the Create and Edit
        /// views do.
        /// </summary>
        private static async Task<string> PostMultipartAsync(HttpClient client, string getUrl, string postUrl,
            Dictionary<string, string> fields, string logo, params string[] images)
        {
            var content = new MultipartFormDataContent { { new StringContent(await TokenAsync(client, getUrl)), "__RequestVerificationToken" } };
            foreach (var field in fields) content.Add(new StringContent(field.Value), field.Key);
            if (logo != null) content.Add(new ByteArrayContent(new byte[] { 1, 2 }), "logo", logo);
            foreach (var image in images) content.Add(new ByteArrayContent(new byte[] { 3 }), "files", image);
            return await (await client.PostAsync(postUrl, content)).Content.ReadAsStringAsync();
        }

        private static Dictionary<string, string> Listing(string name, int price = 500, string amenities = "parking|security|")
        {
            return new Dictionary<string, string>
            {
                ["name"] = name, ["email"] = "x@example.com", ["address"] = "1 Road", ["category"] = "0", ["state"] = "14",
                ["price"] = price.ToString(), ["capacity"] = "100", ["amenities"] = amenities, ["cancel"] = "true",
                ["refund"] = "true", ["daysToCancel"] = "7", ["refundAmount"] = "100", ["extraDetails"] = "No pets"
            };
        }

        /// <summary>
        /// A user who created a listing through Dashboard/Create and signed in again.
        /// </summary>
        private async Task<(HttpClient client, int id)> OwnerAsync(string email, string name, string prefix)
        {
            var client = await site.RegisteredClientAsync(email);
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", Listing(name),
                prefix + "logo.gif", prefix + "1.gif", prefix + "2.gif"));
            await client.LoginAsync(email);
            return (client, site.Db(db => db.business.Single(b => b.name == name).ID));
        }

        private bool ImageExists(string name) => File.Exists(Path.Combine(site.Images, name));

        [Fact]
        public async Task CreateStoresListingPolicyAmenitiesVentureAndRole()
        {
            var (_, id) = await OwnerAsync("create@example.com", "Create Hall", "cr");
            var userId = site.UserId("create@example.com");
            site.Db(db =>
            {
                var business = db.business.Find(id);
                Assert.False(business.approved);
                Assert.Equal("crlogo.gif", business.logo);
                Assert.Equal("cr1.gif|cr2.gif|", business.images);
                Assert.Equal("No pets", db.policy.Single(p => p.businessId == id).extraDetails);
                var amenity = db.amenities.Single(a => a.businessId == id);
                Assert.True(amenity.parking && amenity.security && !amenity.stage);
                Assert.Equal(userId, db.ventures.Single(v => v.businessId == id).userId);
                return 0;
            });
            Assert.True(ImageExists("crlogo.gif") && ImageExists("cr2.gif"));
            using var scope = site.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
            Assert.True(await users.IsInRoleAsync(await users.FindByIdAsync(userId), "serviceAdmin"));
        }

        [Fact]
        public async Task DraftIsListedEditedPublishedOrDiscarded()
        {
            var client = await site.RegisteredClientAsync("draft@example.com");
            var form = Listing("Draft One");
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/CreateDraft", form, "dlogo.gif", "d1.gif"));
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/CreateDraft", Listing("Draft Two"), "elogo.gif", "e1.gif"));
            var (one, two) = site.Db(db => (db.businessDraft.Single(d => d.name == "Draft One"), db.businessDraft.Single(d => d.name == "Draft Two")));
            Assert.Equal(site.UserId("draft@example.com"), one.userId);
            var index = await client.GetStringAsync("/Dashboard");
            Assert.Contains("/Dashboard/EditDraft/" + one.ID, index);
            Assert.Contains("/Dashboard/Discard/" + two.ID, index);

            form["id"] = one.ID.ToString();
            form["name"] = "Draft One Edited";
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/EditDraft/" + one.ID, "/Dashboard/EditDraft", form, null));
            Assert.Equal("Draft One Edited", site.Db(db => db.businessDraft.Find(one.ID).name));

            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/EditDraft/" + one.ID, "/Dashboard/DraftToProduct", form, null, "d2.gif"));
            site.Db(db =>
            {
                var business = db.business.Single(b => b.name == "Draft One Edited");
                Assert.Equal("dlogo.gif", business.logo);
                Assert.Equal("d1.gif|d2.gif|", business.images);
                Assert.Equal(500, business.price);
                Assert.Equal(site.UserId("draft@example.com"), db.ventures.Single(v => v.businessId == business.ID).userId);
                Assert.Null(db.businessDraft.Find(one.ID));
                return 0;
            });

            Assert.Contains("Discard the draft Draft Two", await client.GetStringAsync("/Dashboard/Discard/" + two.ID));
            var discarded = await client.PostFormAsync("/Dashboard/Discard/" + two.ID, "/Dashboard/Discard",
                new Dictionary<string, string> { ["id"] = two.ID.ToString() });
            Assert.Equal(HttpStatusCode.Redirect, discarded.StatusCode);
            Assert.Null(site.Db(db => db.businessDraft.Find(two.ID)));
            Assert.False(ImageExists("elogo.gif") || ImageExists("e1.gif"));
        }

        [Fact]
        public async Task IndexSearchAndFilterShowOnlyOwnListings()
        {
            var client = await site.RegisteredClientAsync("list@example.com");
            await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", Listing("Alpha Hall"), null);
            var band = Listing("Beta Band");
            band["category"] = "1";
            await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", band, null);
            site.AddBusiness("Alpha Stranger", ownerId: site.UserId(SiteFactory.SuperEmail));
            // the serviceAdmin role is in the cookie only after signing in again
            Assert.Contains("No listings here", await client.GetStringAsync("/Dashboard"));
            await client.LoginAsync("list@example.com");

            // the unpaid stand-in shows one listing a page
            Assert.Contains("Alpha Hall", await client.GetStringAsync("/Dashboard?page=1"));
            var second = await client.GetStringAsync("/Dashboard?page=2");
            Assert.Contains("Beta Band", second);
            Assert.DoesNotContain("Alpha Hall", second);

            var search = await client.GetStringAsync("/Dashboard/SearchBusiness?keyword=alpha&page=1");
            Assert.Contains("Alpha Hall", search);
            Assert.DoesNotContain("Alpha Stranger", search);
            Assert.Equal("[{\"label\":\"Beta Band\"}]", await client.GetStringAsync("/Dashboard/Search?term=Beta"));

            // category "0" is all, "2" is Entertainment (GetDisplayCategory's order)
            var all = await client.GetStringAsync("/Dashboard/FilterUserService?keyword=Road&category=0");
            Assert.Contains("Alpha Hall", all);
            Assert.Contains("Beta Band", all);
            var entertainment = await client.GetStringAsync("/Dashboard/FilterUserService?keyword=Road&category=2");
            Assert.Contains("Beta Band", entertainment);
            Assert.DoesNotContain("Alpha Hall", entertainment);
        }

        [Fact]
        public async Task DetailsNeedsApprovalDetailDoesNot()
        {
            var (client, id) = await OwnerAsync("view@example.com", "View Hall", "vw");
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Dashboard/Details/" + id)).StatusCode);
            Assert.Contains("No pets", await client.GetStringAsync("/Dashboard/Detail/" + id));

            site.Db(db =>
            {
                db.business.Find(id).approved = true;
                db.ventures.Single(v => v.businessId == id).approvedByAdmin = true;
                return db.SaveChanges();
            });
            var details = await client.GetStringAsync("/Dashboard/Details/" + id);
            Assert.Contains("parking|security|", details);
            Assert.Contains("vw1.gif", details);
        }

        [Fact]
        public async Task EditSavesBusinessPolicyAmenitiesAndImages()
        {
            var (client, id) = await OwnerAsync("edit@example.com", "Edit Hall", "ed");
            var page = await client.GetStringAsync("/Dashboard/Edit/" + id);
            Assert.Contains("value=\"parking|security|\"", page);
            Assert.Contains("name=\"id\" value=\"" + id + "\"", page);

            var form = Listing("Edit Hall", 650, "parking|security|stage|");
            form["id"] = id.ToString();
            form["daysToCancel"] = "14";
            Assert.Equal("\"Success\"", await PostMultipartAsync(client, "/Dashboard/Edit/" + id, "/Dashboard/Edit", form, "ednew.gif", "ed3.gif"));
            site.Db(db =>
            {
                var business = db.business.Find(id);
                Assert.Equal(650, business.price);
                Assert.Equal("ednew.gif", business.logo);
                Assert.Equal("ed1.gif|ed2.gif|ed3.gif|", business.images);
                Assert.Equal(14, db.policy.Single(p => p.businessId == id).daysToCancel);
                Assert.True(db.amenities.Single(a => a.businessId == id).stage);
                return 0;
            });
            Assert.False(ImageExists("edlogo.gif"));
        }

        [Fact]
        public async Task DeleteImageAndListingRemoveFiles()
        {
            var (client, id) = await OwnerAsync("delete@example.com", "Delete Hall", "dl");
            var confirm = await client.GetStringAsync("/Dashboard/ConfirmDeleteItem?itemId=" + id + "&itemType=business");
            Assert.Contains("Delete the service Delete Hall?", confirm);

            var deletedImage = await client.PostFormAsync("/Dashboard/Edit/" + id, "/Dashboard/DeleteImage",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["name"] = "dl1.gif" });
            Assert.Equal("\"success\"", await deletedImage.Content.ReadAsStringAsync());
            Assert.Equal("dl2.gif|", site.Db(db => db.business.Find(id).images));
            Assert.False(ImageExists("dl1.gif"));

            Assert.Contains("Delete Delete Hall?", await client.GetStringAsync("/Dashboard/Delete/" + id));
            var deleted = await client.PostFormAsync("/Dashboard/Delete/" + id, "/Dashboard/Delete",
                new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
            Assert.Null(site.Db(db => db.business.Find(id)));
            Assert.False(ImageExists("dllogo.gif") || ImageExists("dl2.gif"));
        }

        [Fact]
        public async Task AnotherUsersEditOrDeleteAnswers400()
        {
            var (_, id) = await OwnerAsync("victim@example.com", "Victim Hall", "vi");
            var (intruder, _) = await OwnerAsync("intruder@example.com", "Intruder Hall", "in");
            Assert.Equal(HttpStatusCode.BadRequest, (await intruder.GetAsync("/Dashboard/Edit/" + id)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await intruder.GetAsync("/Dashboard/Delete/" + id)).StatusCode);
            var form = Listing("Taken", 1);
            form["id"] = id.ToString();
            Assert.Equal("\"BadRequest\"", await PostMultipartAsync(intruder, "/Dashboard/Create", "/Dashboard/Edit", form, null));
            var delete = await intruder.PostFormAsync("/Dashboard/Create", "/Dashboard/Delete", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Equal(HttpStatusCode.BadRequest, delete.StatusCode);
            Assert.Equal("Victim Hall", site.Db(db => db.business.Find(id).name));
        }
    }
}
