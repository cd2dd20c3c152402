/*
 * Identifies an item to delete by id and type, along with a user id.
 */
using Microsoft.AspNetCore.Http;

namespace JalsaVel.Models.ViewModels
{
    public class DeleteItemConfirmation
    {
        public string userId { get; set; }
        public int itemId { get; set; }
        public string itemType { get; set; }

    }
}
