/*
 * Sign-in and sign-up failure kinds, numbered 0 to 5 in declaration order.
 */
namespace Zalmeto.Core.Models
{
    public enum LoginFailType
    {
        SIGNIN_FAIL_CREDENTIAL,
        SIGNIN_FAIL_UPGRADE,
        SIGNIN_FAIL_ACCOUNT_TYPE,
        SIGNUP_FAIL_FORBID,
        SIGNIN_FAIL_OTHER,
        BadPathType
    }
}
