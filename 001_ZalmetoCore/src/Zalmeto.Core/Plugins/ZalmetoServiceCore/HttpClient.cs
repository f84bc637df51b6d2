/*
 * Sends REST requests through one MvxRestClient in two ways: fire-and-forget with failures logged,
 * or synchronously by blocking the caller on a ManualResetEvent until a callback fires. The
 * synchronous path tracks whether the network seems down and retries errors whose message contains
 * 504. The shared IsNetworkDown flag is set from the request callbacks and raises
 * NetworkStatusChanged when it flips. DownloadFile uses the same block-until-callback pattern with
 * HttpWebRequest and writes the whole body through the MvvmCross file store.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Network.Rest;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    public class HttpClient
    {
        private readonly ILogger _logger;
        public event EventHandler NetworkStatusChanged;
        /// <summary>
        /// Reads and writes lock on the instance because callbacks may set the flag from other
        /// threads. The setter raises NetworkStatusChanged only when the value actually changes,
        /// and it raises it after leaving the lock so handlers never run while the lock is held.
        /// </summary>
        public bool IsNetworkDown 
        { 
            get { 
                lock (this) {
                    return _networkdown;
                }
            }
            private set {
                bool evt=false;
                lock(this) {
                    if (_networkdown!=value) {
                        _networkdown=value;
                        evt = true;
                    }
                }
                if(evt && NetworkStatusChanged!=null)
                    NetworkStatusChanged(this,new EventArgs());
            }
        }

        private bool _networkdown=false;
        private readonly MvxRestClient client = new MvxRestClient();

        public HttpClient(ILogger logger, IMvxFileStore fileStore)
        {
            _logger = logger;
            _fileStore = fileStore;
        }

        /// <summary>
        /// Returns at once. The response body is read fully in Success, and failures are only
        /// logged by Error, so callers get neither a result nor an exception.
        /// </summary>
        public virtual void MakeRequest(MvxRestRequest request)
        {
            PrintOutRequest(request);
            client.MakeRequest(request, Success, Error);
        }

        private void Success(MvxStreamRestResponse response)
        {
            using (var stream = response.Stream)
            {
                using (var reader = new StreamReader(stream))
                {
                    var data = reader.ReadToEnd();
                    PrintOutResult(data);
                }
            }
        }

        private void Error(Exception error)
        {
            this._logger.Error("zalmeto MakeRequest failed - error({0})", error.Message);
        }

        private const int MaxRetryTime =3;
        /// <summary>
        /// Each pass issues the request and waits for one callback. Success returns the body, and a
        /// web error with no response marks the network down and returns null. An error whose
        /// message contains 504 is retried, and any other error is rethrown. Because i starts at 0
        /// and MaxRetryTime is 3, a request that keeps failing with 504 is tried four times, and
        /// the last failure is thrown.
        /// </summary>
        public virtual string MakeSyncRequest(MvxRestRequest request)
        {
            for (int i = 0;; i++)
            {
                string data = null;
                Exception ex = null;
                // Each attempt gets its own handle and its own data and ex locals, which the
                // callbacks fill before signalling.
                var waitHandler = new ManualResetEvent(false);
                client.MakeRequest(request, response =>
                {
                    this.IsNetworkDown = false;
                    using (var stream = response.Stream)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            ex=null;
                            data = reader.ReadToEnd();
                        }
                    }

                    PrintOutRequest(request);
                    PrintOutResult(data);
                    waitHandler.Set();
                }, error =>
                {
                    var message = error.Message;
                    var webError = error as System.Net.WebException;
                    if (webError != null)
                    {
                        // A WebException that carries a response means the server answered with an
                        // error status. Its body is appended to the message, and the network
                        // counts as up. No response means the host was not reached, so the network
                        // is marked down.
                        if (webError.Response != null)
                        {
                            using (var stream = webError.Response.GetResponseStream())
                            {
                                using (var reader = new StreamReader(stream))
                                {
                                    data = reader.ReadToEnd();
                                    if (data != null)
                                        message += "\r\n" + data;
                                }
                            }
                            this.IsNetworkDown=false;
                        }
                        else
                        {
                            this.IsNetworkDown=true;
                        }
                    }
                    ex = error;
                    data = null;
                    waitHandler.Set();
                });

                waitHandler.WaitOne();
                waitHandler.Dispose();
                if (ex != null)
                {
                    // The flag is shared state reflecting the latest web error. A non-web error
                    // leaves it as earlier requests set it.
                    if (IsNetworkDown)
                    {
                        return null;
                    }
                    if(!ex.Message.Contains("504") || i==MaxRetryTime)
                        throw ex;
                }
                else
                    return data;
            }
        }

        private void PrintOutResult(string data)
        {
        }

        private void PrintOutRequest(MvxRestRequest request)
        {
        }

        /// <summary>
        /// Builds a multi-line text dump of the URL, headers, content type, user agent and Accept
        /// value. For POST, it adds the string body, the form parameters or the multipart fields,
        /// depending on the concrete request type.
        /// </summary>
        private static string GetRequestString(MvxRestRequest request)
        {
            var builder = new StringBuilder();

            builder.AppendLine("[Request]");
            builder.AppendLine(string.Format("Url : {0}", request.Uri));

            builder.AppendLine("Headers: ");
            foreach (var kp in request.Headers)
            {
                builder.AppendLine(string.Format("{0} : {1}", kp.Key, kp.Value));
            }

            builder.AppendLine(string.Format("ContentType : {0}", request.ContentType));
            builder.AppendLine(string.Format("UserAgent : {0}", request.UserAgent));
            builder.AppendLine(string.Format("Accept : {0}", request.Accept));

            if (request.Verb == "POST")
            {
                builder.AppendLine("Data: ");
                if (request is MvxStringRestRequest)
                    builder.AppendLine(((MvxStringRestRequest)request).Body);
                else if (request is MvxWwwFormRestRequest<string>)
                {
                    foreach (var kp in ((MvxWwwFormRestRequest<string>)request).Parameters)
                    {
                        builder.AppendLine(string.Format("Key = {0}, Value = {1}", kp.Key, kp.Value));
                    }
                }
                else if (request is MvxMultiPartFormRestRequest)
                {
                    foreach (var kp in ((MvxMultiPartFormRestRequest)request).FieldsToSend)
                    {
                        builder.AppendLine(string.Format("Key = {0}, Value = {1}", kp.Key, kp.Value));
                    }
                    
                }
            }
            
            return builder.ToString();
        }

        private IMvxFileStore _fileStore;

        /// <summary>
        /// Blocks until the asynchronous response has been read. The body is copied into memory in
        /// chunks of 1024*100 bytes, then written to path in one call once Read returns 0. Any
        /// exception is logged and yields false.
        /// </summary>
        public bool DownloadFile(string fullPath, string path)
        {
            bool result = false;

            var waitHandler = new ManualResetEvent(false);

            var request = System.Net.WebRequest.Create(fullPath) as System.Net.HttpWebRequest;
            var asyncResult = request.BeginGetResponse(ar =>
                {
                    try{

                    var request2 = (System.Net.HttpWebRequest)ar.AsyncState;
                    System.Net.WebResponse response = request2.EndGetResponse(ar);

                    byte[] buffer = new byte[1024*100];
                    MemoryStream stream = new MemoryStream();
                    using (var responseStream = response.GetResponseStream())
                    {
                        int bytesread = 0;
                        do
                        {
                            bytesread = responseStream.Read(buffer, 0, 1024*100);
                            if (bytesread > 0)
                                stream.Write(buffer, 0, bytesread);
                            else
                                _fileStore.WriteFile(path, stream.ToArray());
                        }
                        while (bytesread > 0);
                        result = true;
                    }
                    }catch (Exception ex)
                    {
                        this._logger.Error("DownloadFile Exception : "+ex);
                        result = false;
                    }finally
                    {
                        waitHandler.Set();
                    }
            }, request);
                waitHandler.WaitOne();
                waitHandler.Dispose();
            return result;
        }
    }
}
