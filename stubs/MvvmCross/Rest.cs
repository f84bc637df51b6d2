// Stand-in for the MvvmCross 3 Network plugin (Cirrious.MvvmCross.Plugins.Network.Rest): REST requests over HttpWebRequest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Cirrious.MvvmCross.Plugins.Network.Rest
{
    public class MvxRestRequest
    {
        /// <summary>
        /// The tag argument is dropped and the request has no Tag property in this stub, unlike
        /// MvvmCross, whose request keeps the tag so it can be read back from the response.
        /// </summary>
        public MvxRestRequest(string url, string verb = "GET", string accept = "application/json", string tag = null)
            : this(new Uri(url), verb, accept)
        {
        }

        public MvxRestRequest(Uri uri, string verb = "GET", string accept = "application/json")
        {
            Uri = uri;
            Verb = verb;
            Accept = accept;
            Headers = new Dictionary<string, string>();
        }

        public Uri Uri { get; set; }
        public string Verb { get; set; }
        public string ContentType { get; set; }
        public string UserAgent { get; set; }
        public string Accept { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public CookieContainer CookieContainer { get; set; }

        public virtual bool NeedsRequestStream
        {
            get { return false; }
        }

        public virtual void ProcessRequestStream(Stream stream)
        {
        }
    }

    public abstract class MvxTextBasedRestRequest : MvxRestRequest
    {
        protected MvxTextBasedRestRequest(string url, string verb = "POST", string accept = "application/json")
            : base(url, verb, accept)
        {
        }

        protected MvxTextBasedRestRequest(Uri uri, string verb = "POST", string accept = "application/json")
            : base(uri, verb, accept)
        {
        }

        protected void WriteTextToStream(Stream stream, string text)
        {
            var bytes = new UTF8Encoding(false).GetBytes(text ?? string.Empty);
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public class MvxStringRestRequest : MvxTextBasedRestRequest
    {
        /// <summary>
        /// Here too the tag argument is dropped and not stored on the request.
        /// </summary>
        public MvxStringRestRequest(string url, string body = null, string verb = "POST", string accept = "application/json", string tag = null)
            : base(url, verb, accept)
        {
            Body = body;
            ContentType = "application/json";
        }

        public string Body { get; set; }

        public override bool NeedsRequestStream
        {
            get { return !string.IsNullOrEmpty(Body); }
        }

        public override void ProcessRequestStream(Stream stream)
        {
            WriteTextToStream(stream, Body);
        }
    }

    public class MvxWwwFormRestRequest<T> : MvxTextBasedRestRequest
    {
        public MvxWwwFormRestRequest(string url, string verb = "POST", string accept = "application/json", string tag = null)
            : base(url, verb, accept)
        {
            Init();
        }

        public MvxWwwFormRestRequest(Uri uri, string verb = "POST", string accept = "application/json", string tag = null)
            : base(uri, verb, accept)
        {
            Init();
        }

        public Dictionary<string, object> Parameters { get; set; }

        public override bool NeedsRequestStream
        {
            get { return Parameters != null && Parameters.Count > 0; }
        }

        public override void ProcessRequestStream(Stream stream)
        {
            var pairs = Parameters.Select(p => Uri.EscapeDataString(p.Key) + "="
                + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty));
            WriteTextToStream(stream, string.Join("&", pairs));
        }

        private void Init()
        {
            Parameters = new Dictionary<string, object>();
            ContentType = "application/x-www-form-urlencoded";
        }
    }

    public class MvxMultiPartFormRestRequest : MvxTextBasedRestRequest
    {
        private readonly string _boundary = "----MvxBoundary" + Guid.NewGuid().ToString("N");

        public MvxMultiPartFormRestRequest(string url, string verb = "POST", string accept = "application/json")
            : this(new Uri(url), verb, accept)
        {
        }

        public MvxMultiPartFormRestRequest(Uri uri, string verb = "POST", string accept = "application/json")
            : base(uri, verb, accept)
        {
            StreamsToSend = new List<IStreamForUpload>();
            FieldsToSend = new Dictionary<string, string>();
            ContentType = "multipart/form-data; boundary=" + _boundary;
        }

        public List<IStreamForUpload> StreamsToSend { get; set; }
        public Dictionary<string, string> FieldsToSend { get; set; }

        public override bool NeedsRequestStream
        {
            get { return true; }
        }

        public override void ProcessRequestStream(Stream stream)
        {
            foreach (var field in FieldsToSend)
            {
                WriteTextToStream(stream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", _boundary, field.Key, field.Value));
            }
            foreach (var upload in StreamsToSend)
            {
                WriteTextToStream(stream, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                    _boundary, upload.FieldName, upload.FileName, upload.ContentType));
                using (var content = upload.GetStream())
                {
                    content.CopyTo(stream);
                }
                WriteTextToStream(stream, "\r\n");
            }
            WriteTextToStream(stream, "--" + _boundary + "--\r\n");
        }

        public interface IStreamForUpload
        {
            string FieldName { get; }
            string FileName { get; }
            string ContentType { get; }
            Stream GetStream();
        }

        public class MemoryStreamForUpload : IStreamForUpload
        {
            private readonly MemoryStream _stream;

            public MemoryStreamForUpload(string fieldName, string fileName, string contentType, MemoryStream stream)
            {
                FieldName = fieldName;
                FileName = fileName;
                ContentType = contentType;
                _stream = stream;
            }

            public string FieldName { get; private set; }
            public string FileName { get; private set; }
            public string ContentType { get; private set; }

            // A fresh stream over the whole content, so a request can be sent again.
            public Stream GetStream()
            {
                return new MemoryStream(_stream.ToArray(), false);
            }
        }
    }

    /// <summary>
    /// Only the response stream is carried here, whereas the MvvmCross stream response also gives
    /// the status code, the cookies and the request's tag.
    /// </summary>
    public class MvxStreamRestResponse
    {
        public Stream Stream { get; set; }
    }

    // Sends asynchronously; success gets the open response stream (the caller disposes it). Failures, non-2xx
    // answers (a WebException carrying the response) and exceptions from successAction go to errorAction.
    public class MvxRestClient
    {
        /// <summary>
        /// Nothing is returned here, unlike MvvmCross, whose MakeRequest returns an IMvxAbortable
        /// through which a pending request can be aborted.
        /// </summary>
        public void MakeRequest(MvxRestRequest restRequest, Action<MvxStreamRestResponse> successAction, Action<Exception> errorAction)
        {
            var request = (HttpWebRequest)WebRequest.Create(restRequest.Uri);
            try
            {
                request.Method = restRequest.Verb;
                if (restRequest.Accept != null)
                {
                    request.Accept = restRequest.Accept;
                }
                if (!string.IsNullOrEmpty(restRequest.ContentType))
                {
                    request.ContentType = restRequest.ContentType;
                }
                if (restRequest.UserAgent != null)
                {
                    request.UserAgent = restRequest.UserAgent;
                }
                if (restRequest.CookieContainer != null)
                {
                    request.CookieContainer = restRequest.CookieContainer;
                }
                foreach (var header in restRequest.Headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
                if (!restRequest.NeedsRequestStream)
                {
                    if (request.Method != "GET" && request.Method != "HEAD")
                    {
                        request.ContentLength = 0;
                    }
                    GetResponse(request, successAction, errorAction);
                    return;
                }
                request.BeginGetRequestStream(result =>
                {
                    try
                    {
                        using (var stream = request.EndGetRequestStream(result))
                        {
                            restRequest.ProcessRequestStream(stream);
                        }
                        GetResponse(request, successAction, errorAction);
                    }
                    catch (Exception e)
                    {
                        errorAction(e);
                    }
                }, null);
            }
            catch (Exception e)
            {
                errorAction(e);
            }
        }

        private static void GetResponse(HttpWebRequest request, Action<MvxStreamRestResponse> successAction, Action<Exception> errorAction)
        {
            request.BeginGetResponse(result =>
            {
                try
                {
                    var response = (HttpWebResponse)request.EndGetResponse(result);
                    successAction(new MvxStreamRestResponse { Stream = response.GetResponseStream() });
                }
                catch (Exception e)
                {
                    errorAction(e);
                }
            }, null);
        }
    }
}
