/*
 * Runs the site against its own SQLite file and web root in a temporary folder, and shares one
 * mail server, started on loopback, across every factory in the test run. The mail server writes
 * what it receives to an outbox folder, which MailsTo searches. AddBusiness and UserId work on the
 * database through Db, each call using a fresh service scope. Client and the ClientExtensions
 * methods drive the site over HTTP, fetching each form page first so its antiforgery token can be
 * posted back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using JalsaVel.Data.Context;
using JalsaVel.Models;

namespace JalsaVel.Tests
{
    /// <summary>
    /// The real site (Startup) on a temporary SQLite file and web root, with the mail stand-in
    /// listening on loopback and its outbox in a temporary folder.
    /// </summary>
    public class SiteFactory : WebApplicationFactory<Startup>
    {
        public const string SuperEmail = "super@jalsavel.example";
        public const string SuperPassword = "ChangeMe2026";

        public string Root { get; } = Directory.CreateTempSubdirectory("jalsavel-test").FullName;
        public string Images => Path.Combine(Root, "wwwroot", "uploads", "images");

        private static WebApplication mail;
        private static readonly string outbox = Directory.CreateTempSubdirectory("jalsavel-outbox").FullName;

        public SiteFactory()
        {
            // The mail server and outbox are static, so the lock and null check make sure only the
            // first factory starts the server and sets the process-wide variables.
            lock (typeof(SiteFactory))
            {
                if (mail == null)
                {
                    // Port 0 lets the system pick a free port, so the address is read from Urls
                    // only after StartAsync has bound it.
                    mail = MailStub.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--Outbox", outbox });
                    mail.StartAsync().GetAwaiter().GetResult();
                    Environment.SetEnvironmentVariable("TestKey", "test-key");
                    Environment.SetEnvironmentVariable("SendGridHost", mail.Urls.First());
                }
            }
        }

        /// <summary>
        /// Mails the stand-in has kept for this address, newest last.
        /// </summary>
        public List<string> MailsTo(string email)
        {
            if (!Directory.Exists(outbox)) return new List<string>();
            return Directory.GetFiles(outbox).OrderBy(f => f).Select(File.ReadAllText)
                .Where(m => m.Contains("\"" + email + "\"")).ToList();
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // The folder is created before UseWebRoot points the site at it.
            Directory.CreateDirectory(Path.Combine(Root, "wwwroot"));
            // Added after the site's own sources, so this connection string takes precedence and
            // each factory gets its own site.db.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = "Data Source=" + Path.Combine(Root, "site.db")
            }));
            builder.UseWebRoot(Path.Combine(Root, "wwwroot"));
        }

        public T Db<T>(Func<AppDbContext, T> work)
        {
            // The scope, and the context with it, is disposed when work returns, so work must
            // finish its queries rather than return them unevaluated.
            using var scope = Services.CreateScope();
            return work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
        }

        /// <summary>
        /// Stores a business with its policy and amenities straight in the database, tied to the
        /// owner's user id when one is given, with the named image files written to the web root.
        /// </summary>
        public int AddBusiness(string name, Category category = Category.EventCenter, int price = 100, bool approved = true,
            string ownerId = null, string amenities = "", params string[] images)
        {
            // Each image is a one-byte file, so the site finds the file on disk.
            Directory.CreateDirectory(Images);
            foreach (var image in images) File.WriteAllBytes(Path.Combine(Images, image), new byte[] { 1 });
            return Db(db =>
            {
                var business = new Business
                {
                    name = name, category = category, price = price, approved = approved, capacity = 50,
                    email = name.Replace(" ", "").ToLower() + "@example.com", address = "1 Main Road",
                    images = string.Concat(images.Select(i => i + "|"))
                };
                db.business.Add(business);
                // The first save gives the business its ID, which the policy, amenities and
                // venture rows below need.
                db.SaveChanges();
                db.policy.Add(new Policy { businessId = business.ID, cancel = true, daysToCancel = 7 });
                var amenity = new Amenities { businessId = business.ID };
                amenity.SetAmenities(amenities.Split('|'));
                db.amenities.Add(amenity);
                if (ownerId != null) db.ventures.Add(new Venture { businessId = business.ID, userId = ownerId, approvedByAdmin = approved });
                db.SaveChanges();
                return business.ID;
            });
        }

        public string UserId(string email)
        {
            // Single throws unless exactly one user has this email.
            return Db(db => db.Users.Single(u => u.Email == email).Id);
        }

        /// <summary>
        /// A client signed in as a newly registered user.
        /// </summary>
        public async Task<HttpClient> RegisteredClientAsync(string email)
        {
            var client = Client();
            await client.RegisterAsync(email);
            return client;
        }

        public HttpClient Client()
        {
            // Redirects are left unfollowed so tests can check redirect responses themselves, and
            // the client keeps cookies, so the sign-in from registration carries over.
            return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }
    }

    public static class ClientExtensions
    {
        /// <summary>
        /// Reads the antiforgery token from the page at getUrl, then posts the form to postUrl.
        /// </summary>
        public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string getUrl, string postUrl,
            Dictionary<string, string> form)
        {
            // Fetching the page also gives the client the antiforgery cookie that must accompany
            // the token.
            var page = await client.GetStringAsync(getUrl);
            // The pattern expects the attributes in exactly this order.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // The form is copied, so the caller's dictionary is left unchanged.
            form = new Dictionary<string, string>(form) { ["__RequestVerificationToken"] = token };
            return await client.PostAsync(postUrl, new FormUrlEncodedContent(form));
        }

        public static Task<HttpResponseMessage> RegisterAsync(this HttpClient client, string email, string password = "Passw0rd")
        {
            return client.PostFormAsync("/Auth/Register", "/Auth/Register", new Dictionary<string, string>
            {
                ["Email"] = email, ["ConfirmEmail"] = email, ["Password"] = password, ["ConfirmPassword"] = password
            });
        }

        public static Task<HttpResponseMessage> LoginAsync(this HttpClient client, string email, string password = "Passw0rd")
        {
            return client.PostFormAsync("/Auth/Login", "/Auth/Login", new Dictionary<string, string>
            {
                ["Email"] = email, ["Password"] = password
            });
        }
    }
}
