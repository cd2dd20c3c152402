/*
 * Enumerates four business categories, valued zero to three in declared order.
 */
namespace JalsaVel.Models
{
    public enum Category
    {
        EventCenter,
        Entertainment,
        Catering,
        Decoration
    }
}
