/*
 * Lists businesses previewed for adding to the list with this id; buslist starts empty rather than
 * null, so views can loop over it directly.
 */
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Models.ViewModels
{
    public class PreviewAddListItem
    {
        public int id { get; set; }
        public List<AdminListBusiness> buslist { get; set; }

        public PreviewAddListItem()
        {
            this.buslist = new List<AdminListBusiness>();
        }
    }
}
