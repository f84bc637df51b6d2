/*
 * Event arguments that carry a batch of file system changes. The list passed in is stored by
 * reference and is not copied.
 */
using System;
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.LocalFileSystemMonitor
{
    public class LocalFileSystemMonitorEventArg : EventArgs
    {
        public List<FileSystemChange> Changes { get; private set; }

        public LocalFileSystemMonitorEventArg(List<FileSystemChange> changes)
        {
            Changes = changes;
        }
    }
}
