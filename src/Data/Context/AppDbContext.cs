/*
 * Entity Framework Core context built on ASP.NET Core Identity storage for AppUser, exposing a set
 * per model and adding user-to-role and user-to-venture foreign keys when the model is built.
 */
using JalsaVel.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace JalsaVel.Data.Context
{
    public class AppDbContext : IdentityDbContext<AppUser>
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }
        public DbSet<Venture> ventures { get; set; }

        public DbSet<Business> business { get; set; }

        public DbSet<BusinessDraft> businessDraft { get; set; }

        public DbSet<Policy> policy { get; set; }

        public DbSet<Booking> booking { get; set; }

        public DbSet<BookingDraft> bookingDraft { get; set; }

        public DbSet<Amenities> amenities { get; set; }

        public DbSet<Review> reviews { get; set; }

        public DbSet<ItemList> itemlist { get; set; }

        public DbSet<ReservationResponse> bookingResponse { get; set; }

        public DbSet<Token> token { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Runs first so the Identity tables exist before extra relationships are added to
            // them.
            base.OnModelCreating(builder);
            // WithOne() leaves no navigation from the role entry back to its user; only UserId
            // links them.
            builder.Entity<AppUser>().HasMany(u => u.Roles).WithOne().HasForeignKey(r => r.UserId);
            // Same pattern: each venture refers to its owner through userId.
            builder.Entity<AppUser>().HasMany(u => u.venture).WithOne().HasForeignKey(v => v.userId);
        }
    }
}
