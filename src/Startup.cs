/*
 * Configures the site's services and request pipeline and seeds the data the site needs at
 * startup. ConfigureServices sets up a SQLite EF Core context with lazy-loading proxies, Identity
 * with a relaxed password policy, the login and access-denied cookie paths, and the message
 * senders. Configure first creates the image upload folder and runs SeedAsync to completion. Only
 * then does it build the middleware chain, so the database, roles, super admin and inbuilt lists
 * exist before any request is served.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Services;

namespace JalsaVel
{
    public class Startup
    {
        /// <summary>
        /// Every role name the site's code checks or grants.
        /// </summary>
        public static readonly string[] Roles = { "regular", "serviceAdmin", "subserviceadmin", "owner", "admin", "super",
            "canmanage", "canmanageadmin", "canmanageuser", "canlistusers", "canlistservices", "canlistbookings",
            "candelete", "candeleteuser", "candeleteadmin" };

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // IgnoreNonVirtualNavigations lets proxies be created for entities whose navigation
            // properties are not virtual; those navigations are simply not lazy-loaded.
            services.AddDbContext<AppDbContext>(options => options
                .UseSqlite(Configuration.GetConnectionString("DefaultConnection"))
                .UseLazyLoadingProxies(proxies => proxies.IgnoreNonVirtualNavigations()));

            services.AddIdentity<AppUser, IdentityRole>(options =>
                {
                    // AdminUtility.GeneratePassword makes letters and digits in any mix, no symbol.
                    options.Password.RequireDigit = false;
                    options.Password.RequireLowercase = false;
                    options.Password.RequireUppercase = false;
                    options.Password.RequireNonAlphanumeric = false;
                    // With every character-class rule off, the only real constraints are a length
                    // of 8 and at least one distinct character, so any eight-letter string passes.
                    options.Password.RequiredUniqueChars = 1;
                    options.Password.RequiredLength = 8;
                })
                .AddEntityFrameworkStores<AppDbContext>()
                .AddDefaultTokenProviders();
            // Unauthenticated requests to protected actions are redirected to AuthController.Login
            // with a return URL. Forbidden ones go to AccessDenied, which answers 403.
            services.ConfigureApplicationCookie(options =>
            {
                options.LoginPath = "/Auth/Login";
                options.AccessDeniedPath = "/Auth/AccessDenied";
            });

            // One AuthMessageSender class serves both interfaces. The transient lifetime gives a
            // new instance each time one is resolved.
            services.AddTransient<IEmailSender, AuthMessageSender>();
            services.AddTransient<ISmsSender, AuthMessageSender>();
            services.AddHttpContextAccessor();
            services.AddControllersWithViews();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // The folder is created under the web root on each start; CreateDirectory does nothing
            // if it already exists.
            Directory.CreateDirectory(Path.Combine(env.WebRootPath, "uploads", "images"));
            // This blocks until seeding finishes, so seeding completes before the pipeline below
            // is built.
            SeedAsync(app.ApplicationServices).GetAwaiter().GetResult();

            app.UseStaticFiles();
            // Authentication and authorization sit between routing and endpoints, so the selected
            // endpoint and its authorization metadata are known when they run.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}"));
        }

        /// <summary>
        /// Creates the database, the roles, the super admin from settings and the inbuilt item lists.
        /// </summary>
        private async Task SeedAsync(System.IServiceProvider provider)
        {
            // A scope is needed because the DbContext and Identity managers are scoped services.
            using var scope = provider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // EnsureCreated builds the schema from the model only when the database does not
            // exist; it runs no migrations.
            db.Database.EnsureCreated();

            var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
            foreach (var role in Roles)
            {
                // Each role is checked before it is created, so restarts do not try to add roles
                // again.
                if (!await roleManager.RoleExistsAsync(role)) await roleManager.CreateAsync(new IdentityRole(role));
            }

            var userManager = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
            var email = Configuration["SuperAdmin:Email"];
            // The super admin is created only once, matched by the configured email, and receives
            // every role in Roles, including regular.
            if (await userManager.FindByEmailAsync(email) == null)
            {
                var super = new AppUser { UserName = email, Email = email };
                await userManager.CreateAsync(super, Configuration["SuperAdmin:Password"]);
                await userManager.AddToRolesAsync(super, Roles);
            }

            // Each inbuilt list is matched by docName, so an existing gallery or featuredlist is
            // kept as it is. The single SaveChangesAsync below writes any new lists together.
            foreach (var (docName, listType) in new[] { ("gallery", ListType.image), ("featuredlist", ListType.service) })
            {
                if (!db.itemlist.Any(l => l.docName == docName))
                    db.itemlist.Add(new ItemList { name = docName, docName = docName, listType = listType, inbuilt = true });
            }
            await db.SaveChangesAsync();
        }
    }
}
