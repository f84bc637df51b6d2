/*
 * Upload states; InProgress equals Uploading (0), so the two names compare equal.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum UploadState
    {
        Uploading,
        Finish,
        InProgress = Uploading
    }
}
