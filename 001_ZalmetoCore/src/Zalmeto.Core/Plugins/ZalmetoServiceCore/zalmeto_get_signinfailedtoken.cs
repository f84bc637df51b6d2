/*
 * Holds a failed sign-in's type, prompt message and download link, all as strings.
 */
namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class SigninFailToken
    {
        public string fail_type { get; set; }
        public string prompt_message { get; set; }
        public string download_link { get; set; }
    }
}
