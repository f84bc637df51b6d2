/*
 * Stores and reads the app's local data (clusters, photos, credentials, contacts, trades, faces,
 * notifications, actions, classifiers and contact requests) in a Siaqodb embedded object database,
 * behind the ILocalDB interface. One database instance is taken from SiaqodbFactory when the
 * provider is built and is shared by every method. Save methods either append a record, upsert it
 * by matching on a key field and then updating by "_id", or delete matches and store again. Most
 * methods call Flush after their writes or queries, and guarded saves log exceptions instead of
 * throwing. Dispose closes that shared instance, so it should be the last call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ActionManager;
using Zalmeto.Core.Plugins.Logging;
using Sqo;

namespace Zalmeto.Core.Plugins.Wpf.LocalDB.Shared
{
    /// <summary>
    /// Each entity type has its own save, fetch and delete methods, and they do not call one
    /// another except where noted. So, for example, deleting a cluster does not touch its photos.
    /// </summary>
    public class SiaqodbProvider : global::Zalmeto.Core.Plugins.LocalDB.ILocalDB, IDisposable
    {
        /// <summary>
        /// Taken once in the constructor and used by every method until Dispose closes it.
        /// </summary>
        private readonly Siaqodb _dbInstance;
        /// <summary>
        /// Used only by the guarded save methods, which log a caught exception and then return
        /// normally.
        /// </summary>
        private readonly ILogger _logger;

        public SiaqodbProvider(ILogger logger)
        {
            _dbInstance = SiaqodbFactory.GetInstance();
            _logger = logger;
        }

        /// <summary>
        /// Appends every item with StoreObject and does no duplicate check, so saving the same item
        /// twice gives two records. If one item throws, the loop stops: the items before it stay
        /// stored and the rest are skipped. The exception is logged, not rethrown.
        /// </summary>
        private void StoreObjects<T>(IEnumerable<T> objects)
        {
            try
            {
                foreach (var obj in objects)
                {
                    _dbInstance.StoreObject(obj);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveObjects: Get Exception : {0}", ex);
            }
            finally
            {
                // In finally, so the items stored before a failure are still flushed.
                _dbInstance.Flush();
            }
        }

        #region Cluster Implementation

        /// <summary>
        /// Unlike SaveCluster, this always appends, so calling it again with clusters that are
        /// already stored creates duplicates.
        /// </summary>
        public void SaveClusters(ICollection<Cluster> clusters)
        {
            StoreObjects(clusters);
        }

        /// <summary>
        /// Upsert keyed on Id. If any stored cluster has the same Id, the record is updated through
        /// its "_id" field; otherwise a new record is stored.
        /// </summary>
        public void SaveCluster(Cluster cluster)
        {
            try
            {
                // The query is lazy; it runs when Any is called on the next line.
                var oldItem = _dbInstance.Cast<Cluster>().Where(cls => cls.Id == cluster.Id);

                if (oldItem.Any())
                {
                    _dbInstance.UpdateObjectBy("_id", cluster);
                }
                else
                {
                    _dbInstance.StoreObject(cluster);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveCluster: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        #endregion

        public void SavePhotos(ICollection<Photo> photos)
        {
            StoreObjects(photos);
        }

        /// <summary>
        /// Same upsert as SaveCluster, but it materializes the matches and takes the first instead
        /// of calling Any. The result is the same: update when one exists, store when none does.
        /// </summary>
        public void SavePhoto(Photo photo)
        {
            try
            {
                var photoQuery = _dbInstance.Cast<Photo>().Where((p => p.Id == photo.Id));
                var sameItems = photoQuery.ToList();
                var sameItem = sameItems.FirstOrDefault();
                if (sameItem != null)
                    _dbInstance.UpdateObjectBy("_id", photo);
                else
                    _dbInstance.StoreObject(photo);
            }
            catch (Exception ex)
            {
                _logger.Error("SavePhoto: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        /// <summary>
        /// LoadAll returns every stored cluster, including those marked IsDeleted by DeleteCluster;
        /// nothing here filters them out.
        /// </summary>
        public ICollection<Cluster> FetchAllClusters()
        {
            var allClusters = _dbInstance.LoadAll<Cluster>();

            return allClusters.ToList();
        }

        public ICollection<Cluster> FetchAllClustersByType(ClusterType type)
        {
            // Lazy query; it is run by ToList after the Flush below.
            var clustersQuery = _dbInstance.Cast<Cluster>().
                Where(cls => cls.Type == type);

            _dbInstance.Flush();

            return clustersQuery.ToList();
        }

        /// <summary>
        /// Exact, case-sensitive match on Title via string.Equals, so "Trip" and "trip" are
        /// different names.
        /// </summary>
        public ICollection<Cluster> FetchClustersByName(string name)
        {
            var clustersQuery = _dbInstance.Cast<Cluster>().
                Where(cluster => cluster.Title.Equals(name));

            var clusters = clustersQuery.ToList();

            _dbInstance.Flush();
            return clusters;
        }

        /// <summary>
        /// Returns the first cluster with this Id, or null when none matches.
        /// </summary>
        public Cluster FetchClusterById(string id)
        {
            var clustersQuery = _dbInstance.Cast<Cluster>().
                Where(cluster => cluster.Id == id);

            var clusters = clustersQuery.ToList();
            var album = clusters.FirstOrDefault();

            _dbInstance.Flush();
            return album;
        }

        /// <summary>
        /// The cluster is looked up by Title, not by Id, and only the first title match is used.
        /// Its Photos list is returned as stored. When no cluster has that title, a new empty list
        /// is returned instead of null.
        /// </summary>
        public ICollection<Photo> FetchPhotoByCluster(Cluster album)
        {
            var photosForContainer = new List<Photo>();

            var clusterQuery = _dbInstance.Cast<Cluster>().
                Where(cluster => cluster.Title.Equals(album.Title));

            if (clusterQuery.Any())
            {
                photosForContainer = clusterQuery.FirstOrDefault().Photos;
            }
            _dbInstance.Flush();
            return photosForContainer;
        }

        /// <summary>
        /// Both bounds are inclusive, so a photo whose TakenDate equals toDate is returned. If
        /// fromDate is later than toDate, no photo can match and the list is empty.
        /// </summary>
        public ICollection<Photo> FetchPhotoByDateRang(DateTime fromDate, DateTime toDate)
        {
            var photoQuery = _dbInstance.Cast<Photo>().
                Where(photo => photo.TakenDate >= fromDate && photo.TakenDate <= toDate);

            var photos = photoQuery.ToList();

            _dbInstance.Flush();
            return photos;
        }

        /// <summary>
        /// Soft delete: the record is kept, flagged IsDeleted, and written back through
        /// SaveCluster's update path. A null argument is ignored.
        /// </summary>
        public void DeleteCluster(Cluster cluster)
        {
            if (cluster == null)
                return;
            cluster.IsDeleted = true;

            SaveCluster(cluster);
        }

        /// <summary>
        /// Flags every stored cluster through DeleteCluster, one save and flush per cluster. No
        /// records are removed, and FetchAllClusters still returns them afterwards.
        /// </summary>
        public void DeleteAllClusters()
        {
            var clusters = FetchAllClusters();
            foreach (var cluster in clusters)
            {
                DeleteCluster(cluster);
            }
        }

        /// <summary>
        /// Distinct removes items that compare equal under Photo's equality; with reference
        /// equality it removes nothing.
        /// </summary>
        public IList<Photo> FetchAllPhotos()
        {
            var photos = _dbInstance.LoadAll<Photo>();
            _dbInstance.Flush();

            return photos.Distinct().ToList();
        }

        /// <summary>
        /// Always appends, so several credentials of one LoginType can pile up.
        /// FetchCredentialByType then picks the last one.
        /// </summary>
        public void SaveCredential(Credential credential)
        {
            try
            {
                _dbInstance.StoreObject(credential);
            }
            catch (Exception ex)
            {
                _logger.Error("SaveCredential: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        /// <summary>
        /// Returns the last matching credential in the query's order, or null when none exists.
        /// </summary>
        public Credential FetchCredentialByType(LoginType type)
        {
            var credentialQuery =
                _dbInstance.Cast<Credential>().
                    Where(c => c.Type == type);

            var credential = credentialQuery.LastOrDefault();

            _dbInstance.Flush();
            return credential;
        }

        /// <summary>
        /// Removes every credential of this type, one per pass. Each pass deletes the last match
        /// and queries again, and the loop ends when the fetch returns null. With three stored
        /// credentials of the type, it makes four fetches and three deletes.
        /// </summary>
        public void RemoveCredentialByType(LoginType type)
        {
            var credential = FetchCredentialByType(type);
            while (credential != null)
            {
                _dbInstance.Delete(credential);
                credential = FetchCredentialByType(type);
            }
        }

        /// <summary>
        /// Null contacts and contacts with a null or empty Email are skipped. A new email is
        /// stored. A known email is updated only when the incoming contact has a Name and the
        /// stored record's Email equals its own Name. Example: stored {Email "a@x", Name "a@x"}
        /// plus incoming Name "Ann" gives an update; stored Name "Bob" leaves the incoming contact
        /// discarded.
        /// </summary>
        public void SaveContacts(ICollection<Contact> contacts)
        {
            try
            {
                foreach (var contact in contacts)
                {

                    if (contact == null)
                    {
                        continue;
                    }

                    var inputEmail = contact.Email;

                    if (!String.IsNullOrEmpty(inputEmail))
                    {
                        // Matching is exact and case-sensitive on Email.
                        var contactQuery = _dbInstance.Cast<Contact>().Where(c => c.Email.Equals(inputEmail));

                        if (contactQuery.Any())
                        {
                            // Only the first stored contact with this email is checked, even if
                            // there are several.
                            var oldItemObject = contactQuery.FirstOrDefault();
                            if (!String.IsNullOrEmpty(contact.Name))
                            {
                                if (oldItemObject.Email.Equals(oldItemObject.Name))
                                {
                                    _dbInstance.UpdateObjectBy("_id", contact);
                                }
                            }

                        }
                        else
                        {
                            _dbInstance.StoreObject(contact);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so contacts after the failing one are not
                // processed. Those processed earlier are still flushed in finally.
                _logger.Error("SaveContacts: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        public ICollection<Contact> FetchContactByType(ContactProvider type)
        {
            var contactQuery = _dbInstance.Cast<Contact>().
                Where(contact => contact.Provider == type);

            // Materializes first, then applies Distinct in memory, which removes items that
            // compare equal under Contact's equality.
            var contact1 = contactQuery.ToList().Distinct().ToList();

            _dbInstance.Flush();
            return contact1;
        }

        public ICollection<Contact> FetchAllContacts()
        {
            var contacts = _dbInstance.LoadAll<Contact>();
            _dbInstance.Flush();
            return contacts.Distinct().ToList();
        }

        public ICollection<Contact> FetchContactsByEmail(string email)
        {
            throw new NotImplementedException();
        }

        public ICollection<Contact> FetchContactsByPhoneNumber(string phoneNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always appends; reads go through FetchExchangedPhotosDate, which takes the last record.
        /// </summary>
        public void SaveExchangedPhotosDate(ExchangedPhotosDate dicObj)
        {
            _dbInstance.StoreObject(dicObj);
        }

        /// <summary>
        /// Loads every stored record and returns the last in load order, or null when the type is
        /// empty.
        /// </summary>
        public ExchangedPhotosDate FetchExchangedPhotosDate()
        {
            var dicObj = _dbInstance.LoadAll<ExchangedPhotosDate>().LastOrDefault();
            _dbInstance.Flush();
            return dicObj;
        }

        /// <summary>
        /// StoreObjects already catches, logs and flushes, so this outer catch and flush add a
        /// second layer around the same work.
        /// </summary>
        public void SaveTrades(ICollection<Trade> trades)
        {
            try
            {
                StoreObjects(trades);
            }
            catch (Exception ex)
            {
                _logger.Error("SaveObjects: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        /// <summary>
        /// Plain append with no duplicate check, guarded and flushed like the other saves.
        /// </summary>
        public void SaveTrade(Trade trade)
        {
            try
            {
                _dbInstance.StoreObject(trade);
            }
            catch (Exception ex)
            {
                _logger.Error("SaveTrade: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        public List<Trade> FetchAllTrades()
        {
            var trades = _dbInstance.LoadAll<Trade>();
            _dbInstance.Flush();
            return trades.ToList();
        }

        /// <summary>
        /// Returns every trade in the given state; the list is empty when none match.
        /// </summary>
        public ICollection<Trade> FetchTradesByState(TradeState state)
        {
            var tradeQuery =
                _dbInstance.Cast<Trade>().
                    Where(trade => trade.TradeState == state);

            var trades = tradeQuery.ToList();

            _dbInstance.Flush();
            return trades;
        }

        public Trade FetchTradeById(Guid id)
        {
            throw new NotImplementedException();
        }


        public bool FetchNewSuggestion(string eventID, string contactID)
        {

            return true;
        }


        /// <summary>
        /// Upsert keyed on Provider: at most one record per ContactProvider is intended. Existence
        /// is checked by Provider, but the update itself matches on "_id". A null argument does
        /// nothing except the flush.
        /// </summary>
        public void SaveImportedContactProvider(ImportedContactProvider contactProvider)
        {
            try
            {
                if (contactProvider != null)
                {
                    var olditem = _dbInstance.Cast<ImportedContactProvider>().
                        Where((provider => provider.Provider == contactProvider.Provider));
                    if (olditem.Any())
                    {
                        _dbInstance.UpdateObjectBy("_id", contactProvider);
                    }
                    else
                    {
                        _dbInstance.StoreObject(contactProvider);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveImportedContactProvider: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        /// <summary>
        /// Only providers flagged IsImported are returned; records with IsImported false are left
        /// out.
        /// </summary>
        public ICollection<ImportedContactProvider> FetchAllImportedContactProvider()
        {
            var importedContactProviders =
                _dbInstance.Cast<ImportedContactProvider>().
                    Where((provider => provider.IsImported));
            _dbInstance.Flush();
            return importedContactProviders.ToList();
        }

        /// <summary>
        /// False when no record exists for the type. Otherwise it is the IsImported flag of the
        /// first match. Example: a stored record {Provider = type, IsImported = false} gives false,
        /// the same as having no record.
        /// </summary>
        public bool IsImportedByContactProvider(ContactProvider type)
        {
            var contactQuery =
                _dbInstance.Cast<ImportedContactProvider>().
                    Where(provider => provider.Provider == type);

            return contactQuery.Any() && contactQuery.FirstOrDefault().IsImported;
        }

        /// <summary>
        /// Plain append with no flush, unlike the guarded saves.
        /// </summary>
        public void SaveFace(Face f)
        {
            _dbInstance.StoreObject(f);
        }

        public ICollection<Face> GetAllFaces()
        {
            var facesQuery = _dbInstance.Cast<Face>().Select(face => face);
            _dbInstance.Flush();
            return facesQuery.ToList();
        }

        public void SaveNotification(NotificationItem item)
        {
            _dbInstance.StoreObject(item);
        }

        /// <summary>
        /// Deletes every stored NotificationItem with the same Id, so duplicates made by repeated
        /// SaveNotification calls for that item are removed too.
        /// </summary>
        public void DeleteNotification(NotificationItem item)
        {
            var notificationQuery = _dbInstance.Cast<NotificationItem>().Where(dbItem => dbItem.Id == item.Id);
            _dbInstance.Flush();

            foreach (var not in notificationQuery)
                _dbInstance.Delete(not);
        }

        /// <summary>
        /// Distinct drops items equal under NotificationItem's equality before the list is
        /// returned.
        /// </summary>
        public ICollection<NotificationItem> GetNotifications()
        {
            var items = _dbInstance.LoadAll<NotificationItem>();
            _dbInstance.Flush();
            return items.Distinct().ToList();
        }

        /// <summary>
        /// Plain append; repeated saves of one item create several records, and DeleteAction
        /// removes them all by Id.
        /// </summary>
        public void SaveAction(ActionItem item)
        {
            _dbInstance.StoreObject(item);
        }

        /// <summary>
        /// Removes every stored ActionItem whose Id matches the given item's Id.
        /// </summary>
        public void DeleteAction(ActionItem item)
        {
            var actionQuery = _dbInstance.Cast<ActionItem>().Where(dbItem => dbItem.Id == item.Id);
            _dbInstance.Flush();

            foreach (var action in actionQuery)
                _dbInstance.Delete(action);
        }

        public ICollection<ActionItem> GetActions()
        {
            var items = _dbInstance.LoadAll<ActionItem>();
            _dbInstance.Flush();
            return items.Distinct().ToList();
        }

        /// <summary>
        /// Delete-then-store keyed on File, so after this call exactly one record exists for that
        /// path, the new one.
        /// </summary>
        public void SaveFaceScanned(FaceScanned fs)
        {
            //at the moment, resave any dupplicates are in the database.
            DeleteFaceScanned(fs);
            _dbInstance.StoreObject(fs);

        }

        /// <summary>
        /// Removes every FaceScanned record whose File equals the given path.
        /// </summary>
        public void DeleteFaceScanned(FaceScanned fs)
        {
            var fsQuery = _dbInstance.Cast<FaceScanned>().Where(dbfs => dbfs.File == fs.File);
            _dbInstance.Flush();

            foreach (var f in fsQuery)
                _dbInstance.Delete(f);
        }

        public IEnumerable<FaceScanned> GetAllScannedFaces()
        {
            var faces = _dbInstance.Cast<FaceScanned>().Select(dbfs => dbfs);
            _dbInstance.Flush();
            return faces.ToList();
        }

        /// <summary>
        /// Returns the first record for this file path, or null when the path has never been
        /// scanned.
        /// </summary>
        public FaceScanned GetFaceScanned(string path)
        {
            var fs = _dbInstance.Cast<FaceScanned>().Where(dbfs => dbfs.File == path);
            _dbInstance.Flush();
            return fs.Any() ? fs.First() : null;
        }

        public void ClearUserSpecificNonDeviceData()
        {

            throw new NotImplementedException();
        }

        public void SaveShare(Share share)
        {
            throw new NotImplementedException();
        }

        public Share FetchShareById(Guid id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Upsert keyed on Email: existence is checked by Email, but the update matches on "_id".
        /// The caught exception is logged and the flush still runs.
        /// </summary>
        public void SaveInviteeContact(InviteeContact inviteeContact)
        {
            try
            {
                var contactQuery = _dbInstance.Cast<InviteeContact>().Where(ic => ic.Email == inviteeContact.Email);

                if (contactQuery.Any())
                {
                    _dbInstance.UpdateObjectBy("_id", inviteeContact);
                }
                else
                {
                    _dbInstance.StoreObject(inviteeContact);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveInviteeContact: Get Exception : {0}", ex);
            }
            finally
            {
                _dbInstance.Flush();
            }
        }

        public ICollection<InviteeContact> FetchAllInviteeContacts()
        {
            var contacts = _dbInstance.LoadAll<InviteeContact>().ToList();

            _dbInstance.Flush();

            return contacts;
        }

        /// <summary>
        /// Returns the first Notification with this Id, or null. SaveNotification relies on this to
        /// find the record it replaces.
        /// </summary>
        public Notification GetNotificationById(string id)
        {
            var notifications = _dbInstance.Cast<Notification>().Where(n => n.Id == id);
            _dbInstance.Flush();
            return notifications.Any() ? notifications.First() : null;
        }

        /// <summary>
        /// Deletes this exact object; unlike the NotificationItem overload, it does not query by Id
        /// and does not flush.
        /// </summary>
        public void DeleteNotification(Notification n)
        {
            _dbInstance.Delete(n);
        }

        /// <summary>
        /// Replace-by-Id: only the first existing record with this Id is deleted before the new one
        /// is stored, so any older duplicates stay in place.
        /// </summary>
        public void SaveNotification(Notification n)
        {
            //check for notifiaction and delete

            var existingNotification = GetNotificationById(n.Id);
            if (null != existingNotification)
            {
                _dbInstance.Delete(existingNotification);
            }

            _dbInstance.StoreObject(n);
        }

        public ICollection<Notification> GetAllNotifications()
        {
            var notifications = _dbInstance.Cast<Notification>().Select(n => n);
            _dbInstance.Flush();
            return notifications.ToList();
        }

        /// <summary>
        /// Replace-by-Id: every classifier with the same Id is deleted before the new one is
        /// stored. This is followed by a flush.
        /// </summary>
        public void UpdateOrSaveClassifier(FaceClassifier classifier)
        {
            DeleteClassifier(classifier);
            _dbInstance.StoreObject(classifier);
            _dbInstance.Flush();
        }

        /// <summary>
        /// Lookup is by UserId, not Id, and returns the first match or null.
        /// </summary>
        public FaceClassifier GetClassifierByUserId(string userId)
        {
            var classifier = _dbInstance.Cast<FaceClassifier>().Where(f => f.UserId == userId);
            _dbInstance.Flush();
            return classifier.Any() ? classifier.First() : null;
        }

        /// <summary>
        /// Flushes after each single delete, so the deletions so far are persisted even if a later
        /// one fails.
        /// </summary>
        public void DeleteClassifier(FaceClassifier classifier)
        {
            var classifierQuery = _dbInstance.Cast<FaceClassifier>().Where(f => f.Id == classifier.Id);
            _dbInstance.Flush();

            foreach (var f in classifierQuery)
            {
                _dbInstance.Delete(f);
                _dbInstance.Flush();
            }
        }

        public IEnumerable<ContactRequest> GetAllContactRequests()
        {
            var contactRequests = _dbInstance.Cast<ContactRequest>().Select(cr => cr);
            _dbInstance.Flush();
            return contactRequests.ToList();
        }

        /// <summary>
        /// Replace-by-Email: every stored request with this Email is removed, then the new one is
        /// stored and flushed.
        /// </summary>
        public void SaveOrCreateContactRequest(ContactRequest contactRequest)
        {
            DeleteContactRequest(contactRequest);
            _dbInstance.StoreObject(contactRequest);
            _dbInstance.Flush();
        }

        public void DeleteContactRequest(ContactRequest contactRequest)
        {
            var contactRequestQuery = _dbInstance.Cast<ContactRequest>().Where(cr => cr.Email == contactRequest.Email);
            _dbInstance.Flush();

            foreach (var c in contactRequestQuery)
            {
                _dbInstance.Delete(c);
                _dbInstance.Flush();
            }
        }

        public void SaveMeFinderPhoto(MeFinderPhoto photo)
        {
            throw new NotImplementedException();
        }

        public void DeleteMeFinderPhoto(MeFinderPhoto photo)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<MeFinderPhoto> FetchAllMeFinderPhotos()
        {
            throw new NotImplementedException();
        }

        public void SaveMeFinderFacePackateItem(MeFinderFacePackageItem item)
        {
            throw new NotImplementedException();
        }

        public void DeleteMeFinderFacePackageItem(MeFinderFacePackageItem item)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<MeFinderFacePackageItem> FetchAllMeFinderFacePackageItems()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Deletes each photo object as given, with no lookup or flush; clusters that list these
        /// photos are not changed.
        /// </summary>
        public void DeletePhotos(List<Photo> photos)
        {
            foreach (var photo in photos)
            {
                _dbInstance.Delete(photo);
            }
        }

        /// <summary>
        /// Drops all stored data of 17 types. This includes TradeLine and TradeShare, which no
        /// other method here reads or writes. No Flush is called.
        /// </summary>
        public void DeleteAllContent()
        {
            _dbInstance.DropType<Photo>();
            _dbInstance.DropType<Cluster>();
            _dbInstance.DropType<Credential>();
            _dbInstance.DropType<Contact>();
            _dbInstance.DropType<Trade>();
            _dbInstance.DropType<TradeLine>();
            _dbInstance.DropType<TradeShare>();
            _dbInstance.DropType<ImportedContactProvider>();
            _dbInstance.DropType<ExchangedPhotosDate>();
            _dbInstance.DropType<Face>();
            _dbInstance.DropType<NotificationItem>();
            _dbInstance.DropType<FaceScanned>();
            _dbInstance.DropType<InviteeContact>();
            _dbInstance.DropType<Notification>();
            _dbInstance.DropType<FaceClassifier>();
            _dbInstance.DropType<ContactRequest>();
            _dbInstance.DropType<ActionItem>();
        }

        /// <summary>
        /// Closes the shared instance taken in the constructor; every later call on this provider
        /// uses the closed database.
        /// </summary>
        public void Dispose()
        {
            _dbInstance.Close();
        }
    }
}
