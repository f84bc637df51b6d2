/*
 * Declares a try-pattern lookup that returns bool and hands the thumbnail path out by id and size,
 * plus deletion by id.
 */
namespace Zalmeto.Core.Plugins.ThumbnailCache
{
    public interface IThumbnailCache
    {
        bool TryGetThumbnail(string id, int size, out string path);
        void DeleteThumbnails(string id);
    }
}
