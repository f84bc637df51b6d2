/*
 * Lists the sign-in choices, where Create is an alias with Signup's value.
 */
namespace Zalmeto.UI.ViewModels
{
    public enum AuthenticateMode { Signin, Signup, Facebook, Create = Signup }
}
