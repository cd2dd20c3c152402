/*
 * Declares an asynchronous contract for sending a text message to a number.
 */
using System.Threading.Tasks;

namespace JalsaVel.Services
{
    public interface ISmsSender
    {
        Task SendSmsAsync(string number, string message);
    }
}
