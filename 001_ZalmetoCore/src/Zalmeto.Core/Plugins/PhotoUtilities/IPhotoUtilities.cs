/*
 * Declares stream resizing, rotating a file by an angle, folder renaming, and read-only Width and
 * Height; Resize defaults width to 0 and height to -1.
 */
using System.IO;

namespace Zalmeto.Core.Plugins.PhotoUtilities
{
    public interface IPhotoUtilities
    {
        bool Resize(Stream original, Stream destination, int width = 0, int height = -1);
        bool RotateImage(string path, int rotateAngle);
        bool RenameFolder(string from, string to);
        int Width { get; }
        int Height { get;  }
    }
}
