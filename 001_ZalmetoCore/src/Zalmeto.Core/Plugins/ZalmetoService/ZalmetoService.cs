/*
 * Wraps two HTTP back ends (the server at _url and the one at _zeusUrl), plus S3 uploads, behind
 * IZalmetoService. CreateAccount, Login and LoginWithToken each start a fresh CookieContainer and
 * store the token, and every later request attaches that same _cookies container. Most calls go
 * through GetWebResponseSync, which reads the JSON reply into a Response-derived envelope and, on
 * a 403 code, logs in again with the stored token. Photo uploads first look for a duplicate by
 * content hash, then push the bytes to S3 after fetching its configuration on first use, then post
 * the metadata. Cached user details (_userId, _currentContact) and the NewAccount flag are shared
 * across calls.
 */
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Network.Rest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.AWSService;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.PhotoUtilities;
using Zalmeto.Core.Utility.Cryptography;
using Zalmeto.Core.Utility;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Utility.UnixDateTime;
using System.Text.RegularExpressions;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{


    public class ZalmetoService : IZalmetoService
    {
        /// <summary>
        /// Page size for FetchAllTrades and FetchSuggestions; FetchAllTrades keeps paging while a
        /// page comes back exactly this full.
        /// </summary>
        private const int MaxPhotosCountInAPacket = 1000;
        private readonly IMvxFileStore _fileStore;
        private readonly IPhotoUtilities _photoUtilities;
        private readonly ICryptUtility _cryptUtility;
        private readonly IConfiguration _config;
        private readonly ILogger _logger;
        private readonly IMvxMessenger _messenger;
        private readonly IAWSService _aws;

        /// <summary>
        /// Token from the last successful login; GetWebResponseSync reuses it to log in again when
        /// a reply carries code 403.
        /// </summary>
        private string _token = null;
        private readonly string _url;
        private readonly string _zeusUrl;
        private readonly string _deviceId;
        /// <summary>
        /// Session container, replaced by each login call and attached to almost every request, so
        /// requests made before any login carry null.
        /// </summary>
        private CookieContainer _cookies;
        private string _userId;
        /// <summary>
        /// Cache filled by CurrentUser; an empty Contact, whose UserId is null, means not fetched
        /// yet.
        /// </summary>
        private Contact _currentContact = new Contact();
        private string _email = "";
        private string _appId;
        private string _appVer;

        /// <summary>
        /// Publicly settable, but the NetworkStatusChanged handler is attached only to the instance
        /// made in the constructor, so a replacement client raises no notifications here.
        /// </summary>
        public HttpClient Client { get; set; }

        /// <summary>
        /// Only stores dependencies and configuration; no request is made until a login or fetch
        /// method is called.
        /// </summary>
        public ZalmetoService(IConfiguration config, IMvxFileStore store, IPhotoUtilities photo, ICryptUtility crypt, ILogger logger, IMvxMessenger messenger, IAWSService aws)
        {

            _fileStore = store;
            _photoUtilities = photo;
            _cryptUtility = crypt;
            _logger = logger;
            _messenger = messenger;
            // The two base URLs fall back to built-in values when the configuration returns null;
            // paths are appended to them by plain concatenation throughout.
            _url = config.ZalmetoServerUrl ?? "http://10.10.10.234/";
            _zeusUrl = config.ZeusServerUrl ?? "http://10.10.10.193:8080/";
            _deviceId = config.DeviceId;
            _appId = config.AppId;
            _appVer = config.AppVer;
            _config = config;
            _aws = aws;
            Client = new HttpClient(logger, store);

            // Subscribing here ties server-reachability notifications to the lifetime of this
            // service.
            Client.NetworkStatusChanged += OnNetworkStatusChanged;
            // Starts true; the login calls clear it when the reply's newaccount field is empty,
            // and three timeline/album fetches return empty collections while it is false.
            NewAccount = true;
        }

        /// <summary>
        /// Reads CanConnectServer at the moment of the event, so the message key reflects the
        /// client's current state rather than anything carried in the event arguments.
        /// </summary>
        private void OnNetworkStatusChanged(object sender, EventArgs e)
        {
            if (_messenger != null)
            {
                var message = new NotificationMessage(this,
                    NotificationTypeEnum.Info, NotificationState.None,
                    CanConnectServer ? "ServerRestored" : "ServerTimeout", "");
                _messenger.Publish(message);
            }
        }

        /// <summary>
        /// True whenever the HTTP client does not report the network as down; it makes no request
        /// of its own.
        /// </summary>
        public bool CanConnectServer { get { return !Client.IsNetworkDown; } }

        /// <summary>
        /// Returns true only when the reply parses with code 200 and acceptMarketing equals 1; a
        /// null reply, another code or unparsable JSON all give false.
        /// </summary>
        public bool IsOptIn()
        {

            var uri = _url + "/cf/user/marketing/status.json";
            var request = new MvxRestRequest(uri) { CookieContainer = _cookies };

            // Calls the client directly instead of GetWebResponseSync, so a 403 here does not
            // trigger a re-login.
            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<OptinResponse>(result);
                    if (response.code == 200)
                    {
                        return response.result.acceptMarketing == 1;
                    }
                }
                catch (JsonException e)
                {
                    _logger.Error("GetUserId to zalmeto failed - error({0})", result);
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the flag as the string "1" or "0" in a form post; true only on a parsed code 200.
        /// </summary>
        public bool UpdateAutoBackupStatus(bool isOn)
        {

            var uri = _url + "/cf/user/autobackup/update.json";
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "autobackup", isOn? "1": "0" } },
                CookieContainer = _cookies,
            };

            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<Response>(result);
                    if (response.code == 200)
                        return true;
                }
                catch (JsonException e)
                {
                    _logger.Error("[UpdateAutoBackupStatus] to zalmeto failed - error({0})", result);
                }
            }

            return false;
        }

        /// <summary>
        /// Same form-post pattern as UpdateAutoBackupStatus, sending acceptMarketing as "1" or "0";
        /// false on a null reply, a non-200 code or bad JSON.
        /// </summary>
        public bool UpdateOptIn(bool isOptin)
        {

            var uri = _url + "cf/user/marketing/update.json";
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "acceptMarketing", isOptin? "1": "0" } },
                CookieContainer = _cookies,
            };

            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<Response>(result);
                    if (response.code == 200)
                        return true;
                }
                catch (JsonException e)
                {
                    _logger.Error("UpdateOptIn to zalmeto failed - error({0})", result);
                }
            }

            return false;
        }

        /// <summary>
        /// Registers a user and, on success, keeps the returned token so later calls run in the new
        /// session. The email is lower-cased before sending.
        /// </summary>
        public LoginResult CreateAccount(string name, string email, string password, bool isOptin = false, string terminal = "PC", string planid = "free_account", string refer = "PF")
        {
            var uri = _url + ("cf/user/register.json");
            // A new cookie container is created before the request so the registration reply's
            // cookies start a clean session.
            _cookies = new CookieContainer();
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>()
            { 
                { "email", email.ToLower() },
                { "password", password },
                { "plan_id", planid },
                { "fullname", name  },
                { "terminal", terminal  },
                { "refer", refer  },
                { "acceptMarketing", isOptin? "1": "0"  },
                { "app_id", _appId  },
                { "app_ver", _appVer  }
            },
                CookieContainer = _cookies,
            };

            var result = new LoginResult();

            var content = Client.MakeSyncRequest(request);
            if (content != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<LoginResponse>(content);
                    if (response.code == 200)
                    {
                        // The token is stored escaped with Uri.EscapeUriString, and that escaped
                        // form is what GetWebResponseSync later passes to LoginWithToken.
                        _token = Uri.EscapeUriString(response.result.token);

                        result.Token = _token;
                        result.Succeed = true;
                        return result;
                    }

                    // A non-200 reply is parsed a second time with the failure shape to pull out
                    // the prompt message, download link and fail type.
                    var failResponse = JsonConvert.DeserializeObject<LoginFailResponse>(content);

                    result.Succeed = false;
                    result.Token = null;
                    // If the failure body has no result object, control falls through to the log
                    // line and the generic SIGNIN_FAIL_OTHER result below.
                    if (failResponse.result != null)
                    {
                        result.PromptMsg = failResponse.result.prompt_message;
                        result.DownloadLink = failResponse.result.download_link;
                        result.FailType = result.convertToFailType(failResponse.result.fail_type);
                        return result;
                    }
                }
                catch (JsonException e)
                {
                }
                _logger.Error("create account on zalmeto failed - error({0})", content);
            }
            // Reached on a null reply, a JSON error, or a failure body without details; the caller
            // always gets a LoginResult, never null.
            result.Succeed = false;
            result.Token = null;
            result.FailType = LoginFailType.SIGNIN_FAIL_OTHER;
            return result;
        }

        /// <summary>
        /// Shared flag; see the constructor and the three fetch methods that return empty
        /// collections while it is false.
        /// </summary>
        public bool NewAccount { get; set; }

        /// <summary>
        /// Password login. It replaces the session cookies and stores the escaped token for later
        /// re-login. A null reply or JSON error yields Succeed false with SIGNIN_FAIL_OTHER.
        /// </summary>
        public LoginResult Login(string email, string password, string appid, string appver, string terminal = "PC")
        {
            var uri = _url + ("cf/v1/user/openphoto/login.json");
            _cookies = new CookieContainer();
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "email", email.ToLower() }, { "password", password }, { "terminal", terminal }, { "app_id", appid }, { "app_ver", appver } },
                CookieContainer = _cookies,
            };

            var result = new LoginResult();

            var content = Client.MakeSyncRequest(request);

            if (content != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<LoginResponse>(content);
                    if (response.code == 200)
                    {
                        // An empty newaccount field clears NewAccount; a non-empty one leaves the
                        // flag as it was, so a later login never sets it back to true.
                        if (String.IsNullOrEmpty(response.result.newaccount)) NewAccount = false;
                        
                        _token = Uri.EscapeUriString(response.result.token);

                        result.Token = _token;
                        result.Succeed = true;
                        return result;
                    }

                    // Failure details are copied from a second parse of the same content, using
                    // the failure response shape.
                    var failResponse = JsonConvert.DeserializeObject<LoginFailResponse>(content);

                    result.Succeed = false;
                    result.PromptMsg = failResponse.result.prompt_message;
                    result.DownloadLink = failResponse.result.download_link;
                    result.FailType = result.convertToFailType(failResponse.result.fail_type);
                    return result;
                }
                catch (JsonException e)
                {
                }
                _logger.Error("login to zalmeto failed - error({0})", content);
            }
            result.Succeed = false;
            result.FailType = LoginFailType.SIGNIN_FAIL_OTHER;
            return result;
        }

        /// <summary>
        /// Returns the cached id once known; otherwise it asks the account-info endpoint. It
        /// returns null when that request fails, so callers may see null and a later call will try
        /// again.
        /// </summary>
        public string GetUserId()
        {
            // Also filled by CurrentUser, so whichever of the two runs first saves the other a
            // request.
            if (_userId != null) return _userId;
            var uri = _url + ("cf/user/accountinfo.json");

            var request = new MvxRestRequest(uri) { CookieContainer = _cookies };

            // Goes through the client directly, so this lookup is not retried after a 403.
            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<ProfileResponse>(result);
                    if (response.code == 200)
                    {
                        _userId = response.result.userid;
                    }
                }
                catch (JsonException e)
                {
                    _logger.Error("GetUserId to zalmeto failed - error({0})", result);
                }
            }

            return _userId;
        }

        /// <summary>
        /// Re-establishes a session from a saved token. GetWebResponseSync calls it on a 403, and
        /// because it uses Client.MakeSyncRequest directly it cannot recurse back into that retry
        /// loop.
        /// </summary>
        public LoginResult LoginWithToken(string token, string terminal = "PC")
        {
            // Stored before the request is sent, so _token holds the given value even if this
            // login fails.
            _token = token;
            var uri = _url + ("cf/v1/user/openphoto/login.json");
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "token", token }, { "terminal", terminal }, { "refer", "PF" }, { "app_id", _appId }, { "app_ver", _appVer } }
            };
            // A fresh container replaces _cookies; callers holding a request built earlier must
            // re-point it at the new container, as GetWebResponseSync does.
            _cookies = new CookieContainer();
            request.CookieContainer = _cookies;
            var result = new LoginResult();

            var content = Client.MakeSyncRequest(request);

            // A null reply returns at once with Succeed false and no FailType set, unlike the
            // JSON-error path, which also logs.
            if (content == null)
            {
                result.Succeed = false;
                return result;
            }

            try
            {
                var response = JsonConvert.DeserializeObject<LoginResponse>(content);
                if (response.code == 200)
                {
                    if (String.IsNullOrEmpty(response.result.newaccount)) NewAccount = false;
                    _token = token;
                    result.Token = token;
                    result.Succeed = true;
                    return result;
                }
                // Failure details come from a second parse of the content into LoginFailResponse.
                var failResponse = JsonConvert.DeserializeObject<LoginFailResponse>(content);

                result.Succeed = false;
                result.PromptMsg = failResponse.result.prompt_message;
                result.DownloadLink = failResponse.result.download_link;
                result.FailType = result.convertToFailType(failResponse.result.fail_type);
                return result;
            }
            catch (JsonException e)
            {

            }
            _logger.Error("login to zalmeto failed - error({0})", content);
            result.Succeed = false;
            return result;
        }

        /// <summary>
        /// Serializes the cluster to JSON and posts it under this device's id; the reply is fetched
        /// through the retry path but not inspected, so the caller learns nothing of success.
        /// </summary>
        public void UploadClusterMetadata(Cluster cluster)
        {
            var ser = new JsonSerializer();
            // Dates in the cluster are written through UnixDateTimeConverter, and null members are
            // omitted from the body.
            ser.Converters.Add(new UnixDateTimeConverter());
            ser.NullValueHandling = NullValueHandling.Ignore;
            StringBuilder serializedString = new StringBuilder();
            using (var jsonWriter = new JsonTextWriter(new StringWriter(serializedString)))
            {
                ser.Serialize(jsonWriter, cluster);
            }

            var requestBody = serializedString.ToString();

            // The path key is _deviceId, whereas DeleteClusterMetadata uses cluster.Id in the same
            // path segment.
            var uri = string.Format("{0}cluster/{1}", _zeusUrl, _deviceId);
            var request = new MvxStringRestRequest(uri, null, "POST", "application/json", null)
            {
                Body = requestBody,
                CookieContainer = _cookies,
            };
            request.ContentType = "application/json";
            var response = GetWebResponseSync<Response>(request);
        }

        public bool ReportTrade(Trade trade)
        {
            return false;
        }

        /// <summary>
        /// Posts a share of photos to contacts and returns the server's share result, or null on a
        /// missing reply or any code other than 200.
        /// </summary>
        public ZalmetoShares StartShare(Share share, bool istrade, bool isRecommand = false, string clusterId = null, string serverId = null)
        {
            var sb = new StringBuilder();
            // Emails are gathered with a leading comma that Substring(1) strips: invitees a@x and
            // b@y give ",a@x,b@y", which becomes "a@x,b@y". Invitees must hold at least one entry,
            // since Substring(1) of an empty string throws.
            foreach (var invitee in share.Invitees)
            {
                sb.Append("," + invitee.Email);
            }
            var contacts = sb.ToString().Substring(1);
            sb.Clear();
            foreach (var photo in share.Photos)
            {
                sb.Append("," + photo.ZalmetoId);
            }
            // Photos are guarded: with no photos the pids value is an empty string instead of a
            // Substring call.
            var photos = share.Photos.Count > 0 ? sb.ToString().Substring(1) : "";

            var attributes = new
            {
                recipients = contacts,
                pids = photos,
                refer = "PF"
            };

            sb.Clear();
            var js = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore };
            using (var jsonWriter = new JsonTextWriter(new StringWriter(sb)))
            {
                js.Serialize(jsonWriter, attributes);
            }

            // isRecommand takes priority and uses serverId; otherwise a non-empty clusterId
            // selects the trade-by-event path with clusterId then serverId; with neither, the
            // plain share endpoint is used.
            var uri = isRecommand ? _zeusUrl + "share/photos/recommendation/" + serverId :
                !String.IsNullOrEmpty(clusterId) ? _zeusUrl + "share/photos/trade/event_by_time/" + clusterId + "/" + serverId : _zeusUrl + "share/photos";
            var request = new MvxStringRestRequest(uri, null, "POST", "application/json", null)
            {
                Body = sb.ToString(),
                CookieContainer = _cookies,
                ContentType = "application/json"
            };

            var response = GetWebResponseSync<SharePhotosResponse>(request);
            return response != null && response.code == 200 ? response.result : null;
        }

        /// <summary>
        /// The path is keyed by GetUserId(), which may itself issue a request, and by a null id if
        /// that lookup fails.
        /// </summary>
        public ICollection<ZalmetoTrade> FetchAllMatches()
        {
            var uri = string.Format("{0}clusters/{1}", _zeusUrl, GetUserId());
            return FetchAllMatchesCommonCall(uri);
        }

        /// <summary>
        /// Matches for this device; unlike FetchAllMatches, any exception is swallowed into an
        /// empty list.
        /// </summary>
        public ICollection<ZalmetoTrade> FetchAllMachineMatches()
        {
            var uri = string.Format("{0}match/{1}", _zeusUrl, _deviceId);
            try
            {
                return FetchAllMatchesCommonCall(uri);
            }
            catch (Exception e)
            {
                return new List<ZalmetoTrade>();
            }
        }

        /// <summary>
        /// Shared by both match fetches; returns the clusters list only for a non-null reply with
        /// code 200 and a result, else an empty list.
        /// </summary>
        private ICollection<ZalmetoTrade> FetchAllMatchesCommonCall(string url)
        {
            var request = new MvxStringRestRequest(url, null, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<QueryMatchesResponse>(request);
            if (response != null && response.code == 200 && response.result != null)
                return response.result.clusters;
            return new List<ZalmetoTrade>();
        }

        /// <summary>
        /// Form-posts a reminder to one contact with a message, a cover image address and a count;
        /// true only on code 200.
        /// </summary>
        public bool SendReminderEmail(Contact contact, string message, string sampleThumbnail, int count)
        {
            var uri = _url + ("photofinder/share/reminderTradeEmail.json");
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "receiver", contact.Email }, { "message", message },
                    { "cover_url", sampleThumbnail }, {"number", count }, { "receiver_fullname", contact.Name } },
                CookieContainer = _cookies,
            };
            var response = GetWebResponseSync<Response>(request);
            if (response != null && response.code == 200)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds, without sending, a URL that logs in with the token and then jumps to dst; an
        /// empty or null dst becomes "/".
        /// </summary>
        public string GetLongJumpUrl(string token, string dst = null)
        {
            if (String.IsNullOrEmpty(dst))
                dst = "/";
            return _url + String.Format("cf/user/openphoto/loginandjump.json?token={0}&refer={1}&app_id={2}&app_ver={3}&r={4}", token, "PF", _appId, _appVer, dst);
        }

        public string GetBaseUrl()
        {
            return _url;
        }

        /// <summary>
        /// Asks the server for a display path of the given size and joins it to the base URL; null
        /// on failure.
        /// </summary>
        public string GetPhotoDisplayUrl(string id, int width, int height)
        {
            var uri = string.Format("{0}photo/{1}/url/{2}x{3}.json", _url, id, width, height);
            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<GetPhotoDisplayUrlResponse>(request);
            if (response != null && response.code == 200)
            {
                // Trailing '/' characters are trimmed from the base URL before the returned path
                // is appended.
                return _url.TrimEnd('/') + response.result;
            }
            return null;
        }



        /// <summary>
        /// One unpaged request for an album's photos; used by FetchAllAlbumsWithPreviews to fill
        /// the preview items.
        /// </summary>
        private ICollection<ZalmetoPhoto> FetchPhotosByAlbum(string albumid)
        {
            var uri = string.Format("{0}photos/album-{1}/list.json", _url, albumid);
            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchPhotoListResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return new List<ZalmetoPhoto>();
        }

        /// <summary>
        /// Lists photos, optionally for one album, in a single request of up to 1000 items with
        /// 100x100CR thumbnail sizes requested; an empty list comes back on failure.
        /// </summary>
        public ICollection<ZalmetoPhoto> FetchPhotos(string albumId = null)
        {
            _logger.Debug("ZalmetoService: Fetching photos for albumId:  " + albumId + " photos ");
            string album = string.Empty;
            // A whitespace-only or null id means no album filter; otherwise "album=<id>&" is
            // placed before the fixed query parameters.
            if (!string.IsNullOrWhiteSpace(albumId))
            {
                album = "album=" + albumId + "&";
            }

            var uri = _url + ("photos/list.json?" + album + "pageSize=1000&returnSizes=100x100CR");

            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchPhotoListResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return new List<ZalmetoPhoto>();

        }


        /// <summary>
        /// Returns ids and dates of photos taken within the range, with dates sent as yyyyMMdd. It
        /// returns an empty collection without any request while NewAccount is false.
        /// </summary>
        public ICollection<zalmetoPhotoIdWithDate> FetchPhotosIdInPeriod(DateTime? start = null, DateTime? end = null)
        {
            if (!NewAccount) return new System.Collections.ObjectModel.Collection<zalmetoPhotoIdWithDate>();
            string uri = _zeusUrl + "photos?";
            if (start.HasValue)
                uri = uri + "takenAfter=" + start.Value.ToString("yyyyMMdd");
            if (end.HasValue)
                uri = uri + "&takenBefore=" + end.Value.ToString("yyyyMMdd");
            var request = new MvxStringRestRequest(uri, null, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchPhotosInPeriod>(request);
            if (response != null && response.code == 200)
            {
                return response.result.photos;
            }
            return new System.Collections.ObjectModel.Collection<zalmetoPhotoIdWithDate>();

        }
        /// <summary>
        /// Fetches one photo's details by server id; null on a missing reply or any code other than
        /// 200.
        /// </summary>
        public ZalmetoPhoto FetchPhotoById(string id)
        {
            var request = new MvxWwwFormRestRequest<string>(_url + "photo/" + id + "/view.json", "GET", "application/json", null)
            {
                CookieContainer = _cookies,
            };
            var response = GetWebResponseSync<FetchPhotoResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return null;
        }



        /// <summary>
        /// Delegates to UploadPhotoServer, so the same duplicate check and S3 upload apply.
        /// </summary>
        public string UploadPhoto(Photo photo)
        {
            return UploadPhotoServer(photo);
        }

        /// <summary>
        /// Uploads the photo bytes to S3, resized when possible, and returns the stored path, or
        /// string.Empty if S3 cannot be initialized or the upload returns null.
        /// </summary>
        private string UploadPhotoToAws(byte[] contents, Photo photo)
        {
            if (InitializeAws())
            {
                using (var photoStream = new MemoryStream(contents))
                {
                    MemoryStream reSized = new MemoryStream();
                    try
                    {
                        // Resize writes into reSized; on success the original stream is disposed
                        // early, and on failure the original bytes are sent unchanged.
                        if (_photoUtilities.Resize(photoStream, reSized))
                        {
                            photoStream.Dispose();
                        }
                        else
                        {
                            reSized = photoStream;
                        }

                        // A photo without a PId gets a new GUID in its 32-character form with the
                        // dashes removed; the object is changed in place, so the caller sees the
                        // new id.
                        if (String.IsNullOrEmpty(photo.PId))
                            photo.PId = Guid.NewGuid().ToString().Replace("-", "");
                        // The S3 key is the PId plus the extension of the local file, so a ".jpg"
                        // file is stored under "<pid>.jpg".
                        var pathInAws = _aws.UploadFileToS3(reSized, photo.PId + System.IO.Path.GetExtension(photo.FullPath));
                        if (pathInAws != null)
                        {
                            return pathInAws;
                        }
                    }
                    finally
                    {
                        reSized.Dispose();
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Reads the local file and asks the server whether a photo with the same content hash
        /// exists. A file that cannot be read throws FileNotFoundException.
        /// </summary>
        private bool IsPhotoExist(Photo photo)
        {
            byte[] contents;
            if (!_fileStore.TryReadBinaryFile(photo.FullPath, out contents))
                throw new System.IO.FileNotFoundException();

            var uri = _zeusUrl + "photo?hashOriginal=" + _cryptUtility.ComputeSha1String(contents);
            var request = new MvxStringRestRequest(uri, null, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<PhotoVerifyResponse>(request);
            if (response != null && response.code == 200)
            {
                // Both pid and pathBase must be non-empty; a match then marks the photo uploaded
                // in place and sets ZalmetoId to the server pid, which is what UploadPhotoServer
                // returns.
                if (!String.IsNullOrEmpty(response.result.pid) && !String.IsNullOrEmpty(response.result.pathBase))
                {
                    photo.PId = response.result.pid;
                    photo.IsUploadedToS3 = true;
                    photo.AwsFileName = response.result.pathBase;
                    photo.ZalmetoId = photo.PId;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uploads a photo end to end and returns its server id, or null if the S3 step or the
        /// metadata post fails. Order: duplicate check, S3 upload unless already done, then
        /// metadata post.
        /// </summary>
        public string UploadPhotoServer(Photo photo)
        {
            // A duplicate found by hash short-circuits the whole upload and returns the existing
            // id.
            if (IsPhotoExist(photo))
                return photo.ZalmetoId;

            // The file is read a second time here to hash it for the metadata and to feed the S3
            // upload.
            byte[] contents;
            if (!_fileStore.TryReadBinaryFile(photo.FullPath, out contents))
                throw new System.IO.FileNotFoundException();

            // Photos already flagged as uploaded to S3 skip the upload and reuse their AwsFileName
            // as currentPath.
            if (!photo.IsUploadedToS3)
            {
                var pathInAws = UploadPhotoToAws(contents, photo);

                if (!String.IsNullOrEmpty(pathInAws))
                {
                    photo.AwsFileName = pathInAws;
                    photo.IsUploadedToS3 = true;
                }
                else
                {
                    _logger.Error("[UploadPhotoServer]  Upload to Aws failed - File :{0} ", photo.FullPath);
                    return null;
                }
            }

            // Width and height are read from the _photoUtilities object rather than from the
            // photo, so they are whatever that object currently holds.
            var width = _photoUtilities.Width;
            var height = _photoUtilities.Height;
            var uri = _zeusUrl + "photo";
            // dateTaken is whole seconds since 1970-01-01 of the UTC taken time, truncated by the
            // long cast: a time 90.7 seconds after the epoch is sent as 90.
            var attributes = new Dictionary<string, object>
            {
                { "uploadDevice", _deviceId},
                { "uploadPath", photo.FullPath},
                { "hashOriginal", _cryptUtility.ComputeSha1String(contents) },
                { "path", photo.Path },
                { "permission", "1" },
                { "dateTaken", (long)((photo.TakenDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds) },
                { "currentPath", photo.AwsFileName },
                { "pid", photo.PId },
                { "width", width },                
                { "height", height }
            };
            var js = new JsonSerializer();
            var sb = new StringBuilder();
            using (var jsonWriter = new JsonTextWriter(new StringWriter(sb)))
            {
                js.Serialize(jsonWriter, attributes);
            }

            var requestBody = sb.ToString();

            var request = new MvxStringRestRequest(uri, "POST", "POST", "application/json", null)
            {
                CookieContainer = _cookies, Body = requestBody
            };
            request.ContentType = "application/json";

            var response = GetWebResponseSync<UploadResponse>(request);
            if (response != null && response.code == 200)
            {
                // The server's pid is preferred; when it comes back empty, the local PId (possibly
                // generated during the S3 upload) is returned instead.
                return string.IsNullOrEmpty(response.result.pid) ? photo.PId : response.result.pid;
            }
            return null;
        }

        /// <summary>
        /// Uploads the photo as a hand-built multipart form straight to the main server, throttled
        /// to the configured byte rate, and returns the escaped server id or null.
        /// </summary>
        [DebuggerStepThrough]
        public async Task<string> UploadPhotoThrottled(Photo photo)
        {
            byte[] contents;
            if (!_fileStore.TryReadBinaryFile(photo.FullPath, out contents))
                throw new System.IO.FileNotFoundException();

            using (var photoStream = new MemoryStream(contents))
            {
                MemoryStream reSized = new MemoryStream();
                try
                {
                    // Same resize fallback as the S3 path: the original stream is used when Resize
                    // reports false.
                    if (_photoUtilities.Resize(photoStream, reSized))
                    {
                        photoStream.Dispose();
                    }
                    else
                    {
                        reSized = photoStream;
                    }

                    // Rewound because CopyTo below copies from the current position, and writing
                    // the resized image can leave it at the end.
                    reSized.Seek(0, System.IO.SeekOrigin.Begin);
                    var uri = _url + "photo/upload.json";
                    const string formDataBoundary = "---------------------------";
                    // The boundary is a run of dashes followed by the current tick count in hex,
                    // so each upload gets a different separator.
                    string boundary = formDataBoundary + DateTime.Now.Ticks.ToString("x");


                    // Each part begins with CRLF, "--", the boundary, then CRLF, as
                    // multipart/form-data requires.
                    var byteBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");

                    var request = (HttpWebRequest)WebRequest.Create(uri);
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    request.Method = "POST";
                    request.CookieContainer = _cookies;


                    // Each text field becomes a Content-Disposition header, a blank line, then the
                    // value.
                    const string formDataTemplate = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                    var attributes = new Dictionary<string, string>
                    {
                        { "uploadDevice", _deviceId},
                        { "uploadPath", photo.FullPath},
                        { "hashOriginal", _cryptUtility.ComputeSha1String(contents) },
                        { "path", photo.Path },
                        { "permission", "1" },
                        { "dateTaken", ((photo.TakenDate.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds).ToString() }
                    };
                    // Stays 0 unless the rate type equals the LimitToValue name and the limit text
                    // parses as a long; a failed parse also leaves 0.
                    long bytePerSecond = 0;
                    if (_config.UploadRateType == UploadRateType.LimitToValue.ToString())
                    {
                        long.TryParse(_config.UploadRateLimit, out bytePerSecond);
                    }
                    using (var requestStream = new ThrottledStream(await request.GetRequestStreamAsync(), bytePerSecond))
                    {
                        // Fields are written in the dictionary's enumeration order, each preceded
                        // by a boundary line.
                        foreach (var key in attributes.Keys)
                        {
                            requestStream.Write(byteBoundary, 0, byteBoundary.Length);

                            string formItem = string.Format(formDataTemplate, key, attributes[key]);
                            byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                            requestStream.Write(formItemBytes, 0, formItemBytes.Length);
                        }


                        requestStream.Write(byteBoundary, 0, byteBoundary.Length);

                        // The file part uses the field name "photo", the photo's Name as filename,
                        // and a fixed image/jpeg content type whatever the source format.
                        const string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
                        string header = string.Format(headerTemplate, "photo", photo.Name, "image/jpeg");
                        var headerbytes = Encoding.UTF8.GetBytes(header);
                        requestStream.Write(headerbytes, 0, headerbytes.Length);
                        reSized.CopyTo(requestStream);


                        // The closing delimiter adds "--" after the boundary, ending the multipart
                        // body.
                        var boundarybytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
                        requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                        requestStream.Flush();

                        // This calls the HttpWebRequest overload of GetWebResponseSync, which is
                        // asynchronous despite its name and makes a single attempt.
                        var response = await GetWebResponseSync<UploadPhotoResponse>(request);
                        // 409 is accepted along with 200, 201 and 202, so that reply also counts
                        // as success and returns an id.
                        if (response != null && (response.code == 200 || response.code == 201
                            || response.code == 202 || response.code == 409))
                        {
                            return Uri.EscapeUriString(response.result.id);
                        }
                    }
                }
                finally
                {
                    reSized.Dispose();
                }

            }

            return null;
        }

        /// <summary>
        /// Builds the candidates JSON by hand. Facebook contacts send UserId with type "facebook",
        /// all others send Email with type "email"; two email contacts give
        /// {"candidates":[{"id":"a@x","identityType":"email"},{"id":"b@y","identityType":"email"}]}.
        /// </summary>
        public IEnumerable<UsersOnZalmetoUser> VerifyZalmetoAccounts(IEnumerable<Contact> contacts, ContactProvider type)
        {
            var ids = string.Join(",", contacts.Select(c => string.Format("{{\"id\":\"{0}\",\"identityType\":\"{1}\"}}",
                type == ContactProvider.Facebook ? c.UserId : c.Email, type == ContactProvider.Facebook ? "facebook" : "email")));
            var uri = _zeusUrl + "/user/verify";
            var requestBody = "{\"candidates\":[" + ids + "]}";
            var request = new MvxStringRestRequest(uri, null, "POST", "application/json", null)
            {
                Body = requestBody,
                CookieContainer = _cookies,
            };
            request.ContentType = "application/json";
            var response = this.GetWebResponseSync<UsersOnZalmetoResponse>(request);

            // Only a null reply gives null; the result's users are returned for any code.
            return response == null ? null : response.result.users;
        }

        /// <summary>
        /// Fetches albums with up to count preview items each, optionally filtered by taken date.
        /// It returns an empty collection without any request while NewAccount is false.
        /// </summary>
        public ICollection<ZalmetoAlbumWithPreviews> FetchAllAlbumsWithPreviews(DateTime? start = null, DateTime? end = null, int count = 4)
        {
            if (!NewAccount) return new System.Collections.ObjectModel.Collection<ZalmetoAlbumWithPreviews>();
            var uri = string.Format("{0}albums?items={1}", _zeusUrl, count);
            if (start.HasValue)
                uri = uri + "&takenAfter=" + start.Value.ToString("yyyyMMdd");
            if (end.HasValue)
                uri = uri + "&takenBefore=" + end.Value.ToString("yyyyMMdd");
            var request = new MvxStringRestRequest(uri, null, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<AlbumsWithPreviewsResponse>(request);
            if (response != null && response.code == 200)
            {
                // Albums with more than 4 photos (the literal 4, not count) have their items
                // replaced by the ids of every photo in the album, costing one extra request per
                // such album.
                foreach (var album in response.result.albums.Where(album => album.count > 4))
                {
                    album.items = FetchPhotosByAlbum(album.aid).Select(p => new ZalmetoPhotoId { pid = p.id }).ToList();
                }
                return response.result.albums;
            }
            return new System.Collections.ObjectModel.Collection<ZalmetoAlbumWithPreviews>();
        }

        /// <summary>
        /// Loads a photo's comments, optionally scoped to a contact, and relabels the current
        /// user's own comments as "You"; a failure fires an analytics event and returns an empty
        /// collection.
        /// </summary>
        public ICollection<ZalmetoPhotoComment> FetchAllCommentsForPhoto(string zalmetoId, string contactid)
        {
            _logger.Debug("ZalmetoService: FetchAllCommentsForPhoto  " + zalmetoId);
            var uri = _zeusUrl + "comment/photo/" + zalmetoId;
            if (!String.IsNullOrEmpty(contactid))
                uri = uri + "?contact_id=" + contactid;
            var request = new MvxRestRequest(uri, "GET", "application/json", null) { CookieContainer = _cookies };

            var response = GetWebResponseSync<FetchAllCommentsForPhotoResponse>(request);
            // The analytics service is resolved from the Mvx container on every call rather than
            // held in a field.
            var analyticsService = Mvx.Resolve<IAnalyticsService>();
            if (response != null && response.code == 200)
            {

                // GetUserId runs once per comment inside the filter, but after its first success
                // it answers from the cache.
                foreach (ZalmetoPhotoComment comment in response.result.comments.Where(comment => comment.uid == GetUserId()))
                {
                    comment.fullname = "You";
                }
                return response.result.comments;
            }
            else
            {
                analyticsService.FirePageAction("Infopane/Comment/Cannot-Load-Comments[Event]");
            }
            return new System.Collections.ObjectModel.Collection<ZalmetoPhotoComment>();
        }

        /// <summary>
        /// Posts a comment with the text in the query string; empty pid or comment returns false
        /// without any request. Success and failure each fire an analytics event.
        /// </summary>
        public bool AddCommentsForPhoto(string pid, string comment)
        {
            _logger.Debug("ZalmetoService: AddCommentsForPhoto  " + pid + " comment: " + comment);
            if (string.IsNullOrEmpty(pid) || string.IsNullOrEmpty(comment))
                return false;

            // The comment text is escaped with Uri.EscapeUriString before being added to the
            // query.
            var uri = _zeusUrl + "comment/photo/" + pid + "?message=" + Uri.EscapeUriString(comment);
            var request = new MvxRestRequest(uri, "POST", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<Response>(request);
            var analyticsService = Mvx.Resolve<IAnalyticsService>();
            if (response != null && response.code == 200)
            {
                analyticsService.FirePageAction("Infopane/Comment/Successful[Event]");
                return true;
            }
            else
            {
                analyticsService.FirePageAction("Infopane/Comment/Error[Event]");
                return false;
            }


        }

        /// <summary>
        /// Renames an album on the main server, sending its id and title; true only on a parsed
        /// code 200.
        /// </summary>
        public bool UpdateCluster(Cluster cluster)
        {
            _logger.Debug("ZalmetoService: UpdateCluster for Cluster:  " + cluster.Title);
            var uri = _url + "album/" + cluster.Id + "/update.json";
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "name", cluster.Title}, { "id", cluster.Id} },
                CookieContainer = _cookies,
            };
            // Uses the client directly, so this call gets no 403 re-login retry.
            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<Response>(result);

                    if (response.code == 200)
                    {
                        return true;
                    }
                }
                catch (JsonException e)
                {
                    _logger.Error("UpdateCluster for Cluster: failed - json error({0} - {1})", result, e);
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the photo title, with null sent as an empty string; a photo without ZalmetoId
        /// returns false without any request.
        /// </summary>
        public bool UpdatePhoto(Photo photo)
        {
            _logger.Debug("ZalmetoService: UpdatePhoto for Photo:  " + photo.ZalmetoId);

            if (string.IsNullOrEmpty(photo.ZalmetoId))
                return false;
            var uri = _url + "photo/" + photo.ZalmetoId + "/update.json";
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "title", photo.Title == null ? "" : photo.Title } },
                CookieContainer = _cookies,
            };
            var response = GetWebResponseSync<Response>(request);
            if (response != null && response.code == 200)
                return true;
            return false;
        }

        /// <summary>
        /// Sends RotateAngle as the degree parameter for the photo's server id; false without any
        /// request when ZalmetoId is empty.
        /// </summary>
        public bool RotatePhoto(Photo photo)
        {
            _logger.Debug("ZalmetoService: RotatePhoto for Photo:  " + photo.ZalmetoId);

            if (string.IsNullOrEmpty(photo.ZalmetoId))
                return false;
            var uri = _url + "photo/" + photo.ZalmetoId + "/rotate.json";
            var request = new MvxWwwFormRestRequest<string>(uri)
            {
                Parameters = new Dictionary<string, object>() { { "degree", photo.RotateAngle } },
                CookieContainer = _cookies,
            };
            var response = GetWebResponseSync<Response>(request);
            if (response != null && response.code == 200)
                return true;
            return false;
        }

        /// <summary>
        /// photo.FullPath is used as the download source here, and the client writes it to path.
        /// </summary>
        public bool DownloadPhoto(Photo photo, string path)
        {
            return Client.DownloadFile(photo.FullPath, path);
        }

        /// <summary>
        /// Downloads every photo into a subfolder named "Zalmeto_" plus today's month, day and
        /// four-digit year, then publishes one success notification.
        /// </summary>
        public bool DownloadMultiplePhotos(List<Photo> photos, string path)
        {
            string folderName = "Zalmeto_" + DateTime.Now.ToString("MMddyyyy");
            path = _fileStore.PathCombine(path, folderName);
            _fileStore.EnsureFolderExists(path);
            int count = 0;
            foreach (Photo photo in photos)
            {
                count++;
                string finalpath = _fileStore.PathCombine(path, photo.Name);
                // The first failed download throws a bare Exception; files already saved stay on
                // disk and the notification is not sent.
                if (!Client.DownloadFile(photo.FullPath, finalpath))
                {
                    throw new Exception();
                }
                // The notification fires only after the last photo; an empty list creates the
                // folder, publishes nothing and returns true.
                if (count == photos.Count)
                {
                    string message = string.Format("You downloaded your photos successfully to {0}", path);
                    var notification = new NotificationMessage(this,
                        NotificationTypeEnum.Success, NotificationState.None,
                        message, "");
                    _messenger.Publish(notification);
                }
            }
            return true;
        }

        /// <summary>
        /// Fetches notifications; any missing piece (reply, result, list) or a code other than 200
        /// gives an empty list.
        /// </summary>
        public List<ZalmetoNotification> GetAllNotifications()
        {
            var uri = _zeusUrl + "notifications";
            // The object initializer sets Verb after the constructor runs, so the request is sent
            // as GET despite the "POST" constructor argument.
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "GET" };
            var response = GetWebResponseSync<NotificationsResponse>(request);
            if (response == null || response.result == null || response.result.notifications == null || response.code != 200)
            {
                return new List<ZalmetoNotification>();
            }
            return response.result.notifications;
        }

        /// <summary>
        /// The status travels as its integer enum value in the path; a status of value 2 for id
        /// "abc" ends the path with "notification/abc/2".
        /// </summary>
        public bool UpdateNotificationStatus(string notificationId, ZalmetoNotificationStatus status)
        {
            var uri = string.Format("{0}notification/{1}/{2}", _zeusUrl, notificationId, (int)status);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<Response>(request);
            return (response != null && response.code == 200);
        }

        /// <summary>
        /// Lists the user's albums in one request; an empty list comes back on failure.
        /// </summary>
        public ICollection<ZalmetoAlbum> FetchAllAlbums()
        {
            var request = new MvxWwwFormRestRequest<string>(_url + "albums/list.json", "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<AlbumsResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return new List<ZalmetoAlbum>();
        }

        /// <summary>
        /// Same request as FetchPhotos with the album filter, so it is limited to one page of up to
        /// 1000.
        /// </summary>
        public ICollection<ZalmetoPhoto> FetchAlbumPhotos(string albumId)
        {
            return FetchPhotos(albumId);
        }

        /// <summary>
        /// Fetches the year/month buckets that contain photos; returns empty without a request
        /// while NewAccount is false.
        /// </summary>
        public ICollection<YearMonth> FetchYearMonthHasPhotos()
        {
            if (!NewAccount) return new System.Collections.ObjectModel.Collection<YearMonth>();
            var uri = _zeusUrl + "photos/timeline";
            var request = new MvxRestRequest(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<YearMonthResponse>(request);
            // A code of 0 is accepted as success here, as well as 200.
            if (response != null && (response.code == 200 || response.code == 0))
            {
                return response.result;
            }

            return new System.Collections.ObjectModel.Collection<YearMonth>();
        }

        /// <summary>
        /// Lists contact groups from the main server; an empty list comes back on failure.
        /// </summary>
        public ICollection<Group> FetchGroups()
        {
            var uri = _url + "cfgroups/list.json";
            var request = new MvxRestRequest(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<GroupResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }

            return new List<Group>();
        }

        /// <summary>
        /// Lists contacts in the named group; the group name is placed in the path as given.
        /// </summary>
        public ICollection<ZalmetoContact> FetchContactInGroup(string group)
        {
            var uri = _url + "cfgroup/" + group + "/view.json";
            var request = new MvxRestRequest(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchContactInGroup>(request);
            if (response != null && response.code == 200)
            {
                return response.result.contacts;
            }

            return new List<ZalmetoContact>();
        }

        /// <summary>
        /// Deletes a cluster keyed by cluster.Id; true only for a reply with code 200.
        /// </summary>
        public bool DeleteClusterMetadata(Cluster cluster)
        {
            var uri = string.Format("{0}cluster/{1}", _zeusUrl, cluster.Id);
            var request = new MvxRestRequest(uri, "DELETE", "application/json", null) { CookieContainer = _cookies };

            var response = GetWebResponseSync<Response>(request);

            if (response != null)
            {
                return response.code == 200;
            }
            return false;
        }


        /// <summary>
        /// Central request helper: sends the request, reads the JSON into T and, on code 403, logs
        /// in again with _token and resends, up to 3 attempts. It returns null when the transport
        /// gives null, the JSON is bad, an exception occurs, or the attempts run out.
        /// </summary>
        private T GetWebResponseSync<T>(MvxRestRequest request) where T : Response
        {
            // Trace: a 403 with a successful re-login leaves 2 attempts and resends; two more 403s
            // bring it to 0, the loop ends and null is returned. A failed re-login returns that
            // 403 reply instead.
            int tryings = 3;
            while (tryings > 0)
            {
                try
                {
                    var result = Client.MakeSyncRequest(request);

                    // A null transport result ends the loop at once with null; no retry is
                    // attempted.
                    if (result == null)
                    {
                        break;
                    }

                    try
                    {
                        // Date members of T are read through UnixDateTimeConverter.
                        var response = JsonConvert.DeserializeObject<T>(result, new UnixDateTimeConverter());

                        // Any code other than 403, errors included, is handed back; callers check
                        // code themselves, which the Response constraint on T makes available.
                        if (response.code != 403)
                            return response;

                        tryings -= 1;


                        if (LoginWithToken(_token, "PC").Succeed)
                        {
                            // LoginWithToken replaced _cookies, so the pending request is pointed
                            // at the new container before it is sent again.
                            request.CookieContainer = _cookies;
                            continue;
                        }
                        return response;
                    }
                    catch (JsonException e)
                    {
                        _logger.Error("GetWebResponseSync json error({0})", result);
                        // A reply that is not valid JSON is logged and gives null, without a
                        // retry.
                        break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("GetWebResponseSync error({0})", e);
                    // Exceptions from the transport are logged and turned into null, so callers
                    // only ever see null or a reply.
                    break;
                }
            }

            return null;

        }

        /// <summary>
        /// Asynchronous variant for raw HttpWebRequest uploads, allowing a single attempt.
        /// </summary>
        [DebuggerStepThrough]
        private async Task<T> GetWebResponseSync<T>(HttpWebRequest request) where T : Response
        {
            // With one attempt, a 403 followed by a successful re-login hits continue with 0
            // attempts left, so the loop exits and null is returned; a failed re-login returns the
            // 403 reply.
            int tryings = 1;
            while (tryings > 0)
            {
                try
                {
                    string jsonString;
                    // HttpWebRequest throws WebException for HTTP error statuses, so those land in
                    // the outer catch and give null; only a 403 in the JSON code field leads to
                    // re-login.
                    using (var response = await request.GetResponseAsync())
                    using (var responseReader = new StreamReader(response.GetResponseStream()))
                    {
                        jsonString = responseReader.ReadToEnd();
                    }

                    try
                    {
                        var resp = JsonConvert.DeserializeObject<T>(jsonString, new UnixDateTimeConverter());

                        if (resp.code != 403)
                            return resp;

                        tryings -= 1;


                        if (LoginWithToken(_token, "PC").Succeed)
                            continue;
                        return resp;
                    }
                    catch (JsonException e)
                    {
                        _logger.Error("GetWebResponseSync json error({0})", jsonString);
                        break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("GetWebResponseSync error({0})", e);
                    break;
                }
            }

            return null;
        }

        
        class PhotoMetadata
        {
            public string uploadPath { get; set; }
            public DateTime dateTaken { get; set; }
            public Dictionary<string, string> exif { get; set; }
            public string hashOriginal { get; set; }
        }


        /// <summary>
        /// Lists contacts of type bririro together with their emails; an empty list comes back on
        /// failure.
        /// </summary>
        public List<ZalmetoBririroContact> FetchAllBririroContacts()
        {
            var request = new MvxWwwFormRestRequest<string>(_url + "cfcontact/list.json?contacttype=bririro&withEmail=true", "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchAllBririroContactsResponse>(request);
            if (response != null && response.code == 200)
                return response.result;
            return new List<ZalmetoBririroContact>();
        }

        /// <summary>
        /// Lists share friends; an empty list comes back on failure.
        /// </summary>
        public List<ShareFriend> FetchAllShareFriends()
        {
            var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "share/friends", "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchAllShareFriendsResponse>(request);
            if (response != null && response.code == 200)
                return response.result.friends;
            return new List<ShareFriend>();
        }

        /// <summary>
        /// Asks for contacts who signed up after the given time, sent as whole Unix seconds.
        /// </summary>
        public List<SimpleContact> FetchAllNewBririroContactsAfter(DateTime time)
        {
            // The time is converted to UTC and measured from 1970-01-01; a time before that gives
            // a negative value, which is clamped to 0, and the long cast drops fractions.
            var t = (time.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
            if (t < 0) t = 0;
            var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "contacts?signupAfter=" + (long)t, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchAllNewBririroContactsAfterResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result.contacts;
            }

            return new List<SimpleContact>();
        }

        /// <summary>
        /// Fetches one page of 100 exchanged photos for a contact and reports via hasMore whether
        /// another page may exist.
        /// </summary>
        public IEnumerable<ZalmetoExcahngedPhoto> FetchExchangedPhotosForContact2(string contactid, int page, out bool hasMore)
        {
            hasMore = false;
            var exchangedPhotos = new List<ZalmetoExcahngedPhoto>();

            var request = new MvxWwwFormRestRequest<string>(_url + "cf/share/exchange-" + contactid + "/photos.json?pageSize=" + 100 + "&page=" + page, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchExchangedPhotosForContactResponse>(request);
            if (response != null && response.code == 200)
            {
                exchangedPhotos.AddRange(response.result);
                // hasMore is true only when exactly 100 came back: 100 gives true, 37 gives false.
                // A full final page therefore leads the caller to one more request that returns
                // nothing.
                if (response.result.Count == 100)
                {
                    hasMore = true;
                }
            }

            return exchangedPhotos;
        }




        /// <summary>
        /// Uploads a classifier file read from the file store as multipart XML named after the
        /// current user's id; an unreadable file returns false without any request.
        /// </summary>
        public bool UploadMeClassifier(string filename)
        {
            byte[] contents;
            if (!_fileStore.TryReadBinaryFile(filename, out contents))
                return false;

            using (var stream = new MemoryStream(contents))
            {
                stream.Seek(0, SeekOrigin.Begin);
                var uri = _url + ("mefinder/classifier/upload.json");
                // CurrentUser() may issue a profile request while this request is being built; its
                // UserId becomes the uploaded file name.
                var request = new MvxMultiPartFormRestRequest(uri)
                {
                    StreamsToSend = new List<MvxMultiPartFormRestRequest.IStreamForUpload>()
                    {
                        new MvxMultiPartFormRestRequest.MemoryStreamForUpload("classifier", 
                            CurrentUser().UserId + ".xml", "text/xml", stream )
                    },
                    CookieContainer = _cookies,
                };

                var response = GetWebResponseSync<UploadResponse>(request);
                // As with photo uploads, 409 counts as success alongside 200 to 202.
                if (response != null && (response.code == 200 || response.code == 201
                     || response.code == 202 || response.code == 409))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True only when the reply exists, has code 200 and its boolean result is also true.
        /// </summary>
        public bool SetFavourite(Photo photo)
        {
            var uri = _url + "photo/" + photo.Id + "/favorite/add.json";
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<FavouriteResponse>(request);
            return response != null && 200 == response.code && response.result;
        }

        /// <summary>
        /// Mirrors SetFavourite on the remove endpoint; the same three-part condition decides the
        /// result.
        /// </summary>
        public bool RemoveFavourite(Photo photo)
        {
            var uri = _url + "photo/" + photo.Id + "/favorite/remove.json";
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<FavouriteResponse>(request);
            return response != null && 200 == response.code && response.result;
        }

        /// <summary>
        /// Requests a password reset email; the reply is returned as is, null on any failure, so
        /// the caller inspects the code.
        /// </summary>
        public PasswordResetResponse ResetPassword(string email)
        {
            var uri = _url + "v2/user/password/request.json";
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null)
            {
                CookieContainer = _cookies,
                Verb = "POST",
                Parameters = new Dictionary<string, object> { { "email", email },{"app_id", _appId}}
            };

            return GetWebResponseSync<PasswordResetResponse>(request);
        }

        /// <summary>
        /// Posts to attach the classifier with the given id; true only on code 200.
        /// </summary>
        public bool AttachClassifier(string id)
        {
            var uri = string.Format("{0}classifier/{1}", _zeusUrl, id);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<Response>(request);
            return response != null && 200 == response.code;
        }

        /// <summary>
        /// Registers the device for push with device id, platform and token placed in the path; a
        /// null token returns false without any request.
        /// </summary>
        public bool RegisterDeviceForPushNotification(string deviceId, string platform, string token)
        {
            if (token == null)
            {
                _logger.Info("ZalmetoService : Registering for push notification : Token null, returning ");
                return false;
            }
            var uri = string.Format("{0}notification/register/{1}/{2}/{3}", _zeusUrl, deviceId, platform, token);
            _logger.Info("ZalmetoService : Registering for push notification : " + uri);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<Response>(request);
            _logger.Info("ZalmetoService : Registraion Response : " + response);
            return response != null && 200 == response.code;
        }

        /// <summary>
        /// Sends connection invites to the recipients' emails, joined by commas in the query.
        /// </summary>
        public bool ConnectWithContacts(List<Contact> recipients)
        {
            if (recipients == null)
            {
                _logger.Info("ZalmetoService : Connecting with friends :friends null, returning ");
                return false;
            }

            // Each email gets a trailing comma that the Substring below removes: a and b give
            // "a,b," and then "a,b". At least one recipient is required, since an empty list would
            // ask for Substring(0, -1).
            var contacts = recipients.Select(s => s.Email).Aggregate(String.Empty,
                    (current, item) => current + item + ",");

            var uri = string.Format("{0}contact/invite?recipients={1}&refer=PF", _zeusUrl,
                contacts.Substring(0, contacts.Length - 1));
            _logger.Info("ZalmetoService : Connecting with : " + uri);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<Response>(request);
            _logger.Info("ZalmetoService : Registraion Response : " + response);
            return response != null && 200 == response.code;
        }

        /// <summary>
        /// Accepts or ignores a received connection request; the choice selects the query key,
        /// "accept" or "ignore", with the email as its value.
        /// </summary>
        public bool RespondToConnectionRequest(string email, bool accept = true)
        {
            if (email == null)
            {
                _logger.Info("ZalmetoService :  Responding to friend request for : " + email);
                return false;
            }
            var uri = string.Format("{0}contact/received_invite?{1}={2}", _zeusUrl, accept ? "accept" : "ignore", email);
            _logger.Info("ZalmetoService : responding to connection request with : " + uri);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
            var response = GetWebResponseSync<Response>(request);
            _logger.Info("ZalmetoService : Conenction request response : " + response);
            return response != null && 200 == response.code;
        }

        /// <summary>
        /// Asks whether this app id and version need an update; this request carries no cookie
        /// container.
        /// </summary>
        public VersionStatus CheckUpdateVersion(string appid, string appver)
        {
            var request = new MvxWwwFormRestRequest<string>(_url + "cf/appversion/checkVersionStatus.json?refer=PF&app_id=" + appid + "&app_ver=" + appver, "GET", "application/json", null);
            var response = GetWebResponseSync<VersionResponse>(request);

            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return null;
        }

        /// <summary>
        /// Passes straight to the HTTP client's DownloadFile with the given link and target path.
        /// </summary>
        public bool DownloadFile(string link, string path)
        {
            return Client.DownloadFile(link, path);
        }

        /// <summary>
        /// Collects all trades for this device page by page, starting at page 1.
        /// </summary>
        public List<ZalmetoTrade2> FetchAllTrades()
        {
            var trades = new List<ZalmetoTrade2>();
            var page = 1;

            var uri = string.Format("{0}trade/device/{1}?pageSize={2}&currentPage=", _zeusUrl, _deviceId, MaxPhotosCountInAPacket);
            while (true)
            {
                var request = new MvxWwwFormRestRequest<string>(uri + page, "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchAllTradesResponse>(request);
                if (response != null && response.code == 200)
                {
                    trades.AddRange(response.result);
                    // Paging stops at the first short page: 2500 trades arrive as 1000, 1000 and
                    // 500. Exactly 2000 costs a third request that returns 0.
                    if (response.result.Count == MaxPhotosCountInAPacket)
                    {
                        page++;
                        continue;
                    }
                }
                // A failed page also breaks the loop, keeping whatever earlier pages returned.
                break;
            }
            return trades;
        }

        /// <summary>
        /// Fetches pending trades with a single request; an empty list comes back only when there
        /// is no reply at all.
        /// </summary>
        public List<ZalmetoPendingTrade> FetchPendingTrades()
        {
            var uri = string.Format("{0}trade/pending", _zeusUrl);
            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchPendingTradesResponse>(request);

            if (response != null)
                return response.result;
            return new List<ZalmetoPendingTrade>();
        }


        /// <summary>
        /// Only the first page, of up to 1000 suggestions, is requested.
        /// </summary>
        public List<ZalmetoRecommandation> FetchSuggestions()
        {
            var uri = string.Format("{0}recommendation/device/{1}?pageSize={2}&currentPage=1", _zeusUrl, _deviceId, MaxPhotosCountInAPacket);
            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchSuggestionsResponse>(request);
            if (response != null && response.code == 200)
                return response.result;
            return new List<ZalmetoRecommandation>();
        }

        /// <summary>
        /// Sets up the S3 client on first use from configuration fetched from the Zeus configs
        /// endpoint. It returns true at once when the client is already set up, and false when the
        /// fetch or the initialization fails.
        /// </summary>
        private bool InitializeAws()
        {
            if (!_aws.IsInited)
            {
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "configs", "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchS3ConfigResponse>(request);
                // The reply must exist, carry a result and have code 200 before its upload path,
                // bucket, key and secret are handed to Initialize.
                if (response != null && response.result != null && response.code == 200)
                {
                    if (!_aws.Initialize(response.result.awsUploadPath, response.result.awsUploadBucket,
                     response.result.awsUploadKey, response.result.awsUploadSecret))
                        return false;
                }
                else return false;
            }
            return true;
        }
        /// <summary>
        /// Uploads a JSON batch of photo metadata (path, taken date, exif) to S3 and then notifies
        /// the Zeus server of where it landed; true only when both steps succeed.
        /// </summary>
        public bool UploadPhotoMetaData(IEnumerable<Photo> photos)
        {
            if (!InitializeAws()) return false;
            // uid comes from _userId, which only GetUserId or CurrentUser fill, so it is null if
            // neither has succeeded yet.
            var metadatas = new
            {
                uid = _userId,
                device_id = _deviceId,
                metadata = photos.Select(
                p =>
                new
                {
                    uploadPath = p.FullPath,
                    dateTaken = p.TakenDate,
                    exif = p.Exif,
                }).ToArray()
            };

            var requestBody = JsonConvert.SerializeObject(metadatas, new UnixDateTimeConverter());
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(requestBody));
            // An empty name is passed for the S3 object; the path the upload returns is what
            // identifies it in the notification below.
            var pathInAws = _aws.UploadFileToS3(stream, "");
            if (pathInAws != null)
            {
                // The S3 path is appended directly to the notify endpoint path.
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "upload/notify/" + pathInAws, "POST", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<Response>(request);
                if (response != null && response.code == 200)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same two-step flow as UploadPhotoMetaData, but the batch lists only the paths of the
        /// photos, under "photos".
        /// </summary>
        public bool DeletePhotoMetaData(IEnumerable<Photo> photos)
        {
            // Performs the same S3 setup steps as InitializeAws, inline.
            if (!_aws.IsInited)
            {
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "configs", "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchS3ConfigResponse>(request);
                if (response != null && response.result != null && response.code == 200)
                {
                    if (!_aws.Initialize(response.result.awsUploadPath, response.result.awsUploadBucket,
                     response.result.awsUploadKey, response.result.awsUploadSecret))
                        return false;
                }
                else return false;
            }
            var metadatas = new
            {
                uid = _userId,
                device_id = _deviceId,
                photos = photos.Select(
                p =>
                new
                {
                    path = p.FullPath,
                }).ToArray()
            };

            var requestBody = JsonConvert.SerializeObject(metadatas, new UnixDateTimeConverter());
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(requestBody));
            var pathInAws = _aws.UploadFileToS3(stream, "");
            if (pathInAws != null)
            {
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "upload/notify/" + pathInAws, "POST", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<Response>(request);
                if (response != null && response.code == 200)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Collects every exchanged photo with a contact from the main server, page by page,
        /// optionally keeping only photos the current user does not own.
        /// </summary>
        public List<ZalmetoExcahngedPhoto> FetchExchangedPhotosForContact(string contactid, bool receiveOnly = false, int pageSize = 100)
        {
            var exchangedPhotos = new List<ZalmetoExcahngedPhoto>();
            int page = 1;
            while (true)
            {
                var request = new MvxWwwFormRestRequest<string>(_url + "cf/share/exchange-" + contactid + "/photos.json?pageSize=" + pageSize + "&page=" + page, "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchExchangedPhotosForContactResponse>(request);
                if (response != null && response.code == 200)
                {
                    // GetUserId is called for each photo in the filter, but it is cached after its
                    // first success.
                    if (receiveOnly)
                    {
                        exchangedPhotos.AddRange(response.result.Where(p => p.owner != GetUserId()).ToList());
                    }
                    else
                        exchangedPhotos.AddRange(response.result);
                    // The full-page test uses the unfiltered count, so filtering never ends paging
                    // early.
                    if (response.result.Count == pageSize)
                    {
                        page++;
                        continue;
                    }

                }
                break;
            }
            return exchangedPhotos;
        }

        /// <summary>
        /// Collects shares exchanged with an email address from the Zeus server, page by page;
        /// receiveOnly does not affect the request.
        /// </summary>
        public List<ZalmetoSharedObj> FetchExchangedPhotosForContactEmail(string email, bool receiveOnly = false, int pageSize = 100)
        {
            var exchangedPhotos = new List<ZalmetoSharedObj>();
            int page = 1;
            while (true)
            {
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "shares/email/" + email + "?pageSize=" + pageSize + "&currentPage=" + page, "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchExchangedPhotosForShareFriendResponse>(request);
                if (response != null && response.code == 200)
                {
                    exchangedPhotos.AddRange(response.result.shares);
                    // A page counts as full when the photos across its shares add up to pageSize:
                    // shares of 60 and 40 with pageSize 100 request the next page.
                    int cnt = 0;
                    foreach (var share in response.result.shares)
                    {
                        cnt += share.photos.Count;
                    }

                    if (cnt == pageSize)
                    {
                        page++;
                        continue;
                    }

                }
                break;
            }
            return exchangedPhotos;
        }

        /// <summary>
        /// Same paging rule as the email variant, keyed by user id on the "all" shares path.
        /// </summary>
        public List<ZalmetoSharedObj> FetchExchangedPhotosForContactUid(string uid, bool receiveOnly = false, int pageSize = 100)
        {
            var exchangedPhotos = new List<ZalmetoSharedObj>();
            int page = 1;
            while (true)
            {
                var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "shares/uid/" + uid + "/all?pageSize=" + pageSize + "&currentPage=" + page, "GET", "application/json", null) { CookieContainer = _cookies };
                var response = GetWebResponseSync<FetchExchangedPhotosForShareFriendResponse>(request);
                if (response != null && response.code == 200)
                {
                    exchangedPhotos.AddRange(response.result.shares);
                    int cnt = 0;
                    foreach (var share in response.result.shares)
                    {
                        cnt += share.photos.Count;
                    }

                    if (cnt == pageSize)
                    {
                        page++;
                        continue;
                    }

                }
                break;
            }
            return exchangedPhotos;
        }

        /// <summary>
        /// Posts for cross-platform analytics data for the cached user; returns null without any
        /// request if _userId is not yet set.
        /// </summary>
        public ZalmetoAnalytics FetchAnalyticsCrossPlatformData()
        {
            if (string.IsNullOrEmpty(_userId))
            {
                return null;
            }
            var request = new MvxWwwFormRestRequest<string>(_url + "analytics.json", "POST", "application/json", null) 
            { 
                CookieContainer = _cookies ,
                Parameters = new Dictionary<string, object> { 
                    { "userid", _userId },
                    { "isnewsession", 0 } 
                }} ;
            var response = GetWebResponseSync<ZalmetoAnalyticsResponse>(request);
            if (response != null && response.code == 200)
            {
                return response.result;
            }
            return null;
        }

        /// <summary>
        /// Runs the invite post on a task-pool thread and completes with true only on code 200.
        /// </summary>
        public Task<bool> SendInvite(IEnumerable<Contact> contacts, string message)
        {
            return Task.Factory.StartNew<bool>(() =>
                {
                    // Ids and names are quoted through JsonConvert.ToString, and fullname is added
                    // only when a name is set: an email contact named Ann gives
                    // {"invId":"a@x","invType":"email" ,"fullname":"Ann"}.
                    var ids = string.Join(",", contacts.Select(c =>
                        string.Format("{{\"invId\":{0},\"invType\":\"{1}\" {2}}}", JsonConvert.ToString(c.Type == ContactType.Facebook ? c.UserId : c.Email),
                                                          c.Type == ContactType.Facebook ? "facebook" : "email",string.IsNullOrEmpty(c.Name)? string.Empty: string.Format(",\"fullname\":{0}",JsonConvert.ToString(c.Name)))));
                    var uri = _zeusUrl + "contact/invite?refer=PF";
                    var requestBody = "{\"invitees\":[" + ids + "]}";
                    var request = new MvxStringRestRequest(uri, null, "POST", "application/json", null)
                    {
                        Body = requestBody,
                        CookieContainer = _cookies,
                    };
                    request.ContentType = "application/json";
                    var response = GetWebResponseSync<Response>(request);
                    if (response != null)
                    {
                        return response.code == 200;
                    }
                    return false;
                }
            );
        }

        /// <summary>
        /// Lists sent invites; any status other than all is added as a query filter by its enum
        /// name.
        /// </summary>
        public List<InviteContact> FetchSentInvites(InviteContactStatus status)
        {
            var uri = _zeusUrl + "contact/sent_invite";

            if (status != InviteContactStatus.all)
            {
                uri = uri + "?status=" + status;
            }
            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchInviteContactsResponse>(request);
            if (response != null && response.code == 200)
                return response.result.contacts;
            return new List<InviteContact>();
        }

        /// <summary>
        /// Lists received invites, optionally filtered by status and by time.
        /// </summary>
        public List<InviteContact> FetchReceivedInvites(InviteContactStatus status, DateTime? afterTime)
        {
            var uri = _zeusUrl + "contact/received_invite";

            if (status != InviteContactStatus.all)
            {
                uri = uri + "?status=" + status;
            }

            // A null time or DateTime.MinValue means no time filter.
            if (afterTime.HasValue && afterTime != DateTime.MinValue)
            {
                var time = TimeZoneInfo.ConvertTime(afterTime.Value, TimeZoneInfo.Utc);
                // The separator depends on whether a status filter already added "?": with status
                // all the query starts "?after=", otherwise "&after=".
                uri = uri + (uri.Contains("?") ? "&" : "?") + "after=" + time.ToUnixTime();
            }

            var request = new MvxWwwFormRestRequest<string>(uri, "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchInviteContactsResponse>(request);
            if (response != null && response.code == 200)
                return response.result.contacts;
            return new List<InviteContact>();
        }

        /// <summary>
        /// Lists users connected to the current user; an empty list comes back on failure.
        /// </summary>
        public List<UsersOnZalmetoUser> FetchConnectedUsers()
        {
            var request = new MvxWwwFormRestRequest<string>(_zeusUrl + "user/connected", "GET", "application/json", null) { CookieContainer = _cookies };
            var response = GetWebResponseSync<FetchConnectedUsersResponse>(request);
            if (response != null && response.code == 200)
                return response.result.users;
            return new List<UsersOnZalmetoUser>();
        }

        /// <summary>
        /// Sends a single-invite response in which the response argument becomes the JSON key:
        /// "accept", "u1" and "email" give {"accept":[{"invId":"u1", "invType":"email"}]}.
        /// </summary>
        public bool UpdateReceivedInvite(string response, string userId, string type)
        {
            var uri = _zeusUrl + "contact/received_invite?refer=PF";
            var requestBody = string.Format("{{\"{0}\":[{{\"invId\":\"{1}\", \"invType\":\"{2}\"}}]}}", response, userId, type);
            var request = new MvxStringRestRequest(uri, null, "POST", "application/json", null)
            {
                Body = requestBody,
                CookieContainer = _cookies,
            };
            request.ContentType = "application/json";
            var rsp = GetWebResponseSync<Response>(request);
            if (rsp != null)
            {
                return rsp.code == 200;
            }
            return false;
        }



        /// <summary>
        /// Posts a request to accept all pending shares; the reply is not read and any exception is
        /// only logged.
        /// </summary>
        public void AcceptAll()
        {
            try
            {
                var uri = _zeusUrl + "share/accept_all?refer=PF";
                // Verb set in the initializer replaces the "GET" passed to the constructor, so the
                // request goes as POST.
                var request = new MvxRestRequest(uri, "GET", "application/json", null) { CookieContainer = _cookies, Verb = "POST" };
                Client.MakeRequest(request);
            }
            catch (Exception e)
            {
                _logger.Error("Exception: {0}", e);
            }
        }

        /// <summary>
        /// Sends the exception's type, message and stack, with a track id, device and user, to the
        /// main server. A null exception returns true without any request; a throwing send returns
        /// false.
        /// </summary>
        public bool ReportException(Exception exception)
        {
            _logger.Debug("ZalmetoService: ReportException:  ");
            if (exception == null)
                return true;
            var uri = _url + "cf/clientreport/reportError.json";
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null)
            {
                Parameters = new Dictionary<string, object>()
            {
                { "app_name", "PF-win" },
                { "track_num", GenerateTrackID()},
                { "device_id", _deviceId},
                { "user_id", GetUserId()},
                { "exception_type", exception.GetType()},
                { "exception_message", exception.Message},
                { "exception_stack", exception.StackTrace},
                { "time_stamp", DateTime.Now},
            },
                CookieContainer = _cookies,
            };
            exception = null;
            try
            {
                Client.MakeRequest(request);
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Queries the email-check endpoint with the address data-escaped; true only for code 200.
        /// </summary>
        public bool CheckEmail(string email)
        {
            var uri = _url + "cf/user/checkemail.json?email=" + Uri.EscapeDataString(email);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "GET" };
            var response = GetWebResponseSync<Response>(request);
            return response != null && 200 == response.code;
        }



        /// <summary>
        /// Checks one batch of emails against the Zeus validate endpoint and returns the emails of
        /// the users found; any failure returns an empty array.
        /// </summary>
        private IEnumerable<string> CheckEmailsPartial(IEnumerable<string> emails)
        {
            var enumerable = emails as string[] ?? emails.ToArray();
            if (emails == null || !enumerable.Any())
            {
                return new string[0];
            }
            // Each email is data-escaped and comma-joined, and the trailing comma is removed
            // below: "a@x" and "b@y" give a@x's and b@y's escaped forms separated by one comma.
            string allemails = enumerable.Aggregate(string.Empty, (current, item) => current + Uri.EscapeDataString(item) + ",");
            string uri = _zeusUrl + "validate_users?" +
                             "emails=" + allemails.Substring(0, allemails.Length - 1);
            var request = new MvxWwwFormRestRequest<string>(uri, "POST", "application/json", null) { CookieContainer = _cookies, Verb = "GET" };
            var response = GetWebResponseSync<UsersOnZalmetoResponse>(request);
            // Any missing piece of the reply, an empty user list or a code other than 200 all
            // yield an empty array.
            if (response == null || response.result == null || response.result.users== null || !response.result.users.Any() || response.code != 200)
            {
                return new string[0];
            }
            return response.result.users.Select(n => n.email);
        }

        /// <summary>
        /// Splits the emails into batches of 25 for CheckEmailsPartial and merges the results; null
        /// input gives an empty array.
        /// </summary>
        public IEnumerable<string> CheckEmails(IEnumerable<string> emails)
        {
            if (null == emails) return new string[0];
            var result = new List<string>();
            int i = 0;

            var eml = emails as string[] ?? emails.ToArray();
            while (i < eml.Count())
            {
                try
                {
                    // 60 emails run as batches 0–24, 25–49 and 50–59; a batch that throws is
                    // logged and skipped while the rest continue.
                    result.AddRange(CheckEmailsPartial(eml.Skip(i).Take(25)));
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to CheckEmailsPartial: " + e.Message);
                    _logger.Error(e.StackTrace);
                }

                i = i + 25;

            }

            return result;
        }

        /// <summary>
        /// Returns the cached profile when its UserId is set; otherwise it fetches the profile and,
        /// on code 200, also fills _userId and _email. On failure the empty Contact is returned and
        /// a later call retries.
        /// </summary>
        public Contact CurrentUser()
        {
            if (_currentContact.UserId != null) return _currentContact;
            var uri = _url + "user/profile.json";

            var request = new MvxRestRequest(uri) { CookieContainer = _cookies };

            // A direct client call, so no 403 re-login retry applies here.
            var result = Client.MakeSyncRequest(request);

            if (result != null)
            {
                try
                {
                    var response = JsonConvert.DeserializeObject<ProfileResponse>(result);
                    if (response.code == 200)
                    {
                        _currentContact = new Contact()
                        {
                            Name = response.result.fullname,
                            UserId = response.result.userid,
                            Email = response.result.email
                        };
                        _userId = response.result.userid;
                        _email = response.result.email;
                    }
                }
                catch (JsonException e)
                {
                    _logger.Error("GetUserId to zalmeto failed - error({0})", result);
                }
            }

            return _currentContact;
        }

       
        /// <summary>
        /// Hashes the UTF-16 bytes of the device id followed by the current local time in its
        /// default string form, so ids from the same device differ as the time changes.
        /// </summary>
        private string GenerateTrackID()
        {
            var plainTextBytes = System.Text.Encoding.Unicode.GetBytes(_deviceId + DateTime.Now);
            return _cryptUtility.ComputeSha1String(plainTextBytes);
        }
    }
}
