/*
 * Declares adding ZipFileEntry items to a named zip file, returning bool.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ZipService
{
    public interface IZipService
    {
        bool AddFilesToZip(string zipFile, IEnumerable<ZipFileEntry> zipFiles);
    }
}
