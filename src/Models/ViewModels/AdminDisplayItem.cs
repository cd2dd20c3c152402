/*
 * Turns one comma-separated list entry into display fields for an admin list view.
 */
using System;

namespace JalsaVel.Models.ViewModels
{
    public class AdminDisplayItem
    {
        public int id { get; set; }
        public int listId { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        public string dateAdded { get; set; }
        public string noOfDays { get; set; }

        public AdminDisplayItem()
        {

        }

        /// <summary>
        /// Expects id,name,image,date; fields fill in order until a part is missing or fails to
        /// parse, and the exception is caught and ignored, e.g. "7,Hall" sets id 7 and name Hall
        /// and leaves the rest null. noOfDays is TimeSpan text such as "3.00:00:00" for a date
        /// three days back. A null itemStr throws before the try.
        /// </summary>
        public AdminDisplayItem(string itemStr, int _listId = 0)
        {
            this.listId = _listId;
            var parts = itemStr.Split(',');
            try
            {
                this.id = int.Parse(parts[0]);
                this.name = parts[1];
                this.image = parts[2];
                this.dateAdded = parts[3];
                this.noOfDays = (DateTime.Today - DateTime.Parse(this.dateAdded)).ToString();
            }
            catch (Exception)
            {
            }
        }
    }
}
