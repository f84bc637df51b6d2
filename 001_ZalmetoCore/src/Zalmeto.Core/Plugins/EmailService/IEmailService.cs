/*
 * Declares one operation that sends a subject and a body to a sequence of recipient strings.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.EmailService
{
    public interface IEmailService
    {
        void SendEmail(IEnumerable<string> recipients, string subject, string body);
    }
}
