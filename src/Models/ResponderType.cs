namespace JalsaVel.Models
{
    /// <summary>
    /// Who wrote a ReservationResponse, as the int it stores; the values match LastResponder.
    /// </summary>
    public static class ResponderType
    {
        public const int Customer = 0;
        public const int ServiceAdmin = 1;
        public const int Admin = 2;
    }
}
