/*
 * Contact list sources; MSN is an alias with the same value as Hotmail.
 */
namespace Zalmeto.Core.Models
{
    public enum ContactProvider
    {
        NoList,
        Hotmail,
        MSN = Hotmail,
        Yahoo,
        Google,
        Facebook,
        Desktop,
        Others,
        Multiple
    }
}
