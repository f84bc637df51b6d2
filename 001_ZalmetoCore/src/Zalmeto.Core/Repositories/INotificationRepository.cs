/*
 * Contract for notification storage: list all (optionally refreshing from the server), create or
 * update, look up by id, and delete.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories
{
    public interface INotificationRepository
    {
        ICollection<Notification> GetAllNotifications(bool refreshServer = false);

        void CreateOrUpdate(Notification n);

        Notification Retrieve(string id);

        void Destroy(Notification n);
    }
}
