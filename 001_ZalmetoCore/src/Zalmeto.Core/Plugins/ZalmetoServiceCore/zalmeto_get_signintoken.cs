/*
 * Holds a sign-in token with its email; newaccount is a string, not a bool.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class SigninToken
    {
        public string token { get; set; }
        public string email { get; set; }
        public string newaccount { get; set; }
    }
}
