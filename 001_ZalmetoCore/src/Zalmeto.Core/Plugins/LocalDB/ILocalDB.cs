/*
 * Declares the local store as one disposable interface, with save, fetch and delete calls for
 * clusters, photos, credentials, contacts, trades, faces, notifications, actions, scanned faces,
 * shares, classifiers, contact requests and MeFinder items. Because it extends IDisposable, an
 * instance can sit in a using block and should be disposed when done. Clusters, photos and trades
 * each have both a single-item save and a collection save; the other entities are mostly saved one
 * at a time.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ActionManager;

namespace Zalmeto.Core.Plugins.LocalDB
{
    public interface ILocalDB : IDisposable
    {
        void SaveClusters(ICollection<Cluster> clusters);
        void SaveCluster(Cluster cluster);
        void SavePhotos(ICollection<Photo> photos);
        void SavePhoto(Photo photo);
        ICollection<Cluster> FetchAllClusters();
        ICollection<Cluster> FetchAllClustersByType(ClusterType type);
        ICollection<Cluster> FetchClustersByName(string name);
        /// <summary>
        /// FetchClusterById returns one Cluster while FetchClustersByName returns a collection, so
        /// this contract does not treat cluster names as unique.
        /// </summary>
        Cluster FetchClusterById(string id);
        ICollection<Photo> FetchPhotoByCluster(Cluster album);
        /// <summary>
        /// FetchPhotoByDateRang takes fromDate then toDate; because both parameters are DateTime,
        /// passing them in the wrong order still compiles.
        /// </summary>
        ICollection<Photo> FetchPhotoByDateRang(DateTime fromDate, DateTime toDate);

        void DeleteCluster(Cluster cluster);
        /// <summary>
        /// DeleteAllClusters, DeleteAllContent and ClearUserSpecificNonDeviceData are separate bulk
        /// removals, so pick the one whose scope you need.
        /// </summary>
        void DeleteAllClusters();
        void DeleteAllContent();
        /// <summary>
        /// FetchAllPhotos returns IList while the other photo fetches return ICollection, so only
        /// this one offers indexed access.
        /// </summary>
        IList<Photo> FetchAllPhotos();
        void SaveCredential(Credential credential);
        Credential FetchCredentialByType(LoginType type);
        void RemoveCredentialByType(LoginType type);
        void SaveContacts(ICollection<Contact> contacts);
        ICollection<Contact> FetchContactByType(ContactProvider type);
        ICollection<Contact> FetchAllContacts();
        ICollection<Contact> FetchContactsByEmail (string email);
        ICollection<Contact> FetchContactsByPhoneNumber(string phoneNumber);
        void SaveExchangedPhotosDate(ExchangedPhotosDate dicObj);
        ExchangedPhotosDate FetchExchangedPhotosDate();
        void SaveTrades(ICollection<Trade> trades);
        void SaveTrade(Trade trade);
        /// <summary>
        /// FetchAllTrades returns a concrete List&lt;Trade&gt;, which ties implementations to that
        /// type and gives callers a mutable list.
        /// </summary>
        List<Trade> FetchAllTrades();
        ICollection<Trade> FetchTradesByState(TradeState state);
        /// <summary>
        /// FetchNewSuggestion answers with a bool for a cluster id and contact id pair rather than
        /// returning a suggestion object.
        /// </summary>
        bool FetchNewSuggestion(string clusterID, string contactID);
        void SaveImportedContactProvider(ImportedContactProvider contactProvider);
        ICollection<ImportedContactProvider> FetchAllImportedContactProvider();
        bool IsImportedByContactProvider(ContactProvider type);
        void SaveFace(Face f);
        ICollection<Face> GetAllFaces();
        /// <summary>
        /// SaveNotification and DeleteNotification are each overloaded for NotificationItem and
        /// Notification; the compiler chooses the overload from the argument's static type.
        /// </summary>
        void SaveNotification(NotificationItem item);
        void DeleteNotification(NotificationItem item);
        ICollection<NotificationItem> GetNotifications();
        void SaveAction(ActionItem item);
        void DeleteAction(ActionItem item);
        ICollection<ActionItem> GetActions();
        void SaveFaceScanned(FaceScanned fs);
        void DeleteFaceScanned(FaceScanned fs);
        IEnumerable<FaceScanned> GetAllScannedFaces();
        /// <summary>
        /// GetFaceScanned looks up a single record by a path string, while GetAllScannedFaces
        /// yields every record.
        /// </summary>
        FaceScanned GetFaceScanned(string path);
        void ClearUserSpecificNonDeviceData();
        void SaveShare(Share share);
        Share FetchShareById(Guid id);
        void SaveInviteeContact(InviteeContact inviteeContact);
        ICollection<InviteeContact> FetchAllInviteeContacts();
        void SaveNotification(Notification n);
        void DeleteNotification(Notification n);
        ICollection<Notification> GetAllNotifications();
        Notification GetNotificationById(string id);
        /// <summary>
        /// UpdateOrSaveClassifier covers both insert and update in one call, and
        /// GetClassifierByUserId returns a single classifier for each user id.
        /// </summary>
        void UpdateOrSaveClassifier(FaceClassifier classifier);
        FaceClassifier GetClassifierByUserId(string userId);
        void DeleteClassifier(FaceClassifier classifier);
        IEnumerable<ContactRequest> GetAllContactRequests();
        void SaveOrCreateContactRequest(ContactRequest contactRequest);
        void DeleteContactRequest(ContactRequest contactRequest);
        void SaveMeFinderPhoto(MeFinderPhoto photo);
        void DeleteMeFinderPhoto(MeFinderPhoto photo);
        IEnumerable<MeFinderPhoto> FetchAllMeFinderPhotos();
        /// <summary>
        /// This save is spelled SaveMeFinderFacePackateItem while its delete is
        /// DeleteMeFinderFacePackageItem, so search for both spellings when tracing package items.
        /// </summary>
        void SaveMeFinderFacePackateItem(MeFinderFacePackageItem item);
        void DeleteMeFinderFacePackageItem(MeFinderFacePackageItem item);
        IEnumerable<MeFinderFacePackageItem> FetchAllMeFinderFacePackageItems();
        /// <summary>
        /// DeletePhotos takes List&lt;Photo&gt;, not ICollection like SavePhotos, so callers that
        /// hold another collection type must convert it first.
        /// </summary>
        void DeletePhotos(List<Photo> photos);
    }
}
