/*
 * Uploads a memory stream as one object to an S3-compatible store. Initialize builds the client
 * for the given service URL with path-style addressing, and until then UploadFileToS3 does nothing
 * and returns null. Each upload rewinds the stream and stores it under the given name, or under a
 * new 32-digit GUID when the name is empty, then returns that key; any failure is logged and gives
 * null.
 */
using System;
using System.IO;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.AWSService
{
    public class AWSService : IAWSService
    {
        private readonly ILogger _logger;
        private AmazonS3Client _client;
        private string _bucket;

        public AWSService(ILogger logger)
        {
            _logger = logger;
        }

        public bool IsInited
        {
            get { return _client != null; }
        }

        public bool Initialize(string uploadPath, string bucket, string key, string secret)
        {
            var config = new AmazonS3Config
            {
                ServiceURL = uploadPath.TrimEnd('/'),
                ForcePathStyle = true
            };
            // Null key or secret become empty strings, so the client is always created.
            _client = new AmazonS3Client(new BasicAWSCredentials(key ?? "", secret ?? ""), config);
            _bucket = bucket;
            return true;
        }

        public string UploadFileToS3(MemoryStream stream, string fileName)
        {
            if (_client == null)
                return null;
            var key = string.IsNullOrEmpty(fileName) ? Guid.NewGuid().ToString("N") : fileName;
            try
            {
                stream.Position = 0;
                var request = new PutObjectRequest
                {
                    BucketName = _bucket,
                    Key = key,
                    InputStream = stream,
                    AutoCloseStream = false
                };
                _client.PutObject(request);
                return key;
            }
            catch (Exception e)
            {
                _logger.Error("AWSService: upload of {0} failed ({1})", key, e.Message);
                return null;
            }
        }
    }
}
