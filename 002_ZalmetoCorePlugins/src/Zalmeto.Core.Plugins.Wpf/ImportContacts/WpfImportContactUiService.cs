/*
 * Shows the import login window modally. On a true result it publishes an AccessTokenRetrieved
 * import message through the Mvx messenger and returns the captured response. Otherwise it returns
 * null, which callers treat as a cancel.
 */
using Zalmeto.Core.Repositories.Messages;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts
{
    internal class WpfImportContactUiService:IImportContactUiService
    {
        public Response LaunchLogin(string url, string redirectUrl)
        {
            var uiWindow = new ImportContactLoginWindow(url,redirectUrl);
            if (uiWindow.ShowDialog()??false)
            {
                var messageMessenger = Mvx.Resolve<IMvxMessenger>();
                messageMessenger.Publish(new ImportContactMessage(this, ImportState.AccessTokenRetrieved));
                return uiWindow.ResponseData;
            }
            else
            {
                return null;
            }
        }
    }
}
