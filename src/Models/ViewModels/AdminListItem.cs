/*
 * Summarises an ItemList for an admin table as text: id, name, entry count and creation time.
 * created uses DateTime.ToString, so its format follows the current culture.
 */
using System;
using System.Linq;
using JalsaVel.Models;

namespace JalsaVel.Models.ViewModels
{
    public class AdminListItem
    {
        public int id { get; set; }
        public string name { get; set; }
        public string created { get; set; }
        public string itemCount { get; set; }
        public AdminListItem(ItemList l)
        {
            this.id = l.ID;
            // Counts '|'-separated entries, e.g. "a|b|c|" gives 3; an empty or null string shows
            // "Empty".
            this.itemCount = (String.IsNullOrEmpty(l.items)) ? "Empty" : l.items.Split('|', StringSplitOptions.RemoveEmptyEntries).Count().ToString();
            this.name = l.name;
            this.created = l.created.ToString();
        }
    }
}
