/*
 * Identifies an image by name on the record with this id.
 */
namespace JalsaVel.Models.ViewModels
{
    public class DeleteImage
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
