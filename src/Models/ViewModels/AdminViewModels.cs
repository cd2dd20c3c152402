/*
 * Shapes gallery, featured-item and admin form data for the admin views. GalleryItem unpacks a
 * comma-separated record. ViewGalleryItem and FeaturedItem instead build from a Business: each
 * passes its image list through ControllerUtility.FilterString and then keeps one picture, either
 * the one equal to a requested string or the one at the business's featured index.
 */
using System.ComponentModel.DataAnnotations;

namespace JalsaVel.Models.ViewModels
{
    public class HoldAmenities
    {
        public string name { get; set; }
        public string display { get; set; }
        public bool value { get; set; }

        public HoldAmenities(string n, string disp, bool val)
        {
            name = n;
            display = disp;
            value = val;
        }
    }

    public class AddServiceAdminForm
    {
        public string adminId { get; set; }
        public int serviceId { get; set; }

        public AddServiceAdminForm()
        {

        }
    }

    public class GalleryItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string image { get; set; }

        /// <summary>
        /// item needs at least three comma-separated parts, with a whole number first. For example,
        /// "3,Hall,a.jpg" gives id 3, name "Hall" and image "a.jpg". Too few parts throw
        /// IndexOutOfRangeException, a non-numeric id throws FormatException, and any parts past
        /// the third are ignored.
        /// </summary>
        public GalleryItem(string item)
        {
            string[] filter = item.Split(',');
            id = int.Parse(filter[0]);
            name = filter[1];
            image = filter[2];
        }
    }

    public class ViewGalleryItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string image { get; set; }
        public string category { get; set; }
        public string email { get; set; }
        public string phone { get; set; }

        public ViewGalleryItem() { }

        public ViewGalleryItem(Business business, string item)
        {
            id = business.ID;
            name = business.name;
            address = business.address + ", " + business.state.ToString();
            category = business.category.ToString();
            email = business.email;
            // A missing phone shows as an empty string instead of "N/A".
            phone = business.phone ?? "";
            string[] pictures = JalsaVel.UtilityScripts.ControllerUtility.FilterString(business.images);
            // image is set only when item exactly equals one of the filtered pictures, so a
            // picture that is not on this business leaves image null.
            for (int i = 0; i < pictures.Length; i++)
            {
                if (pictures[i] == item)
                {
                    image = item;
                    break;
                }
            }
        }
    }

    public class CreateList
    {
        public string name { get; set; }
        public ListType listType { get; set; }
    }

    public class FeaturedItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string image { get; set; }

        public FeaturedItem(Business b)
        {
            id = b.ID.ToString();
            name = b.name;
            string[] images = JalsaVel.UtilityScripts.ControllerUtility.FilterString(b.images);
            // The length check keeps the index in range: with three images and featuredIndex 3,
            // image stays null instead of throwing.
            if (images.Length > b.featuredIndex)
                image = images[b.featuredIndex];
        }
    }
}
