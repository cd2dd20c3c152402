/*
 * Builds admin-side helper values: random passwords drawn from a cryptographic generator, and view
 * models copied from a user-creation form and from a review. Each password character picks one of
 * three kinds (digit, lowercase or uppercase letter) and then a value within that kind, all
 * through NextInt. The binding methods only copy fields, and the database context passed in is
 * stored but not read here.
 */
using JalsaVel.Data.Context;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using System;
using System.Security.Cryptography;

namespace JalsaVel.UtilityScripts
{
    public class AdminUtility
    {
        private AppDbContext db;

        public AdminUtility(AppDbContext context)
        {
            db = context;
        }

        /// <summary>
        /// Lowercase letters only; uppercase characters come from calling ToUpper on an entry, so
        /// the 26 entries serve both letter kinds.
        /// </summary>
        private string[] alphabet = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" };

        /// <summary>
        /// Returns a string of exactly strLength characters, or an empty string when strLength is
        /// zero or negative, since the loop then never runs.
        /// </summary>
        public string GeneratePassword(int strLength)
        {
            var result = "";

            using (var r = RandomNumberGenerator.Create())
            {
                for (var i = 0; i < strLength; i++)
                {
                    // A digit entry draws its own digit (0 to 9), so every entry adds one character
                    // and the result is strLength long.
                    var c = NextInt(r, 3);
                    var n = NextInt(r, alphabet.Length);

                    // NextInt(r, 3) returns only 0, 1 or 2, so each iteration hits one case and
                    // appends one character.
                    switch (c)
                    {
                        case 0:
                            result += NextInt(r, 10).ToString();
                            break;
                        case 1:
                            result += alphabet[n];
                            break;
                        case 2:
                            result += alphabet[n].ToUpper();
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a uniform value in 0 to maxValue - 1 by drawing 32 random bits and rejecting
        /// draws from the uneven top range before taking the remainder.
        /// </summary>
        private static int NextInt(RandomNumberGenerator rng, int maxValue)
        {
            var bytes = new byte[4];
            // The limit is the largest multiple of maxValue that fits in a uint. For maxValue 10:
            // uint.MaxValue % 10 is 5, so the limit is 4294967290, and draws from 4294967290 to
            // 4294967295 are redrawn so that each digit keeps equal odds.
            var limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;

            do
            {
                rng.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);

            return (int)(value % (uint)maxValue);
        }

        /// <summary>
        /// The email is copied onto the new user, also as its user name.
        /// </summary>
        public AppUser BindListUser(AdminCreateUser user)
        {
            var u = new AppUser();

            u.Email = user.Email;
            u.UserName = user.Email;
            
            return u;
        }

        /// <summary>
        /// Flattens a review for the admin review list, with the business name and category taken
        /// from the linked business.
        /// </summary>
        public AdminManageReview BindReviewDisplay(Review review)
        {
            var r = new AdminManageReview();

            r.id = review.ID;
            r.cName = review.commenterName;
            r.comment = review.comment;

            // A review with no linked business shows "N/A" for both name and category rather than
            // throwing.
            r.bName = review.business == null ? "N/A" : review.business.name;
            r.category = review.business == null ? "N/A" : review.business.category.ToString();

            return r;
        }
    }
}
