/*
 * Declares loading, cropping, resizing, saving and conversion of images that travel as plain
 * object, so callers and the implementation must agree on the concrete type.
 */
using System;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Plugins.ImageUtilities
{
    public interface IImageUtilities
    {
        /// <summary>
        /// Omitted size bounds default to Int32.MaxValue; defaults on an interface come from the
        /// declared type at compile time, not from the implementing class.
        /// </summary>
        object OpenImageFromPath(string path, int idealWidth = Int32.MaxValue, int idealHeight = Int32.MaxValue);
        object GetThumbnail(string fullImage);
        object ExtractImage(object image, Rectangle rect, int maxWidth = Int32.MaxValue, int maxHeight = Int32.MaxValue);
        object ResizeImage(object image, int maxWidth = Int32.MaxValue, int maxHeight = Int32.MaxValue);
        void SaveImage(object bitmap, string filename, bool grayscale = false);
        object ByteArrayToImage(byte[] data, int width, int height, int newWidth = 0, int newHeight = 0);
        bool SaveFromUrl(string url, string filename);
    }
}
