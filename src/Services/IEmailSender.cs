/*
 * Declares an asynchronous contract for sending an email with an address, subject and message.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using System.Threading.Tasks;

namespace JalsaVel.Services
{
    public interface IEmailSender
    {
        Task SendEmailAsync(string email, string subject, string message);
    }
}
