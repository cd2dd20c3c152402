/*
 * Enumerates eight kinds of event, valued zero to seven in declared order.
 */
namespace JalsaVel.Models
{
    public enum EventType
    {
        Wedding,
        Birthday,
        Dinner,
        Party,
        Meeting,
        Seminar,
        Conference,
        Funeral
    }
}
