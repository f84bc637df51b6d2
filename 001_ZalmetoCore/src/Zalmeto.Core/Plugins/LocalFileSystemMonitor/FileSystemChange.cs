/*
 * A plain data record for one file system change, with a change kind, a timestamp and two path
 * strings.
 */
using System;

namespace Zalmeto.Core.Plugins.LocalFileSystemMonitor
{
    public class FileSystemChange
    {
        public string Path { get; set; }
        public string NewPath { get; set; }
        public FileSystemChangeType Type { get; set; }

        public DateTime Time { get; set; }
    }
}
