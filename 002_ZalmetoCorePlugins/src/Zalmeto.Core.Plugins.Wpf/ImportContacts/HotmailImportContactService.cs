/*
 * Imports Hotmail contacts in two steps: a browser login against the Live OAuth endpoint yields an
 * access token from the redirect URL's fragment, then that token is sent to the Live contacts API
 * and the JSON reply is turned into Contact objects. The login window comes from the shared base
 * class. HTTP goes through the plugin HttpClient, built over the file store resolved from the Mvx
 * container. The token lives in application settings behind a static property, so every instance
 * shares it. GetFriendsListByContactProvider stores it before GetFriends reads it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Network.Rest;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.ImportContacts;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.Core.Plugins.Logging;
using Zalmeto.Core.Plugins.Wpf.ImportContacts.Shared;
using Zalmeto.Core.Plugins.Wpf.Properties;
using Newtonsoft.Json;
using Cirrious.CrossCore;
using HttpClient = Zalmeto.Core.Plugins.ZalmetoServiceCore.HttpClient;

namespace Zalmeto.Core.Plugins.Wpf.ImportContacts
{
    public class HotmailImportContactService : IImportContactService
    {
        /// <summary>
        /// Used here only to show the login window and get back the final URL the browser reached.
        /// </summary>
        private readonly ImportContactServiceBase _base;
        private readonly HttpClient _client;
        private readonly ILogger _logger;

        public HotmailImportContactService(IConfiguration config, ILogger logger)
        {
            _logger = logger;
            _base = new ImportContactServiceBase(config, new WpfImportContactUiService(),logger);
            // IMvxFileStore must already be registered with Mvx when this constructor runs, or
            // Resolve fails.
            var fileStore = Mvx.Resolve<IMvxFileStore>();
            _client = new HttpClient(logger,fileStore);
        }

        #region Implementation of IImportContactService

        public string ApplicationId
        {
            get { return Settings.Default.HotmailApplicationID; }
        }

        public string AppSecret
        {
            get { return Settings.Default.HotmailApplicationSecret; }
        }

        /// <summary>
        /// Static and backed by Settings.Default, so a value set through one instance is seen by
        /// all others.
        /// </summary>
        public static string Token
        {
            get { return Settings.Default.HotmailToken; }
            set { Settings.Default.HotmailToken = value; }
        }

        public string RedirectUrl
        {
            get { return "https://login.live.com/oauth20_desktop.srf"; }
        }

        /// <summary>
        /// Builds an implicit-grant authorize URL (response_type=token), so Live puts the token in
        /// the redirect URL's fragment; only the scope list is escaped, its spaces becoming %20.
        /// </summary>
        private string GetUrl()
        {
            var url = new StringBuilder
                ("https://login.live.com/oauth20_authorize.srf");
            url.Append("?response_type=token");
            url.AppendFormat("&client_id={0}", ApplicationId);
            url.AppendFormat("&redirect_uri={0}", RedirectUrl);
            url.AppendFormat("&client_secret={0}",
                             "HotmailApplicationSecret");
            url.AppendFormat("&scope={0}",
                             Uri.EscapeUriString("wl.signin wl.basic wl.contacts_emails"));

            return url.ToString();
        }

        private string GetAccessToken()
        {
            var resp = _base.LaunchLogin(GetUrl(), RedirectUrl);
            if (!String.IsNullOrEmpty(resp))
            {
                NameValueCollection queryStringCollection = new NameValueCollection();
                string[] keyValuePairs = resp.Split('#', '&');

                foreach (string k in keyValuePairs)
                {
                    string[] keyvalue = k.Split('=');
                    if (keyvalue.Length > 1)
                    {
                       
                        // Leading '?' and spaces are trimmed from keys so the lookup by plain name
                        // still matches.
                        queryStringCollection.Add(
                            keyvalue[0].Trim(new []{'?',' '}),
                            keyvalue[1].Trim());
                    }
                }

                // Yields null when the fragment has no access_token key, while an empty login
                // result yields string.Empty; the caller treats both as no token.
                return queryStringCollection["access_token"];
            }
            else return string.Empty;
        }

        /// <summary>
        /// Emails, users and HotmailsContacts mirror the contacts reply: a data array of entries,
        /// each with a name and an emails object whose preferred address is the one imported.
        /// </summary>
        private class Emails
        {
            public string preferred { get; set; }
            public string personal { get; set; }
        }

        private class users
        {
            public string name { get; set; }
            public Emails emails { get; set; }
        }

        private class HotmailsContacts
        {
            public List<users> data { get; set; }
        }

        private ICollection<Contact> GetFriends()
        {
            var friends = new Collection<Contact>();

            // Reads the shared static token, so GetAccessToken's result must have been stored
            // first.
            string url = string.Format("https://apis.live.net/v5.0/me/contacts?access_token={0}", Token);
            try
            {
                var response = _client.MakeSyncRequest(new MvxRestRequest(url, "GET", "application/json", null));
                if (response != null)
                {
                    var serilizer = JsonConvert.DeserializeObject<HotmailsContacts>(response);
                    if (serilizer != null && serilizer.data.Count > 0)
                    {
                        foreach (users p in serilizer.data)
                        {
                            // Entries without a preferred address are skipped; a missing name
                            // falls back to that address, and the encoded ampersand is turned back
                            // into '&'.
                            if (!string.IsNullOrEmpty(p.emails.preferred))
                            {
                                var name = string.IsNullOrEmpty(p.name) ? p.emails.preferred : p.name;
                                name = name.Replace("&amp;", "&");
                                friends.Add(new Contact
                                              {
                                                  Name = name,
                                                  Email = p.emails.preferred,
                                                  Provider = Models.ContactProvider.Hotmail
                                              });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an entry with no emails object, is logged and the
                // contacts gathered up to that point are still returned.
                _logger.Error("GetFriends- Hotmailfailed - error({0})",ex);
            }
           
            return friends;
        }

        /// <summary>
        /// The provider argument is ignored and every contact is tagged Hotmail. Each call runs a
        /// fresh login and overwrites the stored token, with null or empty when no token came back.
        /// </summary>
        public ICollection<Contact> GetFriendsListByContactProvider(ContactProvider provider)
        {
            Token = GetAccessToken();
            if (!String.IsNullOrEmpty(Token))
                return GetFriends();

            else return new List<Contact>();
        }

        #endregion
    }
}
