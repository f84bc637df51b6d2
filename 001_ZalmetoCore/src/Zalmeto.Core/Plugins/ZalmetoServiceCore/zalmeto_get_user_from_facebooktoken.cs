/*
 * FacebookToken nests a TokenUserToken under token_user, which carries the accounttype and
 * newaccount strings. token_user is null until assigned.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class FacebookToken
    {
        public TokenUserToken token_user { get; set; }
    }

    public class TokenUserToken
    {
        public string accounttype { get; set; }
        public string newaccount { get; set; }
    }
}
