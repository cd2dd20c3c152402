namespace JalsaVel.Models.ViewModels
{
    /// <summary>
    /// Images ('|'-separated) of one service to add to an image list.
    /// </summary>
    public class AdminAddItem
    {
        public string image { get; set; }
        public int listId { get; set; }
        public int serviceId { get; set; }
    }
}
