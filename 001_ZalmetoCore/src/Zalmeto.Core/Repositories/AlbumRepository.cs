/*
 * Turns albums and photos from the Zalmeto service into the app's Album and Photo models. The
 * album list is fetched synchronously once and cached in _allAlbums, and FetchAlbumById searches
 * that cache. Album photos are fetched on a background task and then mapped one by one. Photo
 * mapping turns a Unix-seconds date string into local time, and a Url is set only when pathBase is
 * an absolute http or https address.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Logging;
using System.Linq;
using System.Collections.ObjectModel;
namespace Zalmeto.Core.Repositories
{
    public class AlbumRepository : IAlbumRepository
    {
        private readonly IZalmetoService _zalmeto;
        private readonly ILocalDB _localDb;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the album list after its first load; it is not refreshed afterwards.
        /// </summary>
        private ICollection<Album> _allAlbums;

        public AlbumRepository(IZalmetoService zalmeto, ILocalDB db, ILogger logger)
        {
            _zalmeto=zalmeto;
            _localDb=db;
            _logger = logger;
        }

        public async Task<ICollection<Photo>> GetAlbumPhotos(Album album)
        {
            _logger.Debug("Fetching album photos for album : " + album.Id);
            // Resolves to an empty list without calling the service when the album has no id.
            var kPhotos= await FetchAlbumPhotos(album);
             _logger.Debug("Found total " + kPhotos.Count + " photos ");
                var photos = new System.Collections.ObjectModel.Collection<Photo>();
                foreach (var item in kPhotos)
                {
                    photos.Add(ZalmetoPhotoToPhoto(item));
                }
                 _logger.Debug("Found " + photos.Count + " photos in album");
           return photos;

        }

        public Photo ZalmetoPhotoToPhoto(ZalmetoPhoto zalmetoPhoto)
        {
            if (null == zalmetoPhoto)
                return null;

            // dateTaken is read as seconds since the Unix epoch, so "86400" gives 2 January 1970
            // UTC, converted to local time; long.Parse throws if the string is null or not
            // numeric.
            var photo = new Photo
            {
                Id = zalmetoPhoto.id,
                CreateDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(long.Parse(zalmetoPhoto.dateTaken)).ToLocalTime(),
                ZalmetoId = zalmetoPhoto.id,
                Name = zalmetoPhoto.title,

            };

            // When pathBase is not an http or https address, Url is left unset; a null pathBase
            // throws here.
            if (zalmetoPhoto.pathBase.StartsWith("http://") || zalmetoPhoto.pathBase.StartsWith("https://"))
            {
                photo.Url = zalmetoPhoto.pathBase;
            }
            return photo;
        }

        public Photo ZalmetoPhotoToThumbnail(ZalmetoPhoto zalmetoPhoto)
        {
            if (null == zalmetoPhoto)
                return null;

            var thumb = new Photo
            {
                Id = zalmetoPhoto.id,
                CreateDate = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(long.Parse(zalmetoPhoto.dateTaken)).ToLocalTime(),
                ZalmetoId = zalmetoPhoto.id,
                Name = zalmetoPhoto.title,

            };

            // The check is made on pathBase, but the thumbnail's Url takes the 100x100 path
            // instead.
            if (zalmetoPhoto.pathBase.StartsWith("http://") || zalmetoPhoto.pathBase.StartsWith("https://"))
            {
                thumb.Url = zalmetoPhoto.path100x100CR;
            }
            return thumb;
        }

        public ICollection<Album> GetAllAlbums()
        {
            // The first call blocks on the synchronous service fetch, and later calls return the
            // same collection, even when it came back empty.
            if (_allAlbums == null)
            {
                _allAlbums = new System.Collections.ObjectModel.Collection<Album>();
                var kAlbums = FetchAllAlbums();
                foreach (var item in kAlbums.Select(kooboodlAlbumToAlbum))
                {
                    _allAlbums.Add(item);
                }
            }
            return _allAlbums;
        }

        public Task<ICollection<ZalmetoPhoto>> FetchAlbumPhotos(Album album)
        {
            _logger.Debug("Fetchin album photos from zalmeto service");
            if (!string.IsNullOrEmpty(album.Id))
            {
                 _logger.Debug("album id : " + album.Id);
                // The blocking service call runs on the thread pool, so the caller awaiting the
                // task is not held up.
                return Task<ICollection<ZalmetoPhoto>>.Factory.StartNew(() =>
               {
                   var ks=_zalmeto.FetchAlbumPhotos(album.Id);
                   _logger.Debug("Fetched " + ks.Count + " photos ");
                   return ks;
               });

            }
            return Task.FromResult<ICollection<ZalmetoPhoto>>(new List<ZalmetoPhoto>());
        }

        Album kooboodlAlbumToAlbum(ZalmetoAlbum kAlbum)
        {
            // The cover is never null: an album without a cover still gets an empty Photo.
            Photo thumb = new Photo();
            if (kAlbum.cover != null)
            {
                thumb.Id = kAlbum.cover.id;
                thumb.Path = kAlbum.cover.pathBase;
            }
            var album = new Album()
            {
                Id = kAlbum.id,
                Name = kAlbum.name,
                Owner = kAlbum.owner,
                Count = kAlbum.count,
                Groups = kAlbum.groups,
                Cover = thumb

            };

            return album;
        }

        public ICollection<ZalmetoAlbum> FetchAllAlbums()
        {
            return _zalmeto.FetchAllAlbums();
        }


        public Album FetchAlbumById(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;

            // Because the lookup uses the cached list, an album added on the server after the
            // first load is not found.
            return GetAllAlbums().FirstOrDefault(a => a.Id == id);
        }

        public void SaveAlbum(Album album)
        {
        }

        public void UpdateAlbumMetaData(Album album)
        {
        }

        public void DeleteAlbum(Album album)
        {
        }

        public Plugins.Logging.ILogger GetLogger()
        {
            return _logger;
        }
    }
}
