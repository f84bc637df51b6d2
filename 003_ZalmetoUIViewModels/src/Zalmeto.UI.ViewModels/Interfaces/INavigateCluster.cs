/*
 * Extends navigation with share, backup and download actions that take a share and a numeric
 * source.
 */
using Zalmeto.Core.Models;

namespace Zalmeto.UI.ViewModels.Interfaces
{
    public interface INavigateCluster:INavigatable
    {
        void DoShare(Share share, int shareSource);
        void DoBackup(Share share, int count, int backupSource);
        void DoDownload(Share share, int count, int backupSource);
    }
}
