/*
 * Login kinds: Cloud aliases Zalmeto (0), and Facebook is 1.
 */
namespace Zalmeto.Core.Models
{
    public enum LoginType
    {
        Zalmeto,
        Cloud = Zalmeto,
        Facebook
    }
}
