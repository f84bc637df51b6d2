/*
 * Declares SMS to many recipients, plus a single-recipient send that returns bool.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.SMSService
{
    public interface ISMSService
    {
        void SendSMS(IEnumerable<string> recipients, string body);
        bool SendMessage(string to, string message);
    }
}
