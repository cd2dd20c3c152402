/*
 * Holds the destination, subject and body of one message.
 */
namespace JalsaVel.UtilityScripts
{
    public class Message
    {
        public string Destination { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
