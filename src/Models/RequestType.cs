namespace JalsaVel.Models
{
    /// <summary>
    /// The kind of request a booking is; none leaves a booking filter unrestricted.
    /// </summary>
    public enum RequestType
    {
        none
    }
}
