/*
 * Passes credential storage and lookup by login type through to the local database, logging the
 * user's email and name when a credential is saved or found. Also builds the Facebook login URL
 * from the configured server address, app id and app version.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.Logging;
using System;

namespace Zalmeto.Core.Repositories
{
    public class AuthenticateRepository : IAuthenticateRepository
    {
        private readonly ILocalDB localDB;
        private readonly ILogger _logger;
        private readonly IConfiguration _configuration;
        public AuthenticateRepository(IConfiguration config, ILocalDB db, ILogger logger)
        {
            _configuration = config;
            this.localDB = db;
            this._logger = logger;
        }
        public void SaveCredential(Credential credential)
        {
            localDB.SaveCredential(credential);
            _logger.Info("Logined user is {0}, name is {1}", credential.Email, credential.Name);
        }

        public void RemoveCredentialByType(LoginType type)
        {
            localDB.RemoveCredentialByType(type);
        }

        public Credential FetchCredentialByType(LoginType type)
        {
            var cre = localDB.FetchCredentialByType(type);
            // A null result means nothing is stored for that type, and logging is skipped.
            if (cre != null)
                _logger.Info("Logined user is {0}, name is {1}", cre.Email, cre.Name);
            return cre;
        }

        public Plugins.Logging.ILogger GetLogger()
        {
            return _logger;
        }

        public string GetFacebookLoginUrl()
        {
            // The path is appended to ZalmetoServerUrl as is, so that value must end with '/'. The
            // app id and version fill the query's two placeholders.
            return _configuration.ZalmetoServerUrl + String.Format("cf/user/openphoto/loginwithfacebook?oauth_consumer_key=YOUR_OAUTH_CONSUMER_KEY&terminal=PC&refer=PC&app_id={0}&app_ver={1}",
                _configuration.AppId,
                _configuration.AppVer); 
        }
    }
}
