/*
 * Backup states; Backuping, Failed and Completed equal Start, Error and Finish, so a switch can't
 * use both names of one pair as case labels.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum BackupState
    {
        Start,        
        Finish,
        Error,
        Cancelled,
        ShareStarted,
        Refresh,
        Backuping = Start,
        Failed = Error,
        Completed = Finish
    }
}
