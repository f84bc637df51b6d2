/*
 * Checks user input: an email must match a local part of dot-separated word or symbol runs, then
 * '@', then a domain ending in a label of two or more letters or four dotted numbers.
 */
using System.Text.RegularExpressions;

namespace Zalmeto.Core.Plugins.Validator
{
    public class Validator : IValidator
    {
        readonly Regex _regex = new Regex(@"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*@((([\-\w]+\.)+[a-zA-Z]{2,})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$", RegexOptions.IgnoreCase);

        public bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && _regex.Match(email).Success;
        }

        public bool IsValidPassword(string password)
        {
            // Null or empty fails, and any other string passes with six or more characters.
            return !string.IsNullOrEmpty(password) && password.Length >= 6;
        }
    }
}
