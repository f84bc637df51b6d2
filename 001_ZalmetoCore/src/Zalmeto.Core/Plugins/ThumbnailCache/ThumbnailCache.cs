/*
 * Maps a photo id and a pixel size to a file path under a thumbnails folder in the app data
 * directory, and deletes every cached size for an id. Each id gets its own subfolder, named with
 * ':' replaced by '0' and '\' by '_', and each size is a file named by its number.
 */
using System;
using Zalmeto.Core.Plugins.Configuration;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.ThumbnailCache
{
    public class ThumbnailCache : IThumbnailCache
    {
        private const string THUMBNAILS_FOLDER_NAME = "thumbnails";
        private readonly IMvxFileStore _fileStore;
        private readonly string _folder;
      
        public ThumbnailCache(IConfiguration config, IMvxFileStore fileStore)
        {
            _fileStore = fileStore;
            _folder = _fileStore.PathCombine(config.AppDataPath, THUMBNAILS_FOLDER_NAME);
            fileStore.EnsureFolderExists(_folder);
           
        }

        public bool TryGetThumbnail(string id, int size,out string path)
        {
            var folder = _fileStore.PathCombine(_folder, id.Replace(':', '0').Replace('\\', '_'));
            // The id folder is created even on a lookup, so a caller can write a missing thumbnail
            // straight to the returned path; example: id "C:\a" and size 100 give
            // thumbnails/C0_a/100.
            _fileStore.EnsureFolderExists(folder);
            path = _fileStore.PathCombine(folder, size.ToString());
            return _fileStore.Exists(path);
        }

        public void DeleteThumbnails(string id)
        {
            var folder = _fileStore.PathCombine(_folder, id.Replace(':', '0').Replace('\\', '_'));
            _fileStore.DeleteFolder(folder,true);
        }
    }
}
