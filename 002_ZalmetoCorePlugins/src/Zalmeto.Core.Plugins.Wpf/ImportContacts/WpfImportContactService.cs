/*
 * Chooses the import path on each call. Hotmail goes to the direct Live API service, and every
 * other provider goes to the server-backed base service with a WPF login window. A new service is
 * created per call and stored in _base, replacing the previous one. Its result is returned
 * unchanged.
 */
using System.Collections.Generic;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts
{
    public class WpfImportContactService : IImportContactService
    {
        private IImportContactService _base;

        #region Implementation of IImportContactService
        private readonly IConfiguration _config;
        readonly ILogger _logger;
        public WpfImportContactService(IConfiguration config,ILogger logger)
        {
            _config = config;
            _logger = logger;
        }

        public ICollection<Contact> GetFriendsListByContactProvider(ContactProvider provider)
        {
            if (provider == ContactProvider.Hotmail)
                _base = new HotmailImportContactService(_config, _logger);
            else _base = new ImportContactServiceBase(_config,new WpfImportContactUiService(),_logger);
            return _base.GetFriendsListByContactProvider(provider);

        }
        #endregion
    }
}
