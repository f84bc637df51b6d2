/*
 * Reply shapes for service calls, with no logic of their own. Most classes derive from Response,
 * inheriting message and code, and add one result property whose type depends on the call. A
 * caller picks the subclass that matches the call, reads the typed result, and checks code and
 * message the same way on every subclass. FacebookLoginResponse, ZalmetoAlbums and several helper
 * classes stand outside Response and only group nested data.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    /// <summary>
    /// code and message are plain values with no success rule attached here, so what a given code
    /// means is left to the caller.
    /// </summary>
    public class Response {
        public string message { get; set; }
        public int code { get; set; }
    }

    public class LoginResponse : Response {
        public SigninToken result { get; set; }
    }

    /// <summary>
    /// This differs from LoginResponse only in its result type, so the caller must choose which
    /// class to read a login reply into.
    /// </summary>
    public class LoginFailResponse : Response {
        public SigninFailToken result { get; set; }
    }

    public class OptinResponse : Response {
        public OptinStatus result { get; set; }
    }

    public class FacebookLoginResponse {
        public FacebookToken token { get; set; }
    }

    public class PhotoVerifyResponse : Response {
        public PhotoVerify result { get; set; }
    }

    public class ProfileResponse : Response {
        public ZalmetoAccount result { get; set; }
    }

    /// <summary>
    /// UploadResponse returns a ZalmetoPhotoNew. UploadPhotoResponse and FetchPhotoResponse have
    /// the same shape, each with a ZalmetoPhoto.
    /// </summary>
    public class UploadResponse : Response {
        public ZalmetoPhotoNew result { get; set; }
    }

    public class UploadPhotoResponse : Response {
        public ZalmetoPhoto result { get; set; }
    }

    public class FetchPhotoResponse : Response {
        public ZalmetoPhoto result { get; set; }
    }

    public class FetchPhotoListResponse : Response {
        public ICollection<ZalmetoPhoto> result { get; set; }
    }

    /// <summary>
    /// This derives from Response like the others despite lacking the Response suffix.
    /// </summary>
    public class FetchPhotosInPeriod : Response {
        public zalmetoPhotosInPeriod result { get; set; }
    }

    public class GetPhotoDisplayUrlResponse : Response {
        public string result { get; set; }
    }

    /// <summary>
    /// There is no result property here. cluster_id and a single results string take its place, so
    /// code that reads result generically cannot use this class.
    /// </summary>
    public class TradeResponse : Response {
        public string cluster_id { get; set; }
        public string results { get; set; }
    }

    public class SharePhotosResponse : Response {
        public ZalmetoShares result { get; set; }
    }

    public class QueryMatchesResponse : Response {
        public ZalmetoClusters result { get; set; }
    }

    /// <summary>
    /// Albums come back as a flat collection of paged ZalmetoAlbum objects.
    /// AlbumsWithPreviewsResponse instead nests its list one level deeper, as result.albums.
    /// </summary>
    public class AlbumsResponse : Response {
        public ICollection<ZalmetoAlbum> result { get; set; }
    }

    public class ZalmetoAlbums
    {
        public List<ZalmetoAlbumWithPreviews> albums { get; set; }
    }

    /// <summary>
    /// The list is reached as result.notifications, so a null result and a null list both need
    /// handling.
    /// </summary>
    public class NotificationsResponse : Response
    {
        public ZalmetoNotificationResult result { get; set; }
    }

    public class ZalmetoNotificationResult
    {
        public List<ZalmetoNotification> notifications { get; set; }
    }

    public class ZalmetoNotification
    {
        public string id { get; set; }
        public string owner { get; set; }
        public string type { get; set; }
        public string text { get; set; }
        public string extra { get; set; }
        public ZalmetoNotificationStatus status { get; set; }
    }

    public class AlbumsWithPreviewsResponse : Response
    {
        public ZalmetoAlbums result { get; set; }
    }

    public class FetchAllCommentsForPhotoResponse : Response
    {
        public ZalmetoComments result { get; set; }
    }

    /// <summary>
    /// The contacts list is the result itself. FetchAllNewBririroContactsAfterResponse wraps its
    /// list in a contacts property instead.
    /// </summary>
    public class FetchAllBririroContactsResponse : Response
    {
        public List<ZalmetoBririroContact> result { get; set; }
    }

    public class FetchAllShareFriendsResponse : Response
    {
        public ShareFriends result { get; set; }
    }

    public class FetchInviteContactsResponse : Response
    {
        public InviteContacts result { get; set; }
    }

    public class FetchConnectedUsersResponse : Response
    {
        public ConnectedUsers result { get; set; }
    }

    public class SimpleContact
    {
        public string fullname { get; set; }
        public string email { get; set; }
    }

    public class AllNewBririroContactsAfterResults
    {
        public List<SimpleContact> contacts { get; set; }
    }

    public class FetchAllNewBririroContactsAfterResponse : Response
    {
        public AllNewBririroContactsAfterResults result { get; set; }
    }

    public class S3Config
    {
        public string awsUploadBucket { get; set; }
        public string awsUploadPath { get; set; }
        public string awsUploadKey { get; set; }
        public string awsUploadSecret { get; set; }
    }

    public class FetchS3ConfigResponse : Response
    {
        public S3Config result { get; set; }
    }

    public class FetchExchangedPhotosForContactResponse : Response
    {
        public List<ZalmetoExcahngedPhoto> result { get; set; }
    }

    public class FetchExchangedPhotosForShareFriendResponse : Response
    {
        public ZalmetoSharedPhotos result { get; set; }
    }

    public class ZalmetoAnalyticsResponse : Response
    {
        public ZalmetoAnalytics result { get; set; }
    }

    /// <summary>
    /// A bool result defaults to false when the field is not set, so an unset value cannot be told
    /// apart from an explicit false.
    /// </summary>
    public class FavouriteResponse : Response
    {
        public bool result { get; set; }
    }

    public class PasswordResetResponse : Response
    {
        public bool result { get; set; }
    }

    public class UsersOnZalmetoResponse : Response
    {
        public UsersOnZalmetoResult result { get; set; }
    }

    /// <summary>
    /// This message is separate from the outer Response.message, and the two may differ. users is
    /// an IEnumerable, so it may be enumerated lazily and has no Count.
    /// </summary>
    public class UsersOnZalmetoResult
    {
        public string message { get; set; }
        public string version { get; set; }
        public string queryTime { get; set; }
        public IEnumerable<UsersOnZalmetoUser> users { get; set; }
    }

    public class UsersOnZalmetoUser
    {
        public string uid { get; set; }
        public string email { get; set; }
        public string fullname { get; set; }
        public string facebookId { get; set; }
    }

}
