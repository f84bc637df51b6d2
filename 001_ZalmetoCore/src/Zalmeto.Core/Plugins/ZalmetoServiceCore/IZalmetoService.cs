/*
 * Declares the client for the remote service, along with its notification, status and invite
 * enums. Its calls cover account creation and login, photo and album fetch and upload, trades,
 * contacts and invites, notifications, comments, classifiers and update checks. Every member
 * except SendInvite is synchronous and reports through a bool or a returned object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.ZalmetoServiceCore
{
    /// <summary>
    /// Values are set explicitly to 0, 1 and 2, so reordering the members does not change the
    /// stored or transmitted numbers.
    /// </summary>
    public enum ZalmetoNotificationType
    {
        ConnectionRequest = 0,
        Recommendation = 1,
        Trade = 2
    }

    public enum ZalmetoNotificationStatus
    {
        Created = 0,
        Pushed = 1,
        Consumed = 2
    }

    /// <summary>
    /// The distinct values are invited 0, accepted 1, ignored 2, all 3, Pending 4 and Responded 5;
    /// Accepted aliases 1, and both Ignored and Expired equal 2, so a stored Expired reads back the
    /// same as Ignored.
    /// </summary>
    public enum InviteContactStatus
    {
        invited = 0,
        accepted = 1,
        ignored = 2,
        all = 3,
        Pending = 4,
        Accepted = accepted,
        Ignored = ignored,
        Responded = 5,
        Expired = ignored
    }

    public interface IZalmetoService
    {
        bool CanConnectServer { get; }
        bool NewAccount { get; set; }
        /// <summary>
        /// The defaults "PC", "free_account" and "PF" are compiled into each call site that omits
        /// them, so a changed default reaches only callers that are recompiled.
        /// </summary>
        LoginResult CreateAccount(string name, string email, string password, bool isOptin = false,
            string terminal = "PC", string planid = "free_account", string refer = "PF");
        /// <summary>
        /// Login takes appid and appver explicitly; IConfiguration also exposes values named AppId
        /// and AppVer.
        /// </summary>
        LoginResult Login(string email, string password, string appid, string appver, string terminal = "PC");
        string GetUserId();
        bool IsOptIn();
        bool UpdateOptIn(bool isOptin);
        bool UpdateAutoBackupStatus(bool isOn);
        LoginResult LoginWithToken(string token, string terminal = "PC");
        string UploadPhoto(Photo photo);
        void AcceptAll();
        bool ReportTrade(Trade trade);
        ICollection<ZalmetoTrade> FetchAllMatches();
        ICollection<ZalmetoTrade> FetchAllMachineMatches();
        bool SendReminderEmail(Contact contact, string message, string sampleThumbnail,
            int count);
        string GetLongJumpUrl(string token, string dst = null);
        string GetBaseUrl();
        string GetPhotoDisplayUrl(string id, int width, int height);
        ICollection<ZalmetoPhoto> FetchPhotos(string albumId = null);
        /// <summary>
        /// Both period bounds are nullable and default to null, so either one can be omitted.
        /// </summary>
        ICollection<zalmetoPhotoIdWithDate> FetchPhotosIdInPeriod(DateTime? start = null, DateTime? end = null);
        ZalmetoPhoto FetchPhotoById(string id);
        ICollection<ZalmetoAlbum> FetchAllAlbums();
        ICollection<ZalmetoPhoto> FetchAlbumPhotos(string albumId);
        ICollection<YearMonth> FetchYearMonthHasPhotos();
        ICollection<Group> FetchGroups();
        ICollection<ZalmetoContact> FetchContactInGroup(string group);
        bool DeleteClusterMetadata(Cluster cluster);
        ZalmetoAnalytics FetchAnalyticsCrossPlatformData();
        /// <summary>
        /// count defaults to 4, and start and end default to null, as in FetchPhotosIdInPeriod.
        /// </summary>
        ICollection<ZalmetoAlbumWithPreviews> FetchAllAlbumsWithPreviews(DateTime? start = null, DateTime? end = null,
            int count = 4);
        ICollection<ZalmetoPhotoComment> FetchAllCommentsForPhoto(string zalmetoId, string pid);
        bool AddCommentsForPhoto(string pid, string comment);
        List<ZalmetoNotification> GetAllNotifications();
        bool UpdateNotificationStatus(string notificationId, ZalmetoNotificationStatus status);
        bool UpdateCluster(Cluster cluster);
        bool UpdatePhoto(Photo photo);
        bool RotatePhoto(Photo photo);
        bool DownloadPhoto(Photo photo, string path);
        bool DownloadMultiplePhotos(List<Photo> photos, string path);
        List<ZalmetoBririroContact> FetchAllBririroContacts();
        List<ShareFriend> FetchAllShareFriends();
        List<SimpleContact> FetchAllNewBririroContactsAfter(DateTime time);
        /// <summary>
        /// In these three exchanged-photo fetches, receiveOnly defaults to false and pageSize to
        /// 100.
        /// </summary>
        List<ZalmetoExcahngedPhoto> FetchExchangedPhotosForContact(string contactid, bool receiveOnly = false,
            int pageSize = 100);
        List<ZalmetoSharedObj> FetchExchangedPhotosForContactEmail(string email, bool receiveOnly = false,
            int pageSize = 100);
        List<ZalmetoSharedObj> FetchExchangedPhotosForContactUid(string email, bool receiveOnly = false,
            int pageSize = 100);
        /// <summary>
        /// SendInvite is the only member that returns a Task, so await it or observe it so that a
        /// fault is not lost.
        /// </summary>
        Task<bool> SendInvite(IEnumerable<Contact> contacts, string message);
        List<InviteContact> FetchSentInvites(InviteContactStatus status);
        List<InviteContact> FetchReceivedInvites(InviteContactStatus status, DateTime? afterTime);
        List<UsersOnZalmetoUser> FetchConnectedUsers();
        bool UpdateReceivedInvite(string response, string userId, string type);
        bool ReportException(Exception exception);
        bool CheckEmail(string email);
        /// <summary>
        /// CheckEmails is the batch form of CheckEmail: it takes a sequence of strings and returns
        /// a sequence of strings rather than a bool.
        /// </summary>
        IEnumerable<string> CheckEmails(IEnumerable<string> emails);
        Contact CurrentUser();
        /// <summary>
        /// This variant pages by an explicit page number and signals further pages through the out
        /// hasMore flag, unlike the pageSize-based fetches above.
        /// </summary>
        IEnumerable<ZalmetoExcahngedPhoto> FetchExchangedPhotosForContact2(string contactid, int page, out bool hasMore);
        bool UploadMeClassifier(string filename);
        bool SetFavourite(Photo photo);
        bool RemoveFavourite(Photo photo);
        PasswordResetResponse ResetPassword(string email);
        bool AttachClassifier(string id);
        bool RegisterDeviceForPushNotification(string deviceId, string platform, string token);
        bool ConnectWithContacts(List<Contact> recipients);
        bool RespondToConnectionRequest(string email, bool accept = true);
        VersionStatus CheckUpdateVersion(string appid, string appver);
        bool DownloadFile(string link, string path);
        IEnumerable<UsersOnZalmetoUser> VerifyZalmetoAccounts(IEnumerable<Contact> contacts, ContactProvider type);
        List<ZalmetoTrade2> FetchAllTrades();
        List<ZalmetoPendingTrade> FetchPendingTrades();
        List<ZalmetoRecommandation> FetchSuggestions();
        bool UploadPhotoMetaData(IEnumerable<Photo> photos);
        bool DeletePhotoMetaData(IEnumerable<Photo> photos);
        /// <summary>
        /// StartShare takes two flags, istrade and isRecommand, together with a cluster id and a
        /// server id, and returns ZalmetoShares.
        /// </summary>
        ZalmetoShares StartShare(Share share, bool istrade, bool isRecommand, string clusterId, string serverId);
    }
}
