/*
 * Declares album access that mixes local Album and Photo objects with remote ZalmetoAlbum and
 * ZalmetoPhoto results, and adds conversions from ZalmetoPhoto to Photo and a logger accessor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Repositories
{
    public interface IAlbumRepository
    {
        ICollection<Album> GetAllAlbums();
        /// <summary>
        /// GetAlbumPhotos and FetchAlbumPhotos return Tasks while every other member is
        /// synchronous, so only these two need awaiting.
        /// </summary>
        Task<ICollection<Photo>> GetAlbumPhotos(Album album);

        Task<ICollection<ZalmetoPhoto>> FetchAlbumPhotos(Album album);
        ICollection<ZalmetoAlbum> FetchAllAlbums();
        Album FetchAlbumById(string id);
        void SaveAlbum(Album album);
        void UpdateAlbumMetaData(Album album);
        void DeleteAlbum(Album album);
        Photo ZalmetoPhotoToPhoto(ZalmetoPhoto zalmetoPhoto);
        Photo ZalmetoPhotoToThumbnail(ZalmetoPhoto zalmetoPhoto);
        ILogger GetLogger();
    }
}
