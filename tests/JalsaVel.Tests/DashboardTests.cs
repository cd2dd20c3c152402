/*
 * Drives the owner dashboard end to end over HTTP: listings are created, drafted, edited, searched
 * and deleted, bookings on them are listed, filtered and answered, and helpers are added and
 * removed as admins. Each step is checked in the served HTML or JSON and also directly in the
 * database and image folder through the shared SiteFactory. Every form post first fetches a page
 * to lift its antiforgery token, then posts with it. OwnerAsync is the usual entry: it registers a
 * user, creates a listing with a logo and two images, and signs in again so the new role is in the
 * cookie. Because xUnit shares one SiteFactory across the class, each test uses its own emails,
 * listing names and image prefixes, and lookups by name rely on that.
 */
using System;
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
    /// The owner dashboard. The serviceAdmin role that Create grants reaches the
    /// sign-in cookie only at the next sign-in, so the helpers sign in again after creating.
    /// </summary>
    public class DashboardTests : IClassFixture<SiteFactory>
    {
        /// <summary>
        /// One site, database and image folder for all tests in the class; these tests do not reset
        /// it, so rows and files from other tests are present.
        /// </summary>
        private readonly SiteFactory site;

        public DashboardTests(SiteFactory site)
        {
            this.site = site;
        }

        private static async Task<string> TokenAsync(HttpClient client, string getUrl)
        {
            var page = await client.GetStringAsync(getUrl);
            // The pattern needs the hidden input's attributes in exactly this order; if the page
            // orders them otherwise the match fails and an empty token is posted.
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }

        /// <summary>
        /// Posts a multipart form with a logo and further image files, as the Create and Edit
        /// views do.
        /// </summary>
        private static async Task<string> PostMultipartAsync(HttpClient client, string getUrl, string postUrl,
            Dictionary<string, string> fields, string logo, params string[] images)
        {
            // The token comes from a GET by the same client, so it belongs to that client's
            // session; the initializer adds it as the first part.
            var content = new MultipartFormDataContent { { new StringContent(await TokenAsync(client, getUrl)), "__RequestVerificationToken" } };
            foreach (var field in fields) content.Add(new StringContent(field.Value), field.Key);
            // A null logo posts no logo part, which the draft tests show keeps the stored logo.
            if (logo != null) content.Add(new ByteArrayContent(new byte[] { 1, 2 }), "logo", logo);
            // Contents are dummy bytes because only file names are checked; every image goes under
            // the one field name files.
            foreach (var image in images) content.Add(new ByteArrayContent(new byte[] { 3 }), "files", image);
            // Returns the body whatever the status, so callers compare it with JSON strings such
            // as "success" or "BadRequest".
            return await (await client.PostAsync(postUrl, content)).Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Builds the create and edit view fields; amenities is a pipe-joined list with a trailing
        /// pipe, and choices such as category and state are sent as numbers, state 14 being read
        /// back as (CityState)14 in the draft test.
        /// </summary>
        private static Dictionary<string, string> Listing(string name, int price = 500, string amenities = "parking|security|")
        {
            return new Dictionary<string, string>
            {
                ["name"] = name, ["email"] = "x@example.com", ["phone"] = "08031234567", ["address"] = "1 Road", ["category"] = "0", ["state"] = "14",
                ["price"] = price.ToString(), ["capacity"] = "100", ["amenities"] = amenities, ["cancel"] = "true",
                ["refund"] = "true", ["daysToCancel"] = "7", ["refundAmount"] = "100", ["extraDetails"] = "No pets"
            };
        }

        /// <summary>
        /// A user who created a listing through Dashboard/Create and signed in again.
        /// </summary>
        private async Task<(HttpClient client, int id)> OwnerAsync(string email, string name, string prefix)
        {
            // This client can post Create before it holds any role.
            var client = await site.RegisteredClientAsync(email);
            // Files are named prefix plus logo.gif, 1.gif and 2.gif, so prefix "cr" gives
            // crlogo.gif, cr1.gif and cr2.gif.
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", Listing(name),
                prefix + "logo.gif", prefix + "1.gif", prefix + "2.gif"));
            // Signing in again puts the role Create granted into the cookie; before that the
            // dashboard index shows no listings.
            await client.LoginAsync(email);
            // Single throws if another test used the same name, so names must stay unique across
            // the class.
            return (client, site.Db(db => db.business.Single(b => b.name == name).ID));
        }

        /// <summary>
        /// Uploaded files land in the factory's image folder under their stored names.
        /// </summary>
        private bool ImageExists(string name) => File.Exists(Path.Combine(site.Images, name));

        [Fact]
        public async Task CreateStoresListingPolicyAmenitiesVentureAndRole()
        {
            var (client, id) = await OwnerAsync("create@example.com", "Create Hall", "cr");
            var invalid = Listing("Invalid Hall");
            // A capacity that does not parse makes Create answer with text containing Invalid, and
            // no row is saved.
            invalid["capacity"] = "many";
            Assert.Contains("Invalid", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", invalid, null));
            Assert.False(site.Db(db => db.business.Any(b => b.name == "Invalid Hall")));
            var userId = site.UserId("create@example.com");
            // site.Db takes a function with a result, so the assertion block returns 0.
            site.Db(db =>
            {
                var business = db.business.Find(id);
                Assert.False(business.approved);
                Assert.Equal("crlogo.gif", business.logo);
                // Comparing as text proves the leading zero of the phone survives storage.
                Assert.Equal("08031234567", business.phone.ToString());
                // Images keep upload order, pipe-joined with a trailing pipe, and the logo is
                // stored apart from them.
                Assert.Equal("cr1.gif|cr2.gif|", business.images);
                Assert.Equal("No pets", db.policy.Single(p => p.businessId == id).extraDetails);
                var amenity = db.amenities.Single(a => a.businessId == id);
                // Only amenities named in the posted list are true; stage was left out, so it is
                // false.
                Assert.True(amenity.parking && amenity.security && !amenity.stage);
                // Create links the creating user to the listing through a venture row.
                Assert.Equal(userId, db.ventures.Single(v => v.businessId == id).userId);
                return 0;
            });
            Assert.True(ImageExists("crlogo.gif") && ImageExists("cr2.gif"));
            // UserManager is a scoped service, so it is resolved from a new scope.
            using var scope = site.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
            // The role is already in the store even though the cookie gets it only at the next
            // sign-in.
            Assert.True(await users.IsInRoleAsync(await users.FindByIdAsync(userId), "serviceAdmin"));
        }

        [Fact]
        public async Task DraftIsListedEditedPublishedOrDiscarded()
        {
            var client = await site.RegisteredClientAsync("draft@example.com");
            var form = Listing("Draft One");
            // Only Draft One carries flexLocation, which the tuple check below reads back as true.
            form["flexLocation"] = "true";
            // Drafts post to CreateDraft with a token from the Create page.
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/CreateDraft", form, "dlogo.gif", "d1.gif"));
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/CreateDraft", Listing("Draft Two"), "elogo.gif", "e1.gif"));
            // Both drafts are read in one Db call and returned as a tuple.
            var (one, two) = site.Db(db => (db.businessDraft.Single(d => d.name == "Draft One"), db.businessDraft.Single(d => d.name == "Draft Two")));
            Assert.Equal(site.UserId("draft@example.com"), one.userId);
            // Fields come back typed: state 14 as a CityState, capacity 100 and price 500 as
            // numbers.
            Assert.Equal(("1 Road", (CityState)14, 100, 500, true, "No pets"), (one.address, one.state, one.capacity, one.price, one.flexLocation, one.extraDetails));
            Assert.Equal("08031234567", one.phone.ToString());
            var editDraft = await client.GetStringAsync("/Dashboard/EditDraft/" + one.ID);
            // EditDraft must prefill each field, including the selected state, the price and the
            // policy text.
            Assert.Matches("selected=\"selected\" value=\"14\"", editDraft);
            Assert.Matches("name=\"price\"[^>]*value=\"500\"", editDraft);
            Assert.Contains("No pets</textarea>", editDraft);
            var index = await client.GetStringAsync("/Dashboard");
            // The index lists drafts with edit and discard links even though this client never
            // signed in again.
            Assert.Contains("/Dashboard/EditDraft/" + one.ID, index);
            Assert.Contains("/Dashboard/Discard/" + two.ID, index);

            // The edit post names the draft by id; the other fields overwrite it, as name, state
            // 30 and price 300 show.
            form["id"] = one.ID.ToString();
            form["name"] = "Draft One Edited";
            form["state"] = "30";
            form["price"] = "300";
            // No logo and no images are posted, so the draft's stored files stay.
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/EditDraft/" + one.ID, "/Dashboard/EditDraft", form, null));
            var edited = site.Db(db => db.businessDraft.Find(one.ID));
            Assert.Equal(("Draft One Edited", (CityState)30, 300), (edited.name, edited.state, edited.price));

            // DraftToProduct turns the edited draft into a business: the draft logo dlogo.gif
            // stays, the new d2.gif is appended after d1.gif, a venture links the drafting user
            // and the draft row is removed.
            Assert.Equal("\"success\"", await PostMultipartAsync(client, "/Dashboard/EditDraft/" + one.ID, "/Dashboard/DraftToProduct", form, null, "d2.gif"));
            site.Db(db =>
            {
                var business = db.business.Single(b => b.name == "Draft One Edited");
                Assert.Equal("dlogo.gif", business.logo);
                Assert.Equal("d1.gif|d2.gif|", business.images);
                Assert.Equal(300, business.price);
                Assert.Equal(site.UserId("draft@example.com"), db.ventures.Single(v => v.businessId == business.ID).userId);
                Assert.Null(db.businessDraft.Find(one.ID));
                return 0;
            });

            // A second user can neither open nor discard Draft Two; both answer 404.
            var stranger = await site.RegisteredClientAsync("draft-stranger@example.com");
            Assert.Equal(HttpStatusCode.NotFound, (await stranger.GetAsync("/Dashboard/EditDraft/" + two.ID)).StatusCode);
            // The stranger's token comes from their own Create page, so the 404 comes from
            // ownership, not the token check.
            var strangerDiscard = await stranger.PostFormAsync("/Dashboard/Create", "/Dashboard/Discard",
                new Dictionary<string, string> { ["id"] = two.ID.ToString() });
            Assert.Equal(HttpStatusCode.NotFound, strangerDiscard.StatusCode);
            Assert.Contains("Discard the draft Draft Two", await client.GetStringAsync("/Dashboard/Discard/" + two.ID));
            var discarded = await client.PostFormAsync("/Dashboard/Discard/" + two.ID, "/Dashboard/Discard",
                new Dictionary<string, string> { ["id"] = two.ID.ToString() });
            // Discard answers with a redirect, removes the row and deletes the draft's logo and
            // image files.
            Assert.Equal(HttpStatusCode.Redirect, discarded.StatusCode);
            Assert.Null(site.Db(db => db.businessDraft.Find(two.ID)));
            Assert.False(ImageExists("elogo.gif") || ImageExists("e1.gif"));
        }

        [Fact]
        public async Task IndexSearchAndFilterShowOnlyOwnListings()
        {
            var client = await site.RegisteredClientAsync("list@example.com");
            // These listings are created before the role reaches the cookie; the replies are not
            // checked.
            await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", Listing("Alpha Hall"), null);
            var band = Listing("Beta Band");
            // Category 1 on the form is what the filter below finds under 2, since the filter's 0
            // means all.
            band["category"] = "1";
            await PostMultipartAsync(client, "/Dashboard/Create", "/Dashboard/Create", band, null);
            // A listing that also matches alpha but belongs to the super admin, so the search must
            // keep to the user's own listings.
            site.AddBusiness("Alpha Stranger", ownerId: site.UserId(SiteFactory.SuperEmail));
            // the serviceAdmin role is in the cookie only after signing in again
            Assert.Contains("No listings here", await client.GetStringAsync("/Dashboard"));
            await client.LoginAsync("list@example.com");

            // the unpaid stand-in shows one listing a page
            Assert.Contains("Alpha Hall", await client.GetStringAsync("/Dashboard?page=1"));
            var second = await client.GetStringAsync("/Dashboard?page=2");
            Assert.Contains("Beta Band", second);
            Assert.DoesNotContain("Alpha Hall", second);

            // Search ignores case: keyword alpha finds Alpha Hall.
            var search = await client.GetStringAsync("/Dashboard/SearchBusiness?keyword=alpha&page=1");
            Assert.Contains("Alpha Hall", search);
            Assert.DoesNotContain("Alpha Stranger", search);
            // Search answers a JSON array of labels.
            Assert.Equal("[{\"label\":\"Beta Band\"}]", await client.GetStringAsync("/Dashboard/Search?term=Beta"));

            // category "0" is all, "2" is Entertainment (GetDisplayCategory's order)
            var all = await client.GetStringAsync("/Dashboard/FilterUserService?keyword=Road&category=0");
            Assert.Contains("Alpha Hall", all);
            Assert.Contains("Beta Band", all);
            var entertainment = await client.GetStringAsync("/Dashboard/FilterUserService?keyword=Road&category=2");
            Assert.Contains("Beta Band", entertainment);
            Assert.DoesNotContain("Alpha Hall", entertainment);

            // Adds Gamma 0 to Gamma 10; eleven matches over exactly two pages means SearchBusiness
            // shows between six and ten a page, more than the index.
            for (var i = 0; i < 11; i++) site.AddBusiness("Gamma " + i, ownerId: site.UserId("list@example.com"));
            Assert.Contains("Page 2 of 2", await client.GetStringAsync("/Dashboard/SearchBusiness?keyword=gamma&page=2"));
        }

        [Fact]
        public async Task DetailsNeedsApprovalDetailDoesNot()
        {
            var (client, id) = await OwnerAsync("view@example.com", "View Hall", "vw");
            // Details answers 400 while the listing is unapproved, whereas Detail shows it at
            // once, policy text included.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/Dashboard/Details/" + id)).StatusCode);
            Assert.Contains("No pets", await client.GetStringAsync("/Dashboard/Detail/" + id));

            // Both the business and its venture are marked approved before Details is tried again.
            site.Db(db =>
            {
                db.business.Find(id).approved = true;
                db.ventures.Single(v => v.businessId == id).approvedByAdmin = true;
                return db.SaveChanges();
            });
            var details = await client.GetStringAsync("/Dashboard/Details/" + id);
            // Details prints the raw amenity list and the image names.
            Assert.Contains("parking|security|", details);
            Assert.Contains("vw1.gif", details);
        }

        [Fact]
        public async Task EditSavesBusinessPolicyAmenitiesAndImages()
        {
            var (client, id) = await OwnerAsync("edit@example.com", "Edit Hall", "ed");
            var page = await client.GetStringAsync("/Dashboard/Edit/" + id);
            // The edit form carries the amenities as the same pipe string it posts back, and the
            // listing id in a field.
            Assert.Contains("value=\"parking|security|\"", page);
            Assert.Contains("name=\"id\" value=\"" + id + "\"", page);

            var form = Listing("Edit Hall", 650, "parking|stage|");
            form["id"] = id.ToString();
            form["daysToCancel"] = "14";
            // Edit answers "Success" with a capital S, unlike Create's "success"; a space in an
            // upload name is stored as an underscore, so "ed 3.gif" becomes ed_3.gif.
            Assert.Equal("\"Success\"", await PostMultipartAsync(client, "/Dashboard/Edit/" + id, "/Dashboard/Edit", form, "ednew.gif", "ed 3.gif"));
            site.Db(db =>
            {
                var business = db.business.Find(id);
                Assert.Equal(650, business.price);
                Assert.Equal("ednew.gif", business.logo);
                // New images are appended to the old ones, and the new logo replaces edlogo.gif,
                // whose file is deleted.
                Assert.Equal("ed1.gif|ed2.gif|ed_3.gif|", business.images);
                Assert.Equal(14, db.policy.Single(p => p.businessId == id).daysToCancel);
                var amenity = db.amenities.Single(a => a.businessId == id);
                // security was left out of the posted list, so it turns false: amenities are
                // rewritten, not merged.
                Assert.True(amenity.parking && amenity.stage && !amenity.security);
                return 0;
            });
            Assert.False(ImageExists("edlogo.gif"));
        }

        [Fact]
        public async Task DeleteImageAndListingRemoveFiles()
        {
            var (client, id) = await OwnerAsync("delete@example.com", "Delete Hall", "dl");
            // The shared confirm page takes the item id and the type business.
            var confirm = await client.GetStringAsync("/Dashboard/ConfirmDeleteItem?itemId=" + id + "&itemType=business");
            Assert.Contains("Delete the service Delete Hall?", confirm);

            var deletedImage = await client.PostFormAsync("/Dashboard/Edit/" + id, "/Dashboard/DeleteImage",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["name"] = "dl1.gif" });
            Assert.Equal("\"success\"", await deletedImage.Content.ReadAsStringAsync());
            // Removing dl1.gif from dl1.gif|dl2.gif| leaves dl2.gif|, and its file is deleted.
            Assert.Equal("dl2.gif|", site.Db(db => db.business.Find(id).images));
            Assert.False(ImageExists("dl1.gif"));
            // An image stored for another listing; naming it under this listing's id answers error
            // and leaves the file.
            site.AddBusiness("Neighbour Hall", images: "dlneighbour.gif");
            var neighbours = await client.PostFormAsync("/Dashboard/Edit/" + id, "/Dashboard/DeleteImage",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["name"] = "dlneighbour.gif" });
            Assert.Equal("\"error\"", await neighbours.Content.ReadAsStringAsync());
            Assert.True(ImageExists("dlneighbour.gif"));
            // Posted straight, with no token, DeleteImage answers 400.
            var tokenless = await client.PostAsync("/Dashboard/DeleteImage",
                new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = id.ToString(), ["name"] = "dl2.gif" }));
            Assert.Equal(HttpStatusCode.BadRequest, tokenless.StatusCode);

            Assert.Contains("Delete Delete Hall?", await client.GetStringAsync("/Dashboard/Delete/" + id));
            // Delete answers with a redirect, removes the row and deletes the remaining logo and
            // image files.
            var deleted = await client.PostFormAsync("/Dashboard/Delete/" + id, "/Dashboard/Delete",
                new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Equal(HttpStatusCode.Redirect, deleted.StatusCode);
            Assert.Null(site.Db(db => db.business.Find(id)));
            Assert.False(ImageExists("dllogo.gif") || ImageExists("dl2.gif"));
        }

        [Fact]
        public async Task AnotherUsersEditOrDeleteAnswers400()
        {
            // Both users own a listing, so the intruder holds the serviceAdmin role too and the
            // refusals come from ownership.
            var (_, id) = await OwnerAsync("victim@example.com", "Victim Hall", "vi");
            var (intruder, _) = await OwnerAsync("intruder@example.com", "Intruder Hall", "in");
            Assert.Equal(HttpStatusCode.BadRequest, (await intruder.GetAsync("/Dashboard/Edit/" + id)).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await intruder.GetAsync("/Dashboard/Delete/" + id)).StatusCode);
            var form = Listing("Taken", 1);
            form["id"] = id.ToString();
            // The Edit post reports refusal in its JSON body, "BadRequest", while the other three
            // refusals use status 400.
            Assert.Equal("\"BadRequest\"", await PostMultipartAsync(intruder, "/Dashboard/Create", "/Dashboard/Edit", form, null));
            var delete = await intruder.PostFormAsync("/Dashboard/Create", "/Dashboard/Delete", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Equal(HttpStatusCode.BadRequest, delete.StatusCode);
            Assert.Equal("Victim Hall", site.Db(db => db.business.Find(id).name));
        }
        /// <summary>
        /// Writes a booking straight to the database, ending one day after its start, and returns
        /// the id the save assigns; customerEmail must already belong to a registered user, since
        /// its id is looked up first.
        /// </summary>
        private int AddBooking(int businessId, string customerEmail, string name, int price, string start)
        {
            var customerId = site.UserId(customerEmail);
            return site.Db(db =>
            {
                var booking = new Booking
                {
                    businessId = businessId, customerId = customerId, name = name, price = price, email = customerEmail,
                    eventStart = DateTime.Parse(start), eventEnd = DateTime.Parse(start).AddDays(1), bookingDate = DateTime.Now
                };
                db.booking.Add(booking);
                db.SaveChanges();
                // The key is set on the entity by SaveChanges, so it is read only after saving.
                return booking.ID;
            });
        }

        [Fact]
        public async Task BookingsOfMyServicesListDetailSearchAndNotify()
        {
            var (client, id) = await OwnerAsync("books@example.com", "Books Hall", "bk");
            // The customer is registered only so AddBooking can find their id.
            await site.RegisteredClientAsync("bookscustomer@example.com");
            var first = AddBooking(id, "bookscustomer@example.com", "Ada Wedding", 450, "2027-03-01");
            AddBooking(id, "bookscustomer@example.com", "Bola Party", 900, "2027-05-10");
            // Cara Party is on a listing this owner does not hold.
            var elsewhere = AddBooking(site.AddBusiness("Other Hall"), "bookscustomer@example.com", "Cara Party", 100, "2027-01-01");

            // serviceId -1 lists bookings of all the owner's listings.
            var all = await client.GetStringAsync("/Dashboard/ViewBookings?page=1&serviceId=-1");
            Assert.Contains("Ada Wedding", all);
            Assert.Contains("Bola Party", all);
            Assert.DoesNotContain("Cara Party", all);
            // id + 1 cannot be this owner's only listing, so filtering by it shows no bookings.
            Assert.Contains("No bookings found", await client.GetStringAsync("/Dashboard/ViewBookings?page=1&serviceId=" + (id + 1)));

            var detail = await client.GetStringAsync("/Dashboard/Booking/" + first);
            Assert.Contains("Booking of Ada Wedding for Books Hall", detail);
            // The detail page links to the reservation answer page with type 1.
            Assert.Contains("/Dashboard/ConfirmReservationResponse/" + first + "?type=1", detail);
            // Another owner's booking answers 502, while an unknown id answers 404.
            Assert.Equal((HttpStatusCode)502, (await client.GetAsync("/Dashboard/Booking/" + elsewhere)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Dashboard/Booking/9999")).StatusCode);

            // BookingSearch returns each matching listing with its id and label; books matches
            // Books Hall regardless of case.
            Assert.Equal("[{\"id\":" + id + ",\"label\":\"Books Hall\"}]", await client.GetStringAsync("/Dashboard/BookingSearch?term=books"));
            // reqType 1 searches bookings on the owner's listings by booking name.
            Assert.Equal("[{\"label\":\"Bola Party\"}]", await client.GetStringAsync("/Dashboard/GetNotification?term=Bola&reqType=1"));
            var customer = site.Client();
            await customer.LoginAsync("bookscustomer@example.com");
            // reqType 0, for the customer on a fresh client, searches their own bookings and
            // matches listing names as well as booking names.
            var own = await customer.GetStringAsync("/Dashboard/GetNotification?term=Party&reqType=0");
            Assert.Contains("Cara Party", own);
            Assert.Contains("Other Hall", await customer.GetStringAsync("/Dashboard/GetNotification?term=Other&reqType=0"));
        }

        [Fact]
        public async Task BookingFilterKeepsMatchingBookings()
        {
            var (client, id) = await OwnerAsync("filter@example.com", "Filter Hall", "fi");
            await site.RegisteredClientAsync("filtercustomer@example.com");
            AddBooking(id, "filtercustomer@example.com", "Ada Wedding", 450, "2027-03-01");
            AddBooking(id, "filtercustomer@example.com", "Bola Party", 900, "2027-05-10");

            // minPrice 500 keeps the 900 booking and drops the 450 one.
            var byPrice = await client.GetStringAsync("/Dashboard/CreateBookingOverview?minPrice=500&page=1");
            Assert.Contains("Bola Party", byPrice);
            Assert.DoesNotContain("Ada Wedding", byPrice);
            var byKeyword = await client.GetStringAsync("/Dashboard/CreateBookingOverview?keyword=ada&page=1");
            Assert.Contains("Ada Wedding", byKeyword);
            Assert.DoesNotContain("Bola Party", byKeyword);
            // The range covers Ada's start but not Bola's.
            var byDates = await client.GetStringAsync("/Dashboard/CreateBookingOverview?startDate=2027-02-01&endDate=2027-04-01&page=1");
            Assert.Contains("Ada Wedding", byDates);
            Assert.DoesNotContain("Bola Party", byDates);
        }

        [Fact]
        public async Task ServiceAdminAnswersReservations()
        {
            var (client, id) = await OwnerAsync("answer@example.com", "Answer Hall", "an");
            await site.RegisteredClientAsync("answercustomer@example.com");
            var negotiated = AddBooking(id, "answercustomer@example.com", "Ada Wedding", 450, "2027-03-01");
            var accepted = AddBooking(id, "answercustomer@example.com", "Bola Party", 900, "2027-05-10");
            var declined = AddBooking(id, "answercustomer@example.com", "Cara Party", 100, "2027-06-10");

            var confirm = "/Dashboard/ConfirmReservationResponse/" + negotiated + "?type=1";
            // type 1 offers a counter price on the confirm page.
            Assert.Contains("Offer another price", await client.GetStringAsync(confirm));
            // A reply needs the booking id and status; a negotiation adds the offered price and a
            // reason.
            var reply = await client.PostFormAsync(confirm, "/Dashboard/ServiceAdminReservationReply", new Dictionary<string, string>
            {
                ["bookingId"] = negotiated.ToString(), ["status"] = "In_Negotiation", ["offeredPrice"] = "550", ["reason"] = "Weekend rate"
            });
            // A reply redirects to the booking's detail page.
            Assert.Equal("/Dashboard/Booking/" + negotiated, reply.Headers.Location.OriginalString);
            // Each reply is stored as a bookingResponse row naming the responder, and the
            // booking's own status follows it.
            var response = site.Db(db => db.bookingResponse.Single(r => r.bookingId == negotiated));
            Assert.Equal(ResponderType.ServiceAdmin, response.responder);
            Assert.Equal(ReservationStatus.In_Negotiation, response.status);
            Assert.Equal(550, response.offeredPrice);
            Assert.Equal("Weekend rate", response.reason);
            Assert.Equal(ReservationStatus.In_Negotiation, site.Db(db => db.booking.Find(negotiated).status));
            Assert.Contains("From ServiceAdmin: offered price 550. Weekend rate", await client.GetStringAsync("/Dashboard/Booking/" + negotiated));

            // The token from the negotiated booking's page also serves replies to other bookings;
            // accepting is sent without a reason.
            await client.PostFormAsync(confirm, "/Dashboard/ServiceAdminReservationReply", new Dictionary<string, string>
            {
                ["bookingId"] = accepted.ToString(), ["status"] = "Accepted"
            });
            await client.PostFormAsync(confirm, "/Dashboard/ServiceAdminReservationReply", new Dictionary<string, string>
            {
                ["bookingId"] = declined.ToString(), ["status"] = "Declined", ["reason"] = "Booked out"
            });
            Assert.Equal(ReservationStatus.Accepted, site.Db(db => db.booking.Find(accepted).status));
            Assert.Equal("Booked out", site.Db(db => db.bookingResponse.Single(r => r.bookingId == declined).reason));
            // Once a booking is answered, the confirm page reports its state whatever type is
            // asked.
            Assert.Contains("already accepted", await client.GetStringAsync("/Dashboard/ConfirmReservationResponse/" + accepted + "?type=-1"));
            Assert.Contains("already declined", await client.GetStringAsync("/Dashboard/ConfirmReservationResponse/" + declined + "?type=0"));
        }

        [Fact]
        public async Task ReservationReplyRulesAndStrangers()
        {
            var (client, id) = await OwnerAsync("rules@example.com", "Rules Hall", "ru");
            var (stranger, _) = await OwnerAsync("rulesstranger@example.com", "Stranger Hall", "rs");
            var booking = AddBooking(id, "rulesstranger@example.com", "Ada Wedding", 450, "2027-03-01");
            // The booking is put straight into negotiation in the database.
            site.Db(db => { db.booking.Find(booking).status = ReservationStatus.In_Negotiation; return db.SaveChanges(); });
            var confirm = "/Dashboard/ConfirmReservationResponse/" + booking + "?type=0";

            // The stranger holds the serviceAdmin role through their own listing, yet both the
            // page and the reply answer 502 for a booking on another listing.
            Assert.Equal((HttpStatusCode)502, (await stranger.GetAsync(confirm)).StatusCode);
            var strangerReply = await stranger.PostFormAsync("/Dashboard/Create", "/Dashboard/ServiceAdminReservationReply",
                new Dictionary<string, string> { ["bookingId"] = booking.ToString(), ["status"] = "Accepted" });
            Assert.Equal((HttpStatusCode)502, strangerReply.StatusCode);

            // a booking in negotiation is not negotiated again, as for the customer; nor cancelled here
            var again = await client.PostFormAsync(confirm, "/Dashboard/ServiceAdminReservationReply",
                new Dictionary<string, string> { ["bookingId"] = booking.ToString(), ["status"] = "In_Negotiation", ["offeredPrice"] = "1" });
            // This refusal is a redirect to AccessDenied rather than an error status.
            Assert.StartsWith("/Auth/AccessDenied", again.Headers.Location.PathAndQuery);
            var cancel = await client.PostFormAsync(confirm, "/Dashboard/ServiceAdminReservationReply",
                new Dictionary<string, string> { ["bookingId"] = booking.ToString(), ["status"] = "Cancelled" });
            // Cancelled is refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, cancel.StatusCode);
            // Neither refusal stored a response.
            Assert.Empty(site.Db(db => db.bookingResponse.Where(r => r.bookingId == booking).ToList()));
        }

        [Fact]
        public async Task ServiceAdminIsAddedAndRemoved()
        {
            var (client, id) = await OwnerAsync("admins@example.com", "Admins Hall", "ad");
            var helper = await site.RegisteredClientAsync("helper@example.com");
            var helperId = site.UserId("helper@example.com");
            var booking = AddBooking(id, "helper@example.com", "Ada Wedding", 450, "2027-03-01");
            // The manage page takes the listing id plus an email and a name in the query,
            // URL-encoded.
            var manage = "/Dashboard/ManageServiceAdmin/" + id + "?email=x%40example.com&name=Admins%20Hall";
            // It lists the owner among the admins, and helper, not yet an admin, gets 502.
            Assert.Contains("admins@example.com", await client.GetStringAsync(manage));
            Assert.Equal((HttpStatusCode)502, (await helper.GetAsync(manage)).StatusCode);

            var confirm = "/Dashboard/ConfirmUserAction?serviceId=" + id + "&actionType=addServiceAdmin&email=helper%40example.com";
            Assert.Contains("Add helper@example.com as an admin of Admins Hall?", await client.GetStringAsync(confirm));
            // A GET on AddServiceAdmin answers 405 and adds nothing, so a bare link cannot add an
            // admin.
            var linked = await client.GetAsync("/Dashboard/AddServiceAdmin?adminId=" + helperId + "&serviceId=" + id);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, linked.StatusCode);
            Assert.False(site.Db(db => db.ventures.Any(v => v.businessId == id && v.userId == helperId)));
            // The POST with helper's id adds a venture row for helper on this listing.
            var added = await client.PostFormAsync(confirm, "/Dashboard/AddServiceAdmin",
                new Dictionary<string, string> { ["adminId"] = helperId, ["serviceId"] = id.ToString() });
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);
            Assert.Contains("helper@example.com", await client.GetStringAsync(manage));
            // Booking access follows the venture at once; the index is checked only after a fresh
            // sign-in, as for a new owner.
            Assert.Contains("Ada Wedding", await helper.GetStringAsync("/Dashboard/Booking/" + booking));
            await helper.LoginAsync("helper@example.com");
            Assert.Contains("Admins Hall", await helper.GetStringAsync("/Dashboard"));

            // Removing redirects back to the manage page and deletes the venture, after which the
            // booking answers 502 again.
            var removed = await client.PostFormAsync(manage, "/Dashboard/RemoveServiceAdmin",
                new Dictionary<string, string> { ["adminId"] = helperId, ["serviceId"] = id.ToString() });
            Assert.StartsWith("/Dashboard/ManageServiceAdmin/" + id, removed.Headers.Location.OriginalString);
            Assert.False(site.Db(db => db.ventures.Any(v => v.businessId == id && v.userId == helperId)));
            Assert.Equal((HttpStatusCode)502, (await helper.GetAsync("/Dashboard/Booking/" + booking)).StatusCode);
        }

        [Fact]
        public async Task UnknownEmailOrNonAdminGetsConfirmUserActionDefault()
        {
            var (client, id) = await OwnerAsync("noemail@example.com", "No Email Hall", "ne");
            // An email with no account gets the No such user page.
            var nobody = await client.GetStringAsync("/Dashboard/ConfirmUserAction?serviceId=" + id + "&email=nobody%40example.com");
            Assert.Contains("No such user", nobody);
            var stranger = await site.RegisteredClientAsync("notadmin@example.com");
            // A user who is not an admin of the listing gets the same page, even naming their own
            // email.
            var refused = await stranger.GetStringAsync("/Dashboard/ConfirmUserAction?serviceId=" + id + "&email=notadmin%40example.com");
            Assert.Contains("No such user", refused);
        }
    }
}
