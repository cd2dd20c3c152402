/*
 * Exercises the public business pages over HTTP: browsing and filtering services, amenity
 * filtering, the detail page, review creation, featured lists and the gallery. One test calls
 * ControllerUtility.FilterBusiness directly on the database sets. SetItemList overwrites the items
 * string of a named item list so the featured and gallery tests decide what those lists hold, and
 * CountOf counts the links in a rendered page. All tests share one SiteFactory and its database,
 * so each creates businesses with its own names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Tests
{
    public class BusinessTests : IClassFixture<SiteFactory>
    {
        private readonly SiteFactory site;

        public BusinessTests(SiteFactory site)
        {
            this.site = site;
        }

        /// <summary>
        /// Replaces the items string of the one itemlist row with the given docName, writing each
        /// item as "id,name,image,date|" with a fixed date. For example (5, "A", "a.png") becomes
        /// "5,A,a.png," followed by that date and "|". Single throws if the row is missing or
        /// duplicated. Because the list is overwritten, it holds only what the last caller wrote.
        /// </summary>
        private void SetItemList(string docName, params (int id, string name, string image)[] items)
        {
            site.Db(db =>
            {
                db.itemlist.Single(l => l.docName == docName).items =
                    string.Concat(items.Select(i => i.id + "," + i.name + "," + i.image + ",2026-01-01|"));
                // site.Db takes a function with a result, so the save count is returned.
                return db.SaveChanges();
            });
        }

        [Fact]
        public async Task BrowseAndFilterListsOnlyApprovedMatches()
        {
            site.AddBusiness("Browse Hall", Category.EventCenter, price: 500);
            site.AddBusiness("Browse Band", Category.Entertainment, price: 200);
            site.AddBusiness("Browse Hidden", Category.EventCenter, approved: false);
            var client = site.Client();

            var index = await client.GetStringAsync("/Business");
            Assert.Contains("Browse Hall", index);
            Assert.Contains("Browse Band", index);
            Assert.DoesNotContain("Browse Hidden", index);
            Assert.Contains("Event Center", index);

            var venues = await client.GetStringAsync("/Business/Filter?keyword=browse&category=eventcenter");
            Assert.Contains("Browse Hall", venues);
            Assert.DoesNotContain("Browse Band", venues);
            var cheap = await client.GetStringAsync("/Business/Filter?keyword=browse&maxPrice=300");
            Assert.Contains("Browse Band", cheap);
            Assert.DoesNotContain("Browse Hall", cheap);

            Assert.Contains("liveband|", await client.GetStringAsync("/Business/ReloadServiceFilter?category=entertainment"));
            Assert.Contains("Browse Band", await client.GetStringAsync("/Business/Autocomplete?term=Browse B"));
        }

        [Fact]
        public async Task AmenityFilterKeepsOnlyBusinessesWithEveryAmenity()
        {
            site.AddBusiness("Amenity Hall", Category.EventCenter, amenities: "aircon|power|");
            site.AddBusiness("Amenity Band", Category.Entertainment, amenities: "sound|");
            var client = site.Client();

            // Power Supply is offered under the key of the Amenities property, so filtering on it works.
            var filterSection = await client.GetStringAsync("/Business/ReloadServiceFilter?category=eventcenter");
            Assert.Contains("Power Supply: power|", filterSection);
            var power = await client.GetStringAsync("/Business/Filter?keyword=amenity&amenities=power|");
            Assert.Contains("Amenity Hall", power);
            Assert.DoesNotContain("Amenity Band", power);
            var both = await client.GetStringAsync("/Business/Filter?keyword=amenity&amenities=aircon|sound|");
            Assert.Contains("No services found", both);
        }

        [Fact]
        public void AmenityFilterWithNoAmenitiesAtAllListsNothing()
        {
            site.AddBusiness("Empty Amenity Hall", amenities: "aircon|");
            var count = site.Db(db => ControllerUtility.FilterBusiness(db.business, db.amenities.Where(a => a.ID < 0),
                new BusinessFilter { amenities = "aircon|" }).Count());
            Assert.Equal(0, count);
        }

        [Fact]
        public async Task DetailShowsPolicyAmenitiesAndApprovedReviews()
        {
            var id = site.AddBusiness("Detail Hall", amenities: "parking|", images: "detail1.png");
            site.Db(db =>
            {
                db.reviews.Add(new Review { businessID = id, commenterName = "Ada", comment = "Shown review", rating = 1, approved = true });
                db.reviews.Add(new Review { businessID = id, commenterName = "Bob", comment = "Waiting review", rating = 0 });
                return db.SaveChanges();
            });
            var client = site.Client();

            var page = await client.GetStringAsync("/Business/Detail/" + id);
            Assert.Contains("Detail Hall", page);
            Assert.Contains("7 Days", page);
            Assert.Contains("<li>parking</li>", page);
            Assert.Contains("/uploads/images/detail1.png", page);
            Assert.Contains("Shown review", page);
            Assert.DoesNotContain("Waiting review", page);
            Assert.Contains("name=\"businessid\" value=\"" + id + "\"", page);

            var unknown = await client.GetAsync("/Business/Detail/99999");
            Assert.Equal(HttpStatusCode.Redirect, unknown.StatusCode);
            Assert.Equal("/Business", unknown.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task ReviewWaitsForApprovalAndMovesRatingCounts()
        {
            var id = site.AddBusiness("Review Hall");
            var client = site.Client();
            var detail = "/Business/Detail/" + id;

            var good = await client.PostFormAsync(detail, "/Business/CreateReview", new Dictionary<string, string>
            {
                ["id"] = id.ToString(), ["rating"] = "1", ["cName"] = "Ada", ["comment"] = "Great place"
            });
            Assert.Contains("Visible After Approval", await good.Content.ReadAsStringAsync());
            await client.PostFormAsync(detail, "/Business/CreateReview", new Dictionary<string, string>
            {
                ["id"] = id.ToString(), ["rating"] = "0", ["cName"] = "Bob", ["comment"] = "Too loud"
            });
            var noName = await client.PostFormAsync(detail, "/Business/CreateReview", new Dictionary<string, string>
            {
                ["id"] = id.ToString(), ["rating"] = "1", ["cName"] = "", ["comment"] = "Anonymous"
            });
            Assert.Equal("\"Invalid Comment\"", await noName.Content.ReadAsStringAsync());

            var business = site.Db(db => db.business.Single(b => b.ID == id));
            Assert.Equal(1, business.goodRating);
            Assert.Equal(1, business.badRating);
            var reviews = site.Db(db => db.reviews.Where(r => r.businessID == id).ToList());
            Assert.Equal(2, reviews.Count);
            Assert.All(reviews, r => Assert.False(r.approved));
            Assert.DoesNotContain("Great place", await client.GetStringAsync(detail));
        }

        [Fact]
        public async Task FeaturedServicesFilterByCategoryAndReloadCapsAtFive()
        {
            var items = new List<(int, string, string)>();
            items.Add((site.AddBusiness("Featured Band", Category.Entertainment, images: "fband.png"), "Featured Band", "fband.png"));
            for (int i = 0; i < 5; i++)
                items.Add((site.AddBusiness("Featured Hall " + i, images: "fhall.png"), "Featured Hall " + i, "fhall.png"));
            SetItemList("featuredlist", items.ToArray());
            var client = site.Client();

            var all = await client.GetStringAsync("/Business/GetFeaturedComponent?cat=all");
            // Each item is expected to render one detail link, so the link count equals the number
            // of items shown.
            Assert.Equal(6, CountOf(all, "/Business/Detail/"));
            var reloaded = await client.GetStringAsync("/Business/ReloadFeaturedBusiness?category=all");
            Assert.Equal(5, CountOf(reloaded, "/Business/Detail/"));
            var bands = await client.GetStringAsync("/Business/ReloadFeaturedBusiness?category=entertainment");
            Assert.Contains("Featured Band", bands);
            Assert.DoesNotContain("Featured Hall", bands);

            // The services page shows the same list through FeatureServiceList.
            var index = await client.GetStringAsync("/Business?keyword=nothing-matches");
            Assert.Contains("Featured Hall 4", index);
            Assert.Contains("/uploads/images/fband.png", index);
        }

        [Fact]
        public async Task GalleryFiltersAndShowsOneItem()
        {
            var hall = site.AddBusiness("Gallery Hall", images: "ghall.png");
            var band = site.AddBusiness("Gallery Band", Category.Entertainment, images: "gband.png");
            SetItemList("gallery", (hall, "Gallery Hall", "ghall.png"), (band, "Gallery Band", "gband.png"));
            var client = site.Client();

            var gallery = await client.GetStringAsync("/Business/Gallery");
            Assert.Contains("/uploads/images/ghall.png", gallery);
            Assert.Contains("/uploads/images/gband.png", gallery);

            var bands = await client.GetStringAsync("/Business/FilterGalleryItem?category=entertainment&keyword=Gallery&page=1");
            Assert.Contains("gband.png", bands);
            Assert.DoesNotContain("ghall.png", bands);

            var item = await client.PostFormAsync("/Business/Gallery", "/Business/ViewGalleryItem", new Dictionary<string, string>
            {
                ["id"] = band.ToString(), ["item"] = "gband.png"
            });
            var shown = await item.Content.ReadAsStringAsync();
            Assert.Contains("Gallery Band", shown);
            Assert.Contains("/uploads/images/gband.png", shown);
            var noId = await client.PostFormAsync("/Business/Gallery", "/Business/ViewGalleryItem", new Dictionary<string, string>
            {
                ["item"] = "gband.png"
            });
            Assert.Equal(HttpStatusCode.BadRequest, noId.StatusCode);
        }

        /// <summary>
        /// Counts non-overlapping occurrences by removing them and dividing the lost length by the
        /// part's length. For example, "ab ab" with "ab" is (5 - 1) / 2 = 2.
        /// </summary>
        private static int CountOf(string text, string part)
        {
            return (text.Length - text.Replace(part, "").Length) / part.Length;
        }
    }
}
