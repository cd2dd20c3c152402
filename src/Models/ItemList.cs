/*
 * Holds a named list whose entries are packed into the items string; GetItemIdAsync pulls the
 * leading id out of each entry. Both constructors end in SetDefault, so every new list starts with
 * an empty items string and the current local time as created.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Html;
using System.ComponentModel.DataAnnotations;
using JalsaVel.UtilityScripts;
using System.Collections.Generic;
using JalsaVel.Models.ViewModels;

namespace JalsaVel.Models
{
    public class ItemList
    {
        public int ID { get; set; }
        [Display(Name = "List Name")]
        public string name { get; set; }
        public string items { get; set; }
        public bool inbuilt { get; set; }
        public string docName { get; set; }
        public ListType listType { get; set; }
        public DateTime created { get; set; }

        public ItemList()
        {
            this.SetDefault();
        }

        public ItemList(CreateList listModel)
        {
            this.name = listModel.name;
            this.listType = listModel.listType;
            this.SetDefault();
        }

        private void SetDefault()
        {
            this.items = "";
            this.created = DateTime.Now;
        }

        /// <summary>
        /// Runs FilterString on a thread-pool thread, then keeps each entry's text before its first
        /// comma, writing back into the same array; e.g. an entry "12,Hall,pic" becomes "12".
        /// </summary>
        public async Task<string[]> GetItemIdAsync()
        {
            var result = await Task.Run(() => {
                return ControllerUtility.FilterString(this.items);
            });
            for(int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].Split(',')[0];
            }
            return result;
        }
    }
}
