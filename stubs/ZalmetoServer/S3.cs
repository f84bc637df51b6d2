// Stand-in for the Zalmeto web service's S3 upload target: path-style PUT/GET of objects under
// <ZalmetoUrl>s3/<bucket>/<key>, reading the AWS SDK's aws-chunked bodies.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZalmetoServer
{
    public partial class Server
    {
        private void AddS3Routes()
        {
            Add("PUT", "s3/{bucket}/{*key}", false, PutObject);
            Add("GET", "s3/{bucket}/{*key}", false, GetObject);
        }

        private Reply PutObject(Req r)
        {
            if (r.Arg("bucket") != Bucket)
                return new Reply { Status = 404, Raw = new byte[0] };
            var chunked = r.Headers["Content-Encoding"] != null && r.Headers["Content-Encoding"].Contains("aws-chunked")
                || (r.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING-", StringComparison.Ordinal);
            // Chunk signatures and trailers are skipped without being checked, whereas Amazon S3
            // rejects a chunk whose signature does not match.
            var data = chunked ? DecodeAwsChunked(r.Body) : r.Body;
            _objects[Bucket + "/" + r.Arg("key")] = data;
            using (var md5 = MD5.Create())
            {
                var hex = string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
                return new Reply { Raw = new byte[0], ETag = "\"" + hex + "\"" };
            }
        }

        private Reply GetObject(Req r)
        {
            byte[] data;
            var key = r.Arg("key");
            if (!_objects.TryGetValue(r.Arg("bucket") + "/" + key, out data))
                return new Reply { Status = 404, Raw = new byte[0] };
            // The content type is guessed from the key's extension, because the upload's
            // Content-Type header is not stored; Amazon S3 returns the type given at upload.
            var ext = Path.GetExtension(key).ToLowerInvariant();
            var type = ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif"
                : ext == ".json" ? "application/json" : "application/octet-stream";
            return new Reply { Raw = data, ContentType = type };
        }

        // "<hex size>[;chunk-signature=...]\r\n<data>\r\n" ... "0[;...]\r\n" then optional trailer lines.
        public static byte[] DecodeAwsChunked(byte[] body)
        {
            var output = new MemoryStream();
            var pos = 0;
            while (pos < body.Length)
            {
                var eol = pos;
                while (eol + 1 < body.Length && !(body[eol] == '\r' && body[eol + 1] == '\n'))
                    eol++;
                if (eol + 1 >= body.Length)
                    break;
                var header = Encoding.ASCII.GetString(body, pos, eol - pos);
                var semi = header.IndexOf(';');
                var size = Convert.ToInt32((semi < 0 ? header : header.Substring(0, semi)).Trim(), 16);
                pos = eol + 2;
                if (size == 0)
                    break;
                output.Write(body, pos, Math.Min(size, body.Length - pos));
                pos += size + 2;
            }
            return output.ToArray();
        }

        // Finds a stored object from what the client knows of it: a key, "bucket/key", "/s3/bucket/key" or a full URL.
        private string ResolveObject(string path)
        {
            var parts = (path ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                var rest = string.Join("/", parts.Skip(i));
                if (_objects.ContainsKey(rest))
                    return rest;
                if (_objects.ContainsKey(Bucket + "/" + rest))
                    return Bucket + "/" + rest;
            }
            return null;
        }
    }
}
