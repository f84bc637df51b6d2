/*
 * Auto-upload choices; FullBackup and Complete alias Automatically, Manual and NoUpload alias
 * Disable.
 */
namespace Zalmeto.Core.Plugins.Configuration
{
    public enum AutoUploadType
    {
        Prompt,
        Automatically,
        FullBackup = Automatically,
        Complete = Automatically,
        Disable,
        Manual = Disable,
        NoUpload = Disable
    }
}
