using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.Reflection;
using JalsaVel.Models;
using JalsaVel.Models.ViewModels;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace JalsaVel.UtilityScripts
{
    using Microsoft.AspNetCore.Hosting;
    using Models;
    using Models.ViewModels;

    /// <summary>
    /// Mapping, filtering, file and email helpers shared by the controllers. Stored lists use '|'
    /// as the delimiter, with one after every item.
    /// </summary>
    public class ControllerUtility
    {
        /// <summary>
        /// An instance of the hosting environment.
        /// </summary>
        private IHostingEnvironment _environment { get; set; }
        /// <summary>
        /// Instantiates the class using the hosting environment.
        /// </summary>
        /// <param name="environment">An instance of the hosting enviroment</param>
        public void SetEnv(IHostingEnvironment environment)
        {
            _environment = environment;
        }
        /// <summary>
        /// Retrieves the display categories of this application.
        /// </summary>
        /// <returns>An array of category names.</returns>
        public static string[] GetDisplayCategory()
        {
            // Each entry is "Label|key". The keys are the ones MapCategory and FilterBusiness
            // recognise, plus "all".
            string[] category = { "All|all", "Event Center|eventcenter","Entertainment|entertainment","Catering|catering","Decoration|decoration" };
            return category;
        }
        /// <summary>
        /// Retrieves a list of the names of all available amenities.
        /// </summary>
        /// <param name="cat">The index of the category</param>
        /// <returns>A list of all available amenities.</returns>
        public string GetAmenityNames(int cat)
        {
            // Entries are "Label-key" separated by '|', with no trailing '|', unlike the stored
            // amenity strings.
            string events = "Air Condition-aircon|Fan-fan|Tables and Chairs-tablechair|Projector-projector|Restroom-restroom|Writing Board-board|Stage/Theater-stage|Parking Space-parking|Security-security|Outdoor-outdoor|Indoor-indoor|Sound System/Speakers-sound|Power Supply-power|Tent/Marquee-tent|Banquet Hall-hall|Restaurant/Bar-bar";
            string entertain = "Live Band-liveband|Disk Jockey (DJ)-dj|Sound System-sound|Power Supply-power|MC-mc|Comedian-comedy|Dance Group-dance|Kids Entertainment-kids|Drama Group-drama|Traditional-traditional";
            string catering = "Pastries-pastries|Buffet-buffet|Native Cuisine-native|African Cuisine-african|Italian Cuisine-italian|French Cuisine-french|Chinese Cuisine-chinese|Foreign Cuisine-foreign|Coldroom-coldroom|Servers/Waiters-server|Delivery-delivery|Vegetarian Dish-vegetarian|Drinks/Beverages-drinks|Alcohol-alcohol";
            string res = "";
            // Indexes 0 to 2 map to event center, entertainment and catering. Any other index,
            // decoration included, returns "".
            switch (cat)
            {
                case 0: res = events; break;
                case 1: res = entertain; break;
                case 2: res = catering; break;
            }
            return res;
        } 
        /// <summary>
        /// Checks whether the given user ID represents an owner of the related business.
        /// </summary>
        /// <param name="owners">A list of owners of the business.</param>
        /// <param name="id">The ID of the user to be checked.</param>
        /// <returns>True if the given user ID represents an owner of the business, False otherwise.</returns>
        public static bool IsOwner(IEnumerable<Venture> owners, string id)
        {
            bool res = false;
            try
            {
                // A null owners sequence throws inside the loop and is caught, so the result is
                // false.
                foreach (var owner in owners) { if (id == owner.userId) { res = true; } }
            }
            catch (Exception ) { }
            return res;
        }
        /// <summary>
        /// Determines if the viewer has authority to view the booking.
        /// </summary>
        /// <param name="booking">The booking loaded for viewing</param>
        /// <param name="owners">A list of the owners of the associated business.</param>
        /// <param name="viewerId">The user id of the viewer.</param>
        /// <returns>True if the viewer can see the booking, false otherwise.</returns>
        public static bool CanView(Booking booking, IEnumerable<Venture> owners, string viewerId)
        {
            bool res = false;
            // The booking's customer can always view it. Otherwise the viewer must be an owner of
            // the business.
            if (booking.customerId == viewerId) res = true;
            if (res == false) res = IsOwner(owners, viewerId);
            return res;
        }
        /// <summary>
        /// Converts a create business view model to the corresponding business model.
        /// </summary>
        /// <param name="bus">The view model to be converted.</param>
        /// <returns>A business model equvalent to the business view model.</returns>
        public Business BindBusinessModel(CreateBusiness bus)
        {
            var busModel = new Business
            {
                name = bus.name,
                address = bus.address,
                state = bus.state,
                email = bus.email,
                phone = bus.phone,
                website = bus.website,
                category = bus.category,
                description = bus.description,
                capacity = bus.capacity,
                price = bus.price,
                flexLocation = bus.flexLocation,

            };
            // A selectedIndex of 0 leaves featuredIndex at the model's default. The edit binding
            // copies it unconditionally.
            if(bus.selectedIndex != 0)
            {
                busModel.featuredIndex = bus.selectedIndex;
            }
            return busModel;
        }
        /// <summary>
        /// Converts a edit business view model to the corresponding business model.
        /// </summary>
        /// <param name="busEdit">The edit view model.</param>
        /// <param name="busUpdate">The update based on the view model.</param>
        /// <returns>The updated business model.</returns>
        public Business BindBusinessModel(EditBusiness busEdit, Business busUpdate)
        {
            busUpdate.name = busEdit.name;
            busUpdate.address = busEdit.address;
            busUpdate.email = busEdit.email;
            busUpdate.phone = busEdit.phone;
            busUpdate.website = busEdit.website;
            busUpdate.description = busEdit.description;
            // Copied even when 0, unlike the create binding.
            busUpdate.featuredIndex = busEdit.selectedIndex;
            busUpdate.capacity = busEdit.capacity;
            busUpdate.price = busEdit.price;
            busUpdate.flexLocation = busEdit.flexLocation;
            return busUpdate;
        }
        /// <summary>
        /// Converts a business model to its corresponding edit view model.
        /// </summary>
        /// <param name="bus">The business model to be converted.</param>
        /// <returns>The converted edit business view model.</returns>
        public EditBusiness BindEditBusinessModel(Business bus)
        {
            EditBusiness busViewModel = new EditBusiness();
            if (bus.name != null) busViewModel.name = bus.name;
            if (bus.email != null) busViewModel.email = bus.email;
            if (bus.phone != null) busViewModel.phone = bus.phone;
            if (bus.website != null) busViewModel.website = bus.website;
            if (bus.description != null) busViewModel.description = bus.description;
            // A null or empty logo becomes "", so the view gets a string rather than null.
            busViewModel.busLogo = String.IsNullOrEmpty(bus.logo) ? "" : bus.logo;
            try
            {
                busViewModel.address = bus.address;
                busViewModel.capacity = bus.capacity;
                busViewModel.price = bus.price;
                busViewModel.flexLocation = bus.flexLocation;
            }
            catch (Exception) { }
            if (bus.images != null)
            {
                string[] result = bus.images.Split('|');
                // Stored image lists always end with a '|', so splitting leaves an empty last
                // element, which is dropped here. For example, "a.jpg|b.jpg|" becomes ["a.jpg",
                // "b.jpg"].
                Array.Resize(ref result, result.Length - 1);
                busViewModel.images = result;
            }
            busViewModel.selectedIndex = bus.featuredIndex;
            return busViewModel;
        }
        /// <summary>
        /// Adds new policy data to the given policy, or creates a new policy if no policy was given.
        /// </summary>
        /// <typeparam name="T"> A view model of the business model. </typeparam>
        /// <param name="data"> The policy view model to bind from.</param>
        /// <param name="policy"> A policy which data is to be updated.</param>
        /// <returns>The updated policy, or a newly created policy if no policy returned from the optional parameter.</returns>
        public Policy BindPolicy<T>(T data, Policy policy =null ) where T: CreateBusiness
        {
            // With no policy passed in, a new one is created and filled.
            if (policy == null) { policy = new Policy(); }
            policy.cancel = data.cancel;
            policy.refund = data.refund;
            policy.standardRefund = data.refundAmount;
            policy.daysToCancel = data.daysToCancel;
            policy.extraDetails = data.extraDetails;
            return policy;
        }
        /// <summary>
        /// Converts a business policy model into the editable business view model.
        /// </summary>
        /// <typeparam name="T">The edit business view model</typeparam>
        /// <param name="edit">The edit view model.</param>
        /// <param name="policy">A policy which data is to be updated</param>
        /// <returns>The updated business view model.</returns>
        public EditBusiness BindPolicyToModel<T>(T edit, Policy policy) where T: EditBusiness
        {
            edit.cancel = policy.cancel;
            edit.refund = policy.refund;
            edit.refundAmount = policy.standardRefund;
            edit.daysToCancel = policy.daysToCancel;
            edit.extraDetails = policy.extraDetails;
            return edit;
        }
        /// <summary>
        /// Converts the given business view model to the corresponding business draft model.
        /// </summary>
        /// <param name="bus">The business view model to be converted.</param>
        /// <returns>The business draft model coverted from the view model.</returns>
        public BusinessDraft BindBusinessDraftModel(CreateBusiness bus)
        {
            BusinessDraft busModel = new BusinessDraft();
            if (bus.name != null) busModel.name = bus.name;
            if (bus.email != null) busModel.email = bus.email;
            if (bus.phone != null) busModel.phone = bus.phone;
            if (bus.website != null) busModel.website = bus.website;
            if (bus.description != null) busModel.description = bus.description;
            busModel.amenities = bus.amenities;
            busModel.category = bus.category;
            busModel.refund = bus.refund;
            busModel.cancel = bus.cancel;
            busModel.standardRefund = bus.refundAmount;
            busModel.daysToCancel = bus.daysToCancel;
            busModel.address = bus.address;
            busModel.state = bus.state;
            busModel.capacity = bus.capacity;
            busModel.price = bus.price;
            busModel.flexLocation = bus.flexLocation;
            busModel.extraDetails = bus.extraDetails;
            return busModel;
        }
        /// <summary>
        /// Converts the given business draft model to the respective edit business view model.
        /// </summary>
        /// <param name="draft">The business draft model to be converted.</param>
        /// <returns>The edit view model conversion of the given business draft model.</returns>
        public EditBusiness BindEditBusinessDraft(BusinessDraft draft)
        {
            EditBusiness busModel = new EditBusiness();
            try
            {
                busModel.id = draft.ID;
                busModel.name = draft.name;
                busModel.address = draft.address;
                if (draft.email != null) busModel.email = draft.email;
                if (draft.phone != null) busModel.phone = draft.phone;
                if (draft.website != null) busModel.website = draft.website;
                if (draft.description != null) busModel.description = draft.description;
                busModel.amenities = draft.amenities;
                busModel.category = draft.category;
                busModel.refund = draft.refund;
                busModel.cancel = draft.cancel;
                busModel.refundAmount = draft.standardRefund;
                busModel.daysToCancel = draft.daysToCancel;
                busModel.state = draft.state;
                busModel.capacity = draft.capacity;
                busModel.price = draft.price;
                busModel.flexLocation = draft.flexLocation;
                busModel.extraDetails = draft.extraDetails;
            }
            catch (Exception ) { }
            return busModel;
        }
        /// <summary>
        /// Updates the given business draft model from the given edit business view model.
        /// </summary>
        /// <param name="draft">The edit business view model.</param>
        /// <param name="edit">The already existing business draft to be updated.</param>
        /// <returns>The updated business draft.</returns>
        public BusinessDraft BindEditDraftToModel(EditBusiness draft, BusinessDraft edit )
        {
            edit.name = draft.name;
            edit.address = draft.address;
            // Null email, phone, website or description keep the draft's current values. Name and
            // address are always overwritten.
            if (draft.email != null) edit.email = draft.email;
            if (draft.phone != null) edit.phone = draft.phone;
            if (draft.website != null) edit.website = draft.website;
            if (draft.description != null) edit.description = draft.description;
            edit.amenities = draft.amenities;
            edit.category = draft.category;
            edit.refund = draft.refund;
            edit.cancel = draft.cancel;
            edit.standardRefund = draft.refundAmount;
            edit.daysToCancel = draft.daysToCancel;
            edit.state = draft.state;
            edit.capacity = draft.capacity;
            edit.price = draft.price;
            edit.flexLocation = draft.flexLocation;
            edit.extraDetails = draft.extraDetails;
            return edit;
        }
        /// <summary>
        /// Converts the given amenity string into the given amenity model, or creates a new model and converts if no model was given.
        /// </summary>
        /// <param name="cat">The category of the business of the amenity represents.</param>
        /// <param name="amenities">The given amenities string.</param>
        /// <param name="am">An optional amenity model to add the amenities.</param>
        /// <returns>The amenity with the updated amenities, or the newly created amenity if model not given.</returns>
        public Amenities BindAmenities(Category cat, string amenities, Amenities am = null)
        {
            if (amenities == null || amenities.Length < 1) amenities = ""; 
            if(am ==null) am = new Amenities();
            // A given row starts cleared, so amenities left out of the string are taken away.
            else foreach (var property in am.GetType().GetProperties())
                if (property.PropertyType == typeof(bool)) property.SetValue(am, false);
            string[] split = amenities.Split('|');
            // The amenity string ends with '|', so the empty last piece is dropped. A null or
            // empty input splits to a single empty element and resizes to an empty array, so no
            // amenity is set.
            Array.Resize(ref split, split.Length - 1);
            am.SetAmenities(split);
            return am;
        }
        /// <summary>
        /// Converts the given list of amenities into an amenity string.
        /// </summary>
        /// <param name="am">Am amenity model with a list of all amenities.</param>
        /// <returns>A string representation of the amenities</returns>
        public string BindAmenitiesToModel(Amenities am)
        {
            string res = "";
            Type t = am.GetType();
            PropertyInfo[] properties = t.GetProperties();
            foreach (var property in properties)
            {
                var value = property.GetValue(am, null);
                // Object.Equals with a boxed true matches only bool properties that are set, so ID
                // and other non-bool properties never appear. Each name is followed by '|', which
                // is the format BindAmenities and FilterString expect.
                if (Object.Equals(value, true)) { res = res + property.Name + "|"; }
            }
            return res;
        }
        /// <summary>
        /// Converts a date object into its string representation.
        /// </summary>
        /// <param name="date">The date to be converted.</param>
        /// <returns>A string representation of the date.</returns>
        public static string GetDateString(DateTime date)
        {
            // Uses the current culture's format and keeps the text before the first space, which
            // is the date part only when that culture puts a space between date and time.
            string[] result = date.Date.ToString().Split(' ');
            return result[0];
        }
        /// <summary>
        /// Converts a list of image files to its string representation.
        /// </summary>
        /// <param name="files">List of image files to be converted.</param>
        /// <returns>Returns the string representation of the image list.</returns>
        public async Task<string> HandleSaveImageAsync(List<IFormFile> files)
        {
            String images = "";
            foreach (var f in files)
            {
                // Empty files and the form field named "logo" are left out of the gallery list.
                if (f.Length > 0 && f.Name != "logo")
                {
                    String temp = await SaveImageAsync(f);
                    // Each saved name is followed by '|', giving the trailing-delimiter format
                    // that BindEditBusinessModel strips.
                    if (temp != "") { images = images + temp + "|"; }
                }
            }
            return images;
        }
        /// <summary>
        /// Saves the given image file in the image upload folder.
        /// </summary>
        /// <param name="image">The image to be saved</param>
        /// <returns> The path string of the saved image, or empty string on error</returns>
        public async Task<string> SaveImageAsync(IFormFile image)
        {
            if (image == null) return "";
            // _environment is set only through SetEnv, which must run before this method and
            // DeleteImage.
            var path = Path.Combine(_environment.WebRootPath, "uploads/images");
            // Path.GetFileName keeps only the file name part of the client-supplied name, so the
            // file is written into the images folder itself.
            string uploadedName = Path.GetFileName(image.FileName);
            // Spaces and '|' become '_' so the stored name cannot split the '|'-delimited image
            // list.
            string name = Path.GetFileNameWithoutExtension(uploadedName).Replace(" ", "_").Replace("|", "_");
            var newFileName = Path.Combine(path, uploadedName.Replace(" ", "_").Replace("|", "_"));
            try
            {
                bool saved = false;
                int i = 1;
                String temp = name;
                name = Path.GetFileName(newFileName);
                while (saved == false)
                {
                    if (File.Exists(newFileName))
                    {
                        // On a name clash, a counter is added before the extension: if "photo.jpg"
                        // exists, the next tries are "photo1.jpg", then "photo2.jpg", and so on.
                        name = temp + i.ToString() + Path.GetExtension(uploadedName);
                        newFileName = Path.Combine(path, name);
                        i++;
                    }
                    else
                    {
                        using (var fileStream = new FileStream(newFileName, FileMode.Create))
                        {
                            await image.CopyToAsync(fileStream);
                        }
                        saved = true;
                    }
                }

                // Returns only the file name, not the full path, because that is the value placed
                // in the image list.
                return name;
            }
            catch (Exception)
            {
                // Any I/O failure yields "", which HandleSaveImageAsync skips when building the
                // list.
                return "";
            }
        }
        /// <summary>
        /// Deletes the described image file from the image uploads folder.
        /// </summary>
        /// <param name="image"> The path to the image to be deleted.</param>
        public void DeleteImage(string image)
        {
            if (!string.IsNullOrWhiteSpace(image))
            {
                string defaultImg = Path.Combine(_environment.WebRootPath, "uploads/images/default-item-media.jpg");
                var path = Path.Combine(_environment.WebRootPath, "uploads/images");
                // Only the file name part of the stored value is used, so deletion is confined to
                // the images folder.
                var fileName = Path.Combine(path, Path.GetFileName(image));
                // The shared default image is never deleted. Both paths are built with the same
                // Combine call, so they compare equal as strings.
                if (File.Exists(fileName) && defaultImg != fileName) File.Delete(fileName);
            }
        }
        /// <summary>
        /// Filters the given IQuerable of businesses based on the filter criteria.
        /// </summary>
        /// <param name="bus">The IQueryable of businesses.</param>
        /// <param name="list">The IQuerable of business amenities</param>
        /// <param name="filter">The filter object describing the filter criteria for the business.</param>
        /// <returns>The filtered list of businesses in IQuerable.</returns>
        public static IQueryable<Business> FilterBusiness( IQueryable<Business> bus, 
            IQueryable<Amenities> list, BusinessFilter filter)
        {
            // MapCategory maps "all" and unknown keys to EventCenter. That value is used only when
            // the category is neither empty nor "all".
            Category cat = (new ControllerUtility()).MapCategory(filter.category);
            if (!string.IsNullOrEmpty(filter.amenities))
            {
                string[] amenityList = FilterString(filter.amenities);
                list = (new ControllerUtility()).FilterAmenities(list, amenityList);
            }
            // Only businesses that have an Amenities row pass, even when no amenity filter is
            // given.
            bus = bus.Where(b => list.Select(l=>l.businessId).Contains(b.ID));
            if (!string.IsNullOrEmpty(filter.category) && filter.category != "all")
            {
                bus = bus.Where(b => b.category == cat);
            }
            if (!string.IsNullOrEmpty(filter.state))
            {
                // State matches case-insensitively on its string form.
                bus = bus.Where(b => b.state.ToString().ToLower() == filter.state.ToLower());
            }
            if (!string.IsNullOrEmpty(filter.keyword))
            {
                // The keyword is lowered here because BusinessKeywordSearch expects lower case.
                bus = BusinessKeywordSearch(bus, filter.keyword.ToLower());
            }
            // A price bound of 0 means no limit on that side.
            if (filter.maxPrice != 0)
            {
                bus = bus.Where(b => b.price <= filter.maxPrice);
            }
            if (filter.minPrice != 0)
            {
                bus = bus.Where(b => b.price >= filter.minPrice);
            }
            // Capacity is compared only for event centers and catering. Other categories ignore
            // filter.capacity.
            if (filter.category == "eventcenter" || filter.category == "catering")
            {
                bus = bus.Where(b => b.capacity >= filter.capacity);
            }
            // Event centers are never filtered by flexible location.
            if (filter.travel && filter.category != "eventcenter")
            {
                bus = bus.Where(b => b.flexLocation);
            }
            return bus;
        }
        /// <summary>
        /// Filters the given list of amenities based on the filter criteria.
        /// </summary>
        /// <param name="list">The IQuerable of amenities.</param>
        /// <param name="clause">The criteria for the filter</param>
        /// <returns>An List of amenities in IQuerable.</returns>
        public IQueryable<Amenities> FilterAmenities(IQueryable<Amenities> list, string[] clause)
        {
            List<Amenities> tempList = new List<Amenities>();
            PropertyInfo[] property = typeof(Amenities).GetProperties();
            // Enumerating the query loads every amenity row into memory, because the reflection
            // check cannot be translated to a database query.
            foreach (Amenities am in list)
            {
                bool found = true;
                foreach (var p in property)
                {
                    if (clause.Contains(p.Name))
                    {
                        // Every amenity named in the clause must be true on the row, so the match
                        // is AND, not OR. Clause names that match no property are ignored, and a
                        // name that matches a non-bool property always excludes the row.
                        if (p.GetValue(am, null).Equals(true) == false) found = false;
                    }
                }
                if (found) tempList.Add(am);
            }
            // Filters the original query by the matched IDs so the caller still gets an IQueryable
            // it can compose further.
            return list.Where(a => tempList.Select(t => t.ID).Contains(a.ID));
        }
        /// <summary>
        /// An IQueryable union of multiple Amenity IQueryables.
        /// </summary>
        /// <param name="temp"> The IQueryables of amenities</param>
        /// <returns>An IQueryable of amenities </returns>
        public IQueryable<Amenities> AmenitiesUnion(IQueryable<Amenities>[] temp)
        {
            IQueryable<Amenities> result = null;
            for (int i = 0; i < temp.Length; i++)
            {
                if (temp[i] != null)
                {
                    // Null entries are skipped. If every entry is null or the array is empty, the
                    // result is null.
                    if (result == null)
                    {
                        result = temp[i];
                    }
                    else
                    {
                        result = result.Union(temp[i]);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Converts the given string into an array string using the delimeters '|'
        /// </summary>
        /// <param name="str"> The string containing the data</param>
        /// <returns> An array of data extracted from the string</returns>
        public static string[] FilterString(string str)
        {
            string[] split = str.Split('|');
            // Expects the trailing '|' format used throughout this class: "x|y|" gives ["x", "y"]
            // and "" gives an empty array. A string with no trailing '|' loses its last real item.
            Array.Resize(ref split, split.Length - 1);
            return split;
        }
        /// <summary>
        /// Converts the string representation of a category into its enumeral representation.
        /// </summary>
        /// <param name="cat">The string category to be mapped.</param>
        /// <returns> The enumeral category mapped from the string.</returns>
        public Category MapCategory(string cat)
        {
            Category res;
            switch (cat)
            {
                case "eventcenter": res = Category.EventCenter;
                    break;
                case "entertainment": res = Category.Entertainment;
                    break;
                case "catering": res = Category.Catering;
                    break;
                case "decoration": res = Category.Decoration;
                    break;
                default:
                    res = Category.EventCenter;
                    break;
            }
            return res;
        }
        /// <summary>
        /// Creates and updates the given booking draft using the given booking view model.
        /// </summary>
        /// <param name="form">The form used to bing the booking form.</param>
        /// <param name="booking">The booking draft to be updated with form form data.</param>
        /// <returns>The updated booking draft.</returns>
        public BookingDraft BindBookingDraft(BookingForm form, BookingDraft booking)
        {
            if (booking == null) booking = new BookingDraft();
            booking.eventType = form.eventType;
            // An empty name or email keeps the draft's existing value, while phone, address and
            // the other fields are always overwritten.
            if (!string.IsNullOrEmpty(form.name)) booking.name = form.name;
            if (!string.IsNullOrEmpty(form.email)) booking.email = form.email;
            booking.phone = form.phone;
            booking.address = form.address;
            booking.capacity = form.capacity;
            booking.price = form.bookingprice;
            // The end date and duration are taken only when a start date was given, so a lone end
            // date is ignored.
            if(form.eventStart != default(DateTime))
            {
                booking.eventStart = form.eventStart;
                if (form.eventEnd != default(DateTime))
                {
                    booking.eventEnd = form.eventEnd;
                    // TimeSpan.Days counts only whole days: an event lasting 36 hours gives 1. An
                    // end before the start gives a negative value.
                    booking.duration = (form.eventEnd - form.eventStart).Days;
                }
            }
            return booking;
        }
        /// <summary>
        /// Gets booking review from the list of a given reviews.
        /// </summary>
        /// <param name="review">List of bookings to be extracted.</param>
        /// <returns>A list of booking reviews</returns>
        public List<DisplayReview> GetReviews(List<Review> review)
        {
            List<DisplayReview> res = new List<DisplayReview>();
            foreach(var r in review)
            {
                DisplayReview temp = new DisplayReview();
                temp.BindCommentToDisplay(r);
                res.Add(temp);
            }
            return res;
        }
        /// <summary>
        /// Searches the list of businesses for the given keyword.
        /// <para>The search checks the name, email, phone number and state of the businesses.</para>
        /// </summary>
        /// <param name="business">The IQueryable of businesses.</param>
        /// <param name="keyword"> The keyword to search for, it is assumed to be in lower case</param>
        /// <returns> An IQueryable of businesses with matching names.</returns>
        public static IQueryable<Business> BusinessKeywordSearch(IQueryable<Business> business, string keyword)
        {
            IQueryable<Business>[] queries = new IQueryable<Business>[4];
            for (int i = 0; i < queries.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // A business matches if the keyword appears in any of name, email, phone
                        // or state. The four queries are combined by Union below.
                        queries[i] = business.Where(b => b.name.ToLower().Contains(keyword));
                        break;
                    case 1:
                        queries[i] = business.Where(b => b.email.ToLower().Contains(keyword));
                        break;
                    case 2:
                        queries[i] = business.Where(b => b.phone.ToString().Contains(keyword));
                        break;
                    case 3:
                        queries[i] = business.Where(b => b.state.ToString().ToLower().Contains(keyword));
                        break;
                }
            }
            // The first non-null query seeds the union, so a single query is returned as it is.
            IQueryable<Business> temp = null;
            for (int i = 0; i < queries.Length; i++)
            {
                if (queries[i] != null)
                {
                    if (temp == null)
                    {
                        temp = queries[i];
                    }
                    else
                    {
                        temp = temp.Union(queries[i]);
                    }
                }
            }
            return temp;
        }
        /// <summary>
        /// Searches the list of bookings for the given keyword.
        /// <para>The search checks the name, email and phone number of the bookings.</para>
        /// </summary>
        /// <param name="booking">The IQueryable of bookings.</param>
        /// <param name="keyword">The keyword to search for, it is assumed to be in lower case</param>
        /// <returns> An IQueryable of bookings with matching names.</returns>
        public static IQueryable<Booking> BookingKeywordSearch(IQueryable<Booking> booking, string keyword)
        {
            IQueryable<Booking>[] queries = new IQueryable<Booking>[3];
            for (int i = 0; i < queries.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // A booking matches if the keyword appears in its name, email or phone.
                        queries[i] = booking.Where(b => b.name.ToLower().Contains(keyword));
                        break;
                    case 1:
                        queries[i] = booking.Where(b => b.email.ToLower().Contains(keyword));
                        break;
                    case 2:
                        queries[i] = booking.Where(b => b.phone.ToString().Contains(keyword));
                        break;
                }
            }
            IQueryable<Booking> temp = null;
            for (int i = 0; i < queries.Length; i++)
            {
                if (queries[i] != null)
                {
                    if (temp == null)
                    {
                        temp = queries[i];
                    }
                    else
                    {
                        temp = temp.Union(queries[i]);
                    }
                }
            }
            return temp;
        }
        /// <summary>
        /// Sends an email to the specified email address.
        /// </summary>
        /// <param name="fromEmail">The email address of the sender.</param>
        /// <param name="fromName">The name of the sender.</param>
        /// <param name="toEmail">The email of the receiver.</param>
        /// <param name="toName">The name of the receiver.</param>
        /// <param name="subject">The subject of the email.</param>
        /// <param name="textContent">The text content of the email</param>
        /// <param name="htmlContent">The html content of the email</param>
        /// <param name="id"> An optional param of an id to validate</param>
        /// <returns></returns>
        public static async Task SendEmailAsync(string fromEmail, string fromName, string toEmail, string toName, string subject, string textContent, string htmlContent, int? id= null)
        {
            // The SendGrid API key and host come from the "TestKey" and "SendGridHost" environment
            // variables.
            var apiKey = System.Environment.GetEnvironmentVariable("TestKey");
            var client = new SendGridClient(apiKey, System.Environment.GetEnvironmentVariable("SendGridHost"));
            var from = new EmailAddress(fromEmail, fromName);
            var to = new EmailAddress(toEmail, toName);
            var msg = MailHelper.CreateSingleEmail(from, to, subject, textContent, htmlContent);
            await client.SendEmailAsync(msg);
        }
        /// <summary>
        /// Sends an email based on the given message content.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <returns></returns>
        public static async Task SendEmailAsync(Message message)
        {
            var apiKey = System.Environment.GetEnvironmentVariable("TestKey");
            var client = new SendGridClient(apiKey, System.Environment.GetEnvironmentVariable("SendGridHost"));
            var from = new EmailAddress("noreply@mailer.example");
            var to = new EmailAddress(message.Destination);
            // The plain-text part is empty, so only the HTML body carries content.
            var msg = MailHelper.CreateSingleEmail(from, to, message.Subject, "", message.Body);
            await client.SendEmailAsync(msg);
        }
        /// <summary>
        /// Parses or converts a specified string into a list.
        /// </summary>
        /// <param name="str">The string to convert.</param>
        /// <returns>A List object converted from the given string.</returns>
        public static Task<List<string>> ParseItemListString(string str)
        {
            // Runs on the thread pool. The input must use the trailing '|' format that
            // FilterString expects.
            return Task.Run(() =>
            {
                string[] items = FilterString(str);
                return items.ToList();
            });
        }
        /// <summary>
        /// Filters the given bookings based on the requested filter criteria.
        /// </summary>
        /// <param name="filter">The filter describing the criterias.</param>
        /// <param name="business">The businesses of the venture user.</param>
        /// <param name="booking">The list of bookings to search in.</param>
        /// <returns> A list of bookings that matches the request filters.</returns>
        public static IQueryable<Booking> FilterBooking(BookingFilter filter,
            IQueryable<Business> business, IQueryable<Booking> booking)
        {
            if (!string.IsNullOrEmpty(filter.keyword))
            {
                var tempBus = BusinessKeywordSearch(business, filter.keyword.ToLower());
                // Also includes bookings whose business matched the keyword, so a search by
                // business name finds that business's bookings.
                var tempBookings = booking.Where(bk => tempBus.Any(tb => tb.ID == bk.businessId));
                booking = BookingKeywordSearch(booking, filter.keyword.ToLower());
                // Count() runs a query, and the union is added only when business matches exist.
                if (tempBookings.Count() > 0) booking = booking.Union(tempBookings);
            }
            if (filter.startDate != default(DateTime))
            {
                // Both date bounds are inclusive: the event must start on or after startDate and
                // end on or before endDate. The default DateTime means no bound.
                booking = booking.Where(b => DateTime.Compare(b.eventStart,filter.startDate) >=0);
            }
            if (filter.endDate != default(DateTime))
            {
                booking = booking.Where(b => DateTime.Compare(b.eventEnd, filter.endDate) <= 0);
            }
            // A price bound of 0 means no limit, as in FilterBusiness.
            if (filter.maxPrice != 0)
            {
                booking = booking.Where(bk => bk.price <= filter.maxPrice);
            }
            if (filter.minPrice != 0)
            {
                booking = booking.Where(bk => bk.price >= filter.minPrice);
            }
            return booking;
        }
        /// <summary>
        /// Gets a responder for the given booking.
        /// <para>A responder is a response object for the offer made to the customer by the venture.</para>
        /// </summary>
        /// <param name="lb">The view model containg the booking</param>
        /// <param name="response">
        /// The list of responses in the application.
        /// <para>This is represented as an IQueryable.</para>
        /// </param>
        /// <returns></returns>
        public static ListBooking  GetLastResponder(ListBooking lb, IQueryable<ReservationResponse> response)
        {
            // A null booking is returned as it is.
            if (lb == null) return lb;
            try
            {
                // Takes the most recent response by creation time. When there is none, s is null,
                // the access throws, and the catch leaves lb.responder unchanged.
                var s = (response.Where(r => r.bookingId == lb.id).OrderByDescending(resp => resp.created).FirstOrDefault());
                lb.responder = (LastResponder)s.responder;
            }
            catch (Exception ) { }
            return lb;
        }

        #region validators

        //All valid image formats
        private string[] validImage = { "image/gif", "image/jpeg", "image/pjpeg", "image/png" };

        #endregion
    }
}
