/*
 * Runs the server-backed contact import. A login window navigates to a Zalmeto server page for
 * Yahoo or Google, and the server finishes on its photo finder gateway page. The JSON array left
 * on that page is read into name/address pairs and turned into Contact objects. Each success or
 * cancel is reported as an analytics page view. The Hotmail service also reuses LaunchLogin, since
 * it only needs the final URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cirrious.CrossCore;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Analytics;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Plugins.Logging;
using Newtonsoft.Json;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared
{
    /// <summary>
    /// Result of a login window: the address it stopped on and the JSON text cut from that page.
    /// </summary>
    public class Response
    {
        public string Data { get; set; }
        public string VerifiedUrl { get; set; }
    }

    /// <summary>
    /// Matches one element of the server's JSON array; address becomes the contact email.
    /// </summary>
    internal class ImportContact
    {
        public string name { get; set; }
        public string address { get; set; }
    }

    public class ImportContactServiceBase : IImportContactService
    {
        private IImportContactUiService _ui;
        private readonly IConfiguration _configuration;
        public readonly ILogger Logger;

        public ImportContactServiceBase(IConfiguration config,IImportContactUiService uiService,ILogger logger)
        {
            _configuration = config;
            _ui = uiService;
            Logger = logger;
        }

        /// <summary>
        /// Sends a page view such as .../Import-&lt;name&gt;/Successful[Event], and nothing when
        /// the provider has no name; the resolved analytics service must also implement
        /// IGaAnalyticsService or the cast throws.
        /// </summary>
        private void GAForImportStatus(ContactProvider provider, string status)
        {
            var analyticsService = Mvx.Resolve<IAnalyticsService>();
            var provdername = ProviderName.GetProviderNameFromEnum(provider);
            if (!String.IsNullOrEmpty(provdername))
            {

                ((IGaAnalyticsService)analyticsService).SendPageviewAnalyticsRequest("[Desktop-PC]/Give-N-Get/Find-Friends/Import-" + provdername + status);
            }
        }

        /// <summary>
        /// Returns an empty string when the user closes the window without reaching the redirect
        /// page.
        /// </summary>
        public string LaunchLogin(string url, string redirectUrl)
        {
            var res = _ui.LaunchLogin(url, redirectUrl);
            if (res != null)
                return res.VerifiedUrl;
            else return string.Empty;
        }

        public ICollection<Contact> GetFriendsListByContactProvider(ContactProvider provider)
        {
            var contacts = new Collection<Contact>();
            List<ImportContact> users = null;
            try
            {
                string importsource = string.Empty;
                // Only Yahoo and Google have server endpoints; any other provider leaves the
                // import address empty.
                switch (provider)
                {
                    case ContactProvider.Yahoo:
                        importsource = _configuration.ZalmetoServerUrl +
                                      "cf/contacts/yahoomail";
                        break;
                    case ContactProvider.Google:
                        importsource = _configuration.ZalmetoServerUrl +
                                       "cf/contacts/gmail";
                        break;
                }

                var resp = _ui.LaunchLogin(importsource, _configuration.ZalmetoServerUrl + "cf/gatewayPhotoFinder");
                // A null response means the window was closed without reaching the gateway page,
                // which counts as a cancel and leaves the result empty.
                if (resp != null)
                {
                    users = JsonConvert.DeserializeObject<List<ImportContact>>(resp.Data);
                    GAForImportStatus(provider, "/Successful[Event]");
                }
                else
                {
                    GAForImportStatus(provider, "/Cancel[Event]");
                }
            }
            catch (Exception exp)
            {
                GAForImportStatus(provider, "/Error[Event]");
                Logger.Error("GetFriendsListByContactProvider exception {0}",exp);
            }

            if (users != null)
            {
                // Entries without an address are skipped; a missing name falls back to the address
                // and the encoded ampersand is restored.
                foreach (ImportContact u in users)
                {
                    if (!String.IsNullOrEmpty(u.address))
                    {
                        var name = String.IsNullOrEmpty(u.name) ? u.address : u.name;
                        name = name.Replace("&amp;", "&");
                        contacts.Add(new Contact
                                         {
                                             Name = name,
                                             Email = u.address,
                                             Provider = provider
                                         });
                    }
                }
            }
            // Returns an empty collection, not null, on cancel or caught error.
            return contacts;
        }
    }
}
