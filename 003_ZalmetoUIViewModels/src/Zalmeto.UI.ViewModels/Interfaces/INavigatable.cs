/*
 * Navigation contract: open a cluster by album id or with photos and a current photo, go back, and
 * optionally open an exchange.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface INavigatable
    {
        void Open(Cluster cluster, string linkOnlineAlbumId);
        void Open(Cluster cluster, System.Collections.Generic.IList<Photo> photos, Photo photo);
        void GoBack();

        bool DataReady { get; set; }
    }

    public interface INavigatableEx : INavigatable
    {
        void OpenExchange(Cluster cluster);
    }
}
