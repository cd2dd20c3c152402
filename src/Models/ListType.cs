/*
 * Distinguishes two kinds of list, service and image, valued zero and one.
 */
namespace JalsaVel.Models
{
    public enum ListType{
        service,
        image
    }
}
