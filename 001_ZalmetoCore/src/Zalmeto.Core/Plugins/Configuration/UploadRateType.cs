/*
 * Upload rate choices; Dont aliases NoLimit (0), LimitToValue aliases LimittedTo (2).
 */
namespace Zalmeto.Core.Plugins.Configuration
{
    public enum UploadRateType
    {
        NoLimit,
        Dont = NoLimit,
        LimittedAutomatically,
        LimittedTo,
        LimitToValue = LimittedTo
    }
}
