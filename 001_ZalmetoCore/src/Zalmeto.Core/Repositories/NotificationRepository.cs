/*
 * Keeps notifications in the local database and syncs them with the remote service on demand.
 * Reads, saves and lookups go only to the local store. A server refresh runs only when
 * GetAllNotifications is called with true. The refresh marks each unconsumed notification as
 * consumed on the server and saves every fetched one locally. If any were unconsumed, it then
 * publishes one message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmeto.Core.Repositories.Messages;
using Zalmeto.Core.Models;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;

namespace Zalmeto.Core.Repositories
{
	public class NotificationRepository : INotificationRepository
	{
		private readonly IZalmetoService _zalmetoService;
		private readonly ILocalDB _localDb;
		private readonly IMvxMessenger _messenger;

		public NotificationRepository(IZalmetoService zalmetoService, ILocalDB localDb, IMvxMessenger messenger)
		{
			this._zalmetoService = zalmetoService;
			this._localDb = localDb;
            this._messenger = messenger;
		}

		#region IRepository implementation

		public ICollection<Notification> GetAllNotifications(bool refreshServer = false)
		{
			// The refresh runs before the read, so the returned list includes anything just
			// fetched.
			if (refreshServer) {
				RefreshFromServer();
			}
			return _localDb.GetAllNotifications();
		}

		public void CreateOrUpdate(Notification n)
		{
			_localDb.SaveNotification(n);
		}

		public Notification Retrieve(string id)
		{
			return _localDb.GetNotificationById(id);
		}

		public void Destroy(Notification n)
		{
			// The server is updated first. If that call throws, the local copy is not deleted.
			_zalmetoService.UpdateNotificationStatus(n.Id, ZalmetoNotificationStatus.Consumed);
			_localDb.DeleteNotification(n);
		}

		#endregion

		private void RefreshFromServer()
		{
			var unconsummedNotifications = new List<Notification>();

			// Retrieve notifications
			var notifications = _zalmetoService.GetAllNotifications();
			var notificationsObj = notifications.Select (n => new Notification (n)).ToList ();

			foreach (var n in notificationsObj) {
				// Mark notification as sync with the server
				if (n.Status != ZalmetoNotificationStatus.Consumed) {
					unconsummedNotifications.Add(n);
					n.Status = ZalmetoNotificationStatus.Consumed;
					_zalmetoService.UpdateNotificationStatus (n.Id, n.Status);
				}

				// Save notifications in the datababse
				_localDb.SaveNotification (n);
			}

			// A message is published only when something new arrived. Its count is the whole local
			// total read after all the saves, not the number of new notifications.
			if (unconsummedNotifications.Count > 0) {
				_messenger.Publish (new NotificationReceivedMessage (this, unconsummedNotifications, _localDb.GetAllNotifications ().Count));
			}
		}
	}
}
