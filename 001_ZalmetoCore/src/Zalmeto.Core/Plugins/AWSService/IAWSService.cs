/*
 * Contract for an S3 upload helper: initialize once, then upload streams by key.
 */
using System.IO;

namespace Zalmeto.Core.Plugins.AWSService
{
    public interface IAWSService
    {
        bool IsInited { get; }
        bool Initialize(string uploadPath, string bucket, string key, string secret);
        string UploadFileToS3(MemoryStream stream, string fileName);
    }
}
