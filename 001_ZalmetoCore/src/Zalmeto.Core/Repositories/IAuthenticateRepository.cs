/*
 * Declares saving, fetching and removing credentials by LoginType, plus a logger accessor and a
 * Facebook login URL getter.
 */
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Core.Repositories
{
    public interface IAuthenticateRepository
    {
        void SaveCredential(Credential credential);
        void RemoveCredentialByType(LoginType type);
        Credential FetchCredentialByType(LoginType type);
        ILogger GetLogger();
        string GetFacebookLoginUrl();
    }
}
