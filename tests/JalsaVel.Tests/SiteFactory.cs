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
using Microsoft.Extensions.DependencyInjection;
using JalsaVel.Data.Context;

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
            lock (typeof(SiteFactory))
            {
                if (mail == null)
                {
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
            Directory.CreateDirectory(Path.Combine(Root, "wwwroot"));
            builder.UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(Root, "site.db"));
            builder.UseWebRoot(Path.Combine(Root, "wwwroot"));
        }

        public T Db<T>(Func<AppDbContext, T> work)
        {
            using var scope = Services.CreateScope();
            return work(scope.ServiceProvider.GetRequiredService<AppDbContext>());
        }

        public HttpClient Client()
        {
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
            var page = await client.GetStringAsync(getUrl);
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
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
