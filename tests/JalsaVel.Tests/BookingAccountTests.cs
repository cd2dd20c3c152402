/*
 * Exercises the booking flow and the signed-in account area over HTTP against the site hosted by
 * the shared SiteFactory fixture. It covers booking forms and drafts, the mailed link that
 * attaches an anonymous booking to a registered user, account and password edits, listing,
 * filtering, editing and deleting a user's bookings, and the customer's accept, negotiate and
 * decline responses. Private helpers post the booking form, find the new booking's ID in the
 * database, pull the link out of the last mail sent to an address, and post a reservation
 * response. Each test uses its own business names and email addresses because the fixture's
 * database is shared by every test in the class. Assertions check the HTTP side (status, Location
 * header, body text) and the stored rows read through site.Db.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalsaVel.Models;
using Xunit;

namespace JalsaVel.Tests
{
    /// <summary>
    /// xUnit builds one SiteFactory for the whole class and hands it to every test instance, so
    /// rows added by one test stay visible to the others.
    /// </summary>
    public class BookingAccountTests : IClassFixture<SiteFactory>
    {
        private readonly SiteFactory site;

        public BookingAccountTests(SiteFactory site)
        {
            this.site = site;
        }

        /// <summary>
        /// Posts the public booking form to CreateBooking with a fixed phone, event type 1 and
        /// capacity 40. The name, price and dates fall back to defaults, and one test later relies
        /// on the default name "Guest". The body is a JSON string, which callers compare with
        /// "success" or "fail".
        /// </summary>
        private static Task<HttpResponseMessage> BookAsync(HttpClient client, int serviceId, string email, int price = 300,
            string name = "Guest", string start = "2027-03-01", string end = "2027-03-03")
        {
            return client.PostFormAsync("/Business/_BookingForm", "/Business/CreateBooking", new Dictionary<string, string>
            {
                ["businessid"] = serviceId.ToString(), ["name"] = name, ["email"] = email, ["phone"] = "5551234",
                ["eventType"] = "1", ["eventStart"] = start, ["eventEnd"] = end, ["capacity"] = "40", ["bookingprice"] = price.ToString()
            });
        }

        /// <summary>
        /// Single throws when no booking, or more than one, matches the email and service pair, so
        /// each test books a given service only once per address.
        /// </summary>
        private int BookingId(string email, int serviceId)
        {
            return site.Db(db => db.booking.Single(b => b.email == email && b.businessId == serviceId).ID);
        }

        /// <summary>
        /// Reads the last mail recorded for the address as JSON and takes the text of the value
        /// property of the first content entry as the body. It then returns the first href written
        /// in single quotes. Last throws when nothing was mailed, and when no href matches, the
        /// group value is an empty string.
        /// </summary>
        private string MailedLink(string email)
        {
            var mail = JsonDocument.Parse(site.MailsTo(email).Last());
            var body = mail.RootElement.GetProperty("content")[0].GetProperty("value").GetString();
            return Regex.Match(body, "href='([^']*)'").Groups[1].Value;
        }

        /// <summary>
        /// Posts a response form to the named Account action, using the confirmation page for the
        /// booking with the given type in its query as the form's page. Callers pair type 2 with
        /// negotiation, 1 with acceptance and -1 with decline.
        /// </summary>
        private static Task<HttpResponseMessage> RespondAsync(HttpClient client, int id, int type, string action,
            Dictionary<string, string> form)
        {
            return client.PostFormAsync($"/Account/ConfirmReservationResponse/{id}?type={type}", "/Account/" + action, form);
        }

        /// <summary>
        /// An anonymous client gets the blank form with businessid 0. The reload route fills in the
        /// business ID and that business's own price of 450.
        /// </summary>
        [Fact]
        public async Task BookingFormIsEmptyOrHoldsServicePrice()
        {
            var service = site.AddBusiness("Form Hall", price: 450);
            var empty = await site.Client().GetStringAsync("/Business/_BookingForm");
            Assert.Contains("name=\"businessid\" value=\"0\"", empty);
            Assert.Contains("action=\"/Business/CreateBooking\"", empty);

            var reloaded = await site.Client().GetStringAsync($"/Business/ReloadBookingForm/{service}");
            Assert.Contains($"name=\"businessid\" value=\"{service}\"", reloaded);
            Assert.Contains("name=\"bookingprice\" value=\"450\"", reloaded);
        }

        /// <summary>
        /// A signed-in user saves a draft twice with different capacities. The draft's values, not
        /// the business's price, must come back in the reloaded form, and an anonymous save must be
        /// refused.
        /// </summary>
        [Fact]
        public async Task DraftIsSavedUpdatedAndPrefillsTheForm()
        {
            var service = site.AddBusiness("Draft Hall", price: 450);
            var client = await site.RegisteredClientAsync("drafter@example.com");
            var draft = new Dictionary<string, string> { ["businessid"] = service.ToString(), ["name"] = "Dee", ["capacity"] = "60", ["bookingprice"] = "400" };
            Assert.Equal("\"success\"", await (await client.PostFormAsync("/Business/_BookingForm", "/Business/SaveBookingDraft", draft)).Content.ReadAsStringAsync());
            draft["capacity"] = "70";
            Assert.Equal("\"success\"", await (await client.PostFormAsync("/Business/_BookingForm", "/Business/SaveBookingDraft", draft)).Content.ReadAsStringAsync());
            // A single draft row after two saves shows that the second save updated the first
            // draft instead of adding another.
            Assert.Equal(1, site.Db(db => db.bookingDraft.Count(d => d.businessId == service)));

            var form = await client.GetStringAsync($"/Business/ReloadBookingForm/{service}");
            Assert.Contains("name=\"name\" value=\"Dee\"", form);
            Assert.Contains("name=\"capacity\" value=\"70\"", form);
            // The price is 400 from the draft, not the business's 450, so the draft takes
            // precedence when the form is reloaded.
            Assert.Contains("name=\"bookingprice\" value=\"400\"", form);

            // site.Client() returns a client that is not signed in, so the draft is rejected with
            // "error".
            var signedOut = await site.Client().PostFormAsync("/Business/_BookingForm", "/Business/SaveBookingDraft", draft);
            Assert.Equal("\"error\"", await signedOut.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task BookingMailsALinkThatTiesTheBookingToTheUser()
        {
            var service = site.AddBusiness("Link Hall");
            var booked = await BookAsync(site.Client(), service, "linker@example.com");
            Assert.Equal("\"success\"", await booked.Content.ReadAsStringAsync());
            var id = BookingId("linker@example.com", service);
            Assert.Equal(ReservationStatus.Not_Started, site.Db(db => db.booking.Find(id).status));

            var link = MailedLink("linker@example.com");
            Assert.StartsWith("http://localhost/auth/redirecttobooking?returnUrl=", link);
            var client = await site.RegisteredClientAsync("linker@example.com");
            // Every step reads the Location header, so the client is expected not to follow
            // redirects on its own. This first hop turns the mailed link into the portal URL that
            // carries the token.
            var portal = (await client.GetAsync(link)).Headers.Location.OriginalString;
            var detail = await client.GetAsync(portal);
            Assert.Equal($"/Account/userbookingdetail/{id}", detail.Headers.Location.OriginalString);
            Assert.Equal(site.UserId("linker@example.com"), site.Db(db => db.booking.Find(id).customerId));
            Assert.Contains("Booking with Link Hall", await client.GetStringAsync(detail.Headers.Location));

            // The token is removed once used.
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(portal)).StatusCode);
        }

        [Fact]
        public async Task PortalRefusesAWrongTokenAndBookingAnUnknownServiceFails()
        {
            var service = site.AddBusiness("Token Hall");
            await BookAsync(site.Client(), service, "tokens@example.com");
            var client = await site.RegisteredClientAsync("tokens@example.com");
            var portal = (await client.GetAsync(MailedLink("tokens@example.com"))).Headers.Location.OriginalString;
            // The pattern swaps the hex-and-dash token after "value=" for a new random GUID,
            // leaving the rest of the portal URL intact.
            var wrong = Regex.Replace(portal, "value=[0-9a-f-]+", "value=" + Guid.NewGuid());
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(wrong)).StatusCode);
            // The token opens only the booking it was mailed for.
            await BookAsync(site.Client(), service, "tokens2@example.com");
            var other = BookingId("tokens2@example.com", service);
            // The real token, but for another booking's ID, still gets Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(Regex.Replace(portal, "reservation=[0-9]+", "reservation=" + other))).StatusCode);
            Assert.Null(site.Db(db => db.booking.Find(other).customerId));
            Assert.Null(site.Db(db => db.booking.Find(BookingId("tokens@example.com", service)).customerId));
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(portal)).StatusCode);

            // Booking a business ID that no test creates returns "fail".
            var unknown = await BookAsync(site.Client(), 9999, "tokens@example.com");
            Assert.Equal("\"fail\"", await unknown.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AccountShowsAndChangesEmailAndPassword()
        {
            var client = await site.RegisteredClientAsync("owner1@example.com");
            Assert.Contains("Signed in as owner1@example.com", await client.GetStringAsync("/Account"));
            Assert.Contains("value=\"owner1@example.com\"", await client.GetStringAsync("/Account/EditAccount"));

            var changed = await client.PostFormAsync("/Account/EditAccount", "/Account/EditAccount", new Dictionary<string, string>
            {
                ["email"] = "owner2@example.com", ["confirmemail"] = "owner2@example.com", ["password"] = "Passw0rd"
            });
            Assert.Equal("/Account", changed.Headers.Location.OriginalString);
            Assert.Contains("Signed in as owner2@example.com", await client.GetStringAsync("/Account"));
            var password = await client.PostFormAsync("/Account/EditPassword", "/Account/EditPassword", new Dictionary<string, string>
            {
                ["oldpassword"] = "Passw0rd", ["newpassword"] = "NewPassw0rd", ["confirmpassword"] = "NewPassw0rd"
            });
            Assert.Equal("/Account", password.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Redirect, (await site.Client().LoginAsync("owner2@example.com", "NewPassw0rd")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await site.Client().LoginAsync("owner1@example.com", "NewPassw0rd")).StatusCode);
        }

        [Fact]
        public async Task DifferingEmailsOrAWrongOldPasswordShowTheFormAgain()
        {
            var client = await site.RegisteredClientAsync("keeper@example.com");
            var differ = await client.PostFormAsync("/Account/EditAccount", "/Account/EditAccount", new Dictionary<string, string>
            {
                ["email"] = "keeper2@example.com", ["confirmemail"] = "keeper3@example.com", ["password"] = "Passw0rd"
            });
            Assert.Equal(HttpStatusCode.OK, differ.StatusCode);
            Assert.Contains("The emails do not match", await differ.Content.ReadAsStringAsync());
            var taken = await client.PostFormAsync("/Account/EditAccount", "/Account/EditAccount", new Dictionary<string, string>
            {
                ["email"] = SiteFactory.SuperEmail, ["confirmemail"] = SiteFactory.SuperEmail, ["password"] = "Passw0rd"
            });
            Assert.Contains("is already taken", await taken.Content.ReadAsStringAsync());
            // Exactly one user still has the original email, so neither rejected edit changed the
            // account.
            Assert.Equal(1, site.Db(db => db.Users.Count(u => u.Email == "keeper@example.com")));

            var wrong = await client.PostFormAsync("/Account/EditPassword", "/Account/EditPassword", new Dictionary<string, string>
            {
                ["oldpassword"] = "NotMyPassword", ["newpassword"] = "NewPassw0rd", ["confirmpassword"] = "NewPassw0rd"
            });
            Assert.Contains("The password was not changed", await wrong.Content.ReadAsStringAsync());
            var weak = await client.PostFormAsync("/Account/EditPassword", "/Account/EditPassword", new Dictionary<string, string>
            {
                ["oldpassword"] = "Passw0rd", ["newpassword"] = "abc", ["confirmpassword"] = "abc"
            });
            Assert.Contains("The password was not changed", await weak.Content.ReadAsStringAsync());
            // Signing in with the unchanged email and LoginAsync's default password still
            // succeeds.
            Assert.Equal(HttpStatusCode.Redirect, (await site.Client().LoginAsync("keeper@example.com")).StatusCode);
        }

        [Fact]
        public async Task UserListsFiltersViewsEditsAndDeletesBookings()
        {
            var hall = site.AddBusiness("List Hall");
            var band = site.AddBusiness("List Band", Category.Entertainment);
            var client = await site.RegisteredClientAsync("lister@example.com");
            await BookAsync(client, hall, "lister@example.com", 500, "Lee", "2027-03-01", "2027-03-02");
            await BookAsync(client, band, "lister@example.com", 150, "Lee", "2027-05-01", "2027-05-01");
            var hallBooking = BookingId("lister@example.com", hall);
            var bandBooking = BookingId("lister@example.com", band);
            await RespondAsync(client, bandBooking, 2, "CustomerNegotiateReservation", new Dictionary<string, string>
            {
                ["bookingId"] = bandBooking.ToString(), ["offeredPrice"] = "140"
            });

            var list = await client.GetStringAsync("/Account/ListUserBooking");
            Assert.Contains("List Hall", list);
            // The band row must show In_Negotiation followed by a cell naming Customer as the last
            // responder.
            Assert.Matches("List Band(.|\\n)*In_Negotiation</td>\\s*<td>Customer</td>", list);

            var byKeyword = await client.GetStringAsync("/Account/FilterUserBooking?keyword=band");
            Assert.Contains("List Band", byKeyword);
            Assert.DoesNotContain("List Hall", byKeyword);
            // Both conditions drop the band (price 150 is under 200, and its May date is after the
            // end date), while the hall at 500 in March passes both.
            var byPriceAndDate = await client.GetStringAsync("/Account/FilterUserBooking?minPrice=200&endDate=2027-04-01");
            Assert.Contains("List Hall", byPriceAndDate);
            Assert.DoesNotContain("List Band", byPriceAndDate);
            // With only two bookings, a second page of results is empty.
            Assert.Contains("No bookings found", await client.GetStringAsync("/Account/FilterUserBooking?page=2"));

            var detail = await client.GetStringAsync($"/Account/UserBookingDetail/{hallBooking}");
            Assert.Contains("Booking with List Hall", detail);
            Assert.Contains("1 Main Road, Abia", detail);
            var editForm = await client.GetStringAsync($"/Account/EditBooking/{hallBooking}");
            Assert.Contains("value=\"Lee\"", editForm);
            Assert.Matches("name=\"bookingprice\"[^>]*value=\"500\"", editForm);
            var edited = await client.PostFormAsync($"/Account/EditBooking/{hallBooking}", "/Account/EditBooking", new Dictionary<string, string>
            {
                ["id"] = hallBooking.ToString(), ["name"] = "Lee Edited", ["eventStart"] = "2027-03-01", ["eventEnd"] = "2027-03-04", ["bookingprice"] = "520"
            });
            Assert.Equal(HttpStatusCode.Redirect, edited.StatusCode);
            var booking = site.Db(db => db.booking.Find(hallBooking));
            // Moving the end from the first to the fourth of the month makes the stored duration 3
            // days, and the name and price are saved as posted.
            Assert.Equal(("Lee Edited", 520, 3), (booking.name, booking.price, booking.duration));

            var deleted = await client.PostFormAsync("/Account/ListUserBooking", $"/Account/DeleteBooking/{bandBooking}", new Dictionary<string, string>());
            // Deleting redirects back to the list, and the row must be gone from the database.
            Assert.Equal("/Account/ListUserBooking", deleted.Headers.Location.OriginalString);
            Assert.Null(site.Db(db => db.booking.Find(bandBooking)));
        }

        [Fact]
        public async Task AnotherUserMayNotViewOrChangeABooking()
        {
            var service = site.AddBusiness("Private Hall");
            await BookAsync(await site.RegisteredClientAsync("private@example.com"), service, "private@example.com");
            var other = await site.RegisteredClientAsync("snoop@example.com");
            var id = BookingId("private@example.com", service);
            var response = await other.GetAsync($"/Account/UserBookingDetail/{id}");
            Assert.Equal((HttpStatusCode)502, response.StatusCode);

            var edit = await other.PostFormAsync("/Account/ListUserBooking", "/Account/EditBooking",
                new Dictionary<string, string> { ["id"] = id.ToString(), ["name"] = "Snoop" });
            Assert.Equal(HttpStatusCode.Forbidden, edit.StatusCode);
            var accept = await other.PostFormAsync("/Account/ListUserBooking", "/Account/CustomerAcceptReservation",
                new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Contains("/Auth/AccessDenied", accept.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await other.GetAsync($"/Account/CustomerAcceptReservation/{id}")).StatusCode);
            var delete = await other.PostFormAsync("/Account/ListUserBooking", $"/Account/DeleteBooking/{id}", new Dictionary<string, string>());
            Assert.Equal(HttpStatusCode.Forbidden, delete.StatusCode);
            var booking = site.Db(db => db.booking.Find(id));
            Assert.Equal(("Guest", ReservationStatus.Not_Started), (booking.name, booking.status));
        }

        [Fact]
        public async Task CustomerNegotiatesThenAccepts()
        {
            var service = site.AddBusiness("Deal Hall");
            var client = await site.RegisteredClientAsync("dealer@example.com");
            await BookAsync(client, service, "dealer@example.com");
            var id = BookingId("dealer@example.com", service);
            Assert.Contains("Respond to your reservation with Deal Hall", await client.GetStringAsync($"/Account/ConfirmReservationResponse/{id}?type=0"));

            var negotiated = await RespondAsync(client, id, 2, "CustomerNegotiateReservation", new Dictionary<string, string>
            {
                ["bookingId"] = id.ToString(), ["offeredPrice"] = "270", ["reason"] = "Can you do 270?"
            });
            Assert.Contains("In_Negotiation", await negotiated.Content.ReadAsStringAsync());
            // The type 1 page shows the stored offer and reason joined into one message.
            Assert.Contains("offered price 270. Can you do 270?", await client.GetStringAsync($"/Account/ConfirmReservationResponse/{id}?type=1"));

            var accepted = await RespondAsync(client, id, 1, "CustomerAcceptReservation", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Contains("You accepted the reservation", await accepted.Content.ReadAsStringAsync());
            Assert.Equal(ReservationStatus.Accepted, site.Db(db => db.booking.Find(id).status));
            var responses = site.Db(db => db.bookingResponse.Where(r => r.bookingId == id).OrderBy(r => r.ID).ToList());
            Assert.Equal(new[] { ReservationStatus.In_Negotiation, ReservationStatus.Accepted }, responses.Select(r => r.status));
            Assert.All(responses, r => Assert.Equal(ResponderType.Customer, r.responder));
        }

        [Fact]
        public async Task AnsweredBookingsRefuseFurtherAnswers()
        {
            var service = site.AddBusiness("Closed Hall");
            var client = await site.RegisteredClientAsync("closer@example.com");
            await BookAsync(client, service, "closer@example.com");
            var id = BookingId("closer@example.com", service);
            var offer = new Dictionary<string, string> { ["bookingId"] = id.ToString(), ["offeredPrice"] = "250" };
            await RespondAsync(client, id, 2, "CustomerNegotiateReservation", offer);
            var again = await RespondAsync(client, id, 2, "CustomerNegotiateReservation", offer);
            Assert.Contains("/Auth/AccessDenied", again.Headers.Location.OriginalString);

            var declined = await RespondAsync(client, id, -1, "CustomerDeclineReservation", new Dictionary<string, string>
            {
                ["bookingId"] = id.ToString(), ["reason"] = "Too dear"
            });
            Assert.Contains("You declined the reservation", await declined.Content.ReadAsStringAsync());
            Assert.Contains("is already declined", await client.GetStringAsync($"/Account/ConfirmReservationResponse/{id}?type=1"));
            var accept = await client.PostFormAsync("/Account/ListUserBooking", "/Account/CustomerAcceptReservation", new Dictionary<string, string> { ["id"] = id.ToString() });
            Assert.Contains("/Auth/AccessDenied", accept.Headers.Location.OriginalString);
            Assert.Equal(ReservationStatus.Declined, site.Db(db => db.booking.Find(id).status));
            Assert.Contains("The reservation was not found", await client.GetStringAsync("/Account/ConfirmReservationResponse/9999?type=0"));
        }
    }
}
