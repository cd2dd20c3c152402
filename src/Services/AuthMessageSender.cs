/*
 * Implements both sender interfaces with methods that send nothing and return an already completed
 * task, so awaiting callers continue at once.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using JalsaVel.UtilityScripts;

namespace JalsaVel.Services
{
    public class AuthMessageSender : IEmailSender, ISmsSender
    {
        public Task SendEmailAsync(string email, string subject, string message)
        {
            return Task.FromResult(0);
        }

        public Task SendSmsAsync(string number, string message)
        {
            return Task.FromResult(0);
        }
    }
}
