/*
 * Turns a ContactProvider into a display name: Google becomes "Gmail", and any other value becomes
 * its enum member name via ToString.
 */
namespace Zalmeto.Core.Models
{
    public static class ProviderName
    {
        public static string GetProviderNameFromEnum(ContactProvider provider)
        {
            switch (provider)
            {
                case ContactProvider.Google:
                    return "Gmail";

                default:
                    return provider.ToString();

            }
        }
    }
}
