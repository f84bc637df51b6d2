/*
 * Desktop image and folder operations built on System.Drawing: shrinking a photo stream into a
 * JPEG, rotating an image file on disk by quarter turns, and moving a folder. Each operation
 * returns false for the errors it catches instead of throwing. Resize stores the size it settled
 * on in Width and Height, and the caller reads them after the call. These are shared instance
 * state, so two calls on one instance overwrite each other's values.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Zalmeto.Core.Plugins.PhotoUtilities;

namespace Zalmeto.Core.Plugins.Wpf.PhotoUtilities
{
    public class WpfPhotoUtilities : IPhotoUtilities
    {
        // Longest side of an uploaded photo when the caller gives no size.
        private const int DefaultMaxSize = 2048;

        public int Width { get; private set; }

        public int Height { get; private set; }

        // Writes a smaller JPEG of original to destination. Returns false, with original rewound, when the photo already
        // fits (Width/Height are then its own size) or cannot be read; the caller then uploads the original.
        public bool Resize(Stream original, Stream destination, int width = 0, int height = -1)
        {
            // Saved so the source can be rewound to where the caller left it. A stream that cannot
            // seek throws here.
            var start = original.Position;
            // Cleared first, so a failed read leaves 0×0 rather than the previous call's size.
            Width = 0;
            Height = 0;
            try
            {
                // Image.FromStream throws ArgumentException for data it cannot read as an image,
                // and the catch below turns that into false.
                using (var image = Image.FromStream(original))
                {
                    // With no width given, both sides are capped at DefaultMaxSize. With only a
                    // width, the height is unbounded. With both, each caps its own side. Zero or a
                    // negative value counts as not given.
                    var maxWidth = width > 0 ? width : DefaultMaxSize;
                    var maxHeight = height > 0 ? height : (width > 0 ? int.MaxValue : DefaultMaxSize);
                    // The smaller ratio keeps the aspect ratio. A 4000×3000 photo with default
                    // bounds gives min(2048/4000, 2048/3000) = 0.512, so the result is 2048×1536.
                    var scale = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
                    // A scale of 1 or more means the photo already fits, so it is never enlarged.
                    if (scale >= 1)
                    {
                        Width = image.Width;
                        Height = image.Height;
                        original.Position = start;
                        return false;
                    }
                    // Rounded, with a floor of 1 pixel so that a very thin image still makes a
                    // valid Bitmap.
                    Width = Math.Max(1, (int)Math.Round(image.Width * scale));
                    Height = Math.Max(1, (int)Math.Round(image.Height * scale));
                    using (var resized = new Bitmap(Width, Height))
                    {
                        using (var graphics = Graphics.FromImage(resized))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(image, 0, 0, Width, Height);
                        }
                        resized.Save(destination, ImageFormat.Jpeg);
                    }
                }
            }
            catch (ArgumentException)
            {
                original.Position = start;
                return false;
            }
            // Rewound to absolute 0, not to where writing began, so the caller reads the JPEG from
            // the stream's start.
            destination.Position = 0;
            return true;
        }

        // Turns the file on disk clockwise by a multiple of 90 degrees, keeping its format.
        public bool RotateImage(string path, int rotateAngle)
        {
            RotateFlipType rotation;
            // Maps any angle, negative ones included, into 0–359: -90 becomes 270 and 450 becomes
            // 90. Angles that are not quarter turns return false.
            switch (((rotateAngle % 360) + 360) % 360)
            {
                case 0:
                    return true;
                case 90:
                    rotation = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotation = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotation = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    return false;
            }
            try
            {
                byte[] rotated;
                // Encoded into memory and written back only after the image is disposed, because
                // Image.FromFile keeps the file locked while the image is open.
                using (var image = Image.FromFile(path))
                using (var output = new MemoryStream())
                {
                    // Read before RotateFlip so the file is saved back in the format it was loaded
                    // in.
                    var format = image.RawFormat;
                    image.RotateFlip(rotation);
                    image.Save(output, format);
                    rotated = output.ToArray();
                }
                File.WriteAllBytes(path, rotated);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false on I/O or permission errors, such as a missing source or an existing
        /// target. Other exceptions, such as an empty path argument, propagate to the caller.
        /// </summary>
        public bool RenameFolder(string from, string to)
        {
            try
            {
                Directory.Move(from, to);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
