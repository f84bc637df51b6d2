/*
 * Declares a file system monitor with start and stop calls, a write-only WaitInterval and an event
 * whose arguments report FileSystemChangeType values.
 */
namespace Zalmeto.Core.Plugins.LocalFileSystemMonitor
{
    public enum FileSystemChangeType
    {
        CreateFile,
        DeleteFile,
        ModifyFile,
        RenameFile,
        CreateFolder,
        DeleteFolder,
        ChangeFolder,
        RenameFolder,
        /// <summary>
        /// Added, Removed, Modified, RenamedFile, AddedFolder, RemovedFolder and RenamedFolder
        /// alias values 0, 1, 2, 3, 4, 5 and 7; ChangeFolder, which is 6, has no alias.
        /// </summary>
        Added = CreateFile,
        Removed = DeleteFile,
        Modified = ModifyFile,
        RenamedFile = RenameFile,
        AddedFolder = CreateFolder,
        RemovedFolder = DeleteFolder,
        RenamedFolder = RenameFolder
    }
    
    public delegate void LocalFileSystemMonitorEventHandler(object sender, LocalFileSystemMonitorEventArg e);

    public interface ILocalFileSystemMonitor
    {
        void Start();
        void Stop();
        /// <summary>
        /// WaitInterval has only a setter, so its current value cannot be read back through this
        /// interface.
        /// </summary>
        int WaitInterval { set; }
        event LocalFileSystemMonitorEventHandler OnLocalFileSystemMonitorEvent;
    }
}
