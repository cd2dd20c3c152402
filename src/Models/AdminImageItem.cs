namespace JalsaVel.Models
{
    /// <summary>
    /// One image of a service, offered for an image list, and whether the list holds it already.
    /// </summary>
    public class AdminImageItem
    {
        public string image { get; set; }
        public int listId { get; set; }
        public int serviceId { get; set; }
        public bool inList { get; set; }

        public AdminImageItem(string image, string items, int listId, int serviceId)
        {
            this.image = image;
            this.listId = listId;
            this.serviceId = serviceId;
            this.inList = items.Contains("," + image + ",");
        }
    }
}
