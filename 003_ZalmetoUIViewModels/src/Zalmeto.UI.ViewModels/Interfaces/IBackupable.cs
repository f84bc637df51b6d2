/*
 * Contract for a view model that can start a backup.
 */
namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface IBackupable
    {
        void Backup();
    }
}
