/*
 * Declares bool checks for an email string and a password string.
 */
namespace Zalmeto.Core.Plugins.Validator
{
    public interface IValidator
    {
        bool IsValidEmail(string email);
        bool IsValidPassword(string password);
    }
}
