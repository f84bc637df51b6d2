// Plain stand-in for the Facebook C# SDK (a sign-in service, not rebuilt), with no network call: FacebookClient
// answers Graph API GETs itself (results are Json.NET tokens, so `dynamic` member access works), builds the
// OAuth/dialog URLs and reads the OAuth callback.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        public FacebookClient()
        {
        }

        public FacebookClient(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; set; }

        public object Get(string path)
        {
            return Get(path, null);
        }

        // "me" is a stand-in user made from the token; the friend and photo queries find nothing.
        public object Get(string path, object parameters)
        {
            if (path.Replace('\\', '/').Trim('/') != "me")
                return JObject.FromObject(new { data = new object[0] });
            return JObject.FromObject(new { id = AccessToken, name = "Facebook user " + AccessToken, email = AccessToken + "@facebook.example.com" });
        }

        // The dialogs end at once on their redirect_uri, as for a user who accepts; login adds a new access token.
        public Uri GetLoginUrl(object parameters)
        {
            return new Uri(GetDialogUrl("oauth", parameters).AbsoluteUri + "#access_token=" + Guid.NewGuid().ToString("N"));
        }

        public Uri GetDialogUrl(string dialog, object parameters)
        {
            return new Uri((string)((IDictionary<string, object>)parameters)["redirect_uri"]);
        }

        // Reads access_token (or error) from the fragment or query of an OAuth redirect.
        public bool TryParseOAuthCallbackUrl(Uri url, out FacebookOAuthResult facebookOAuthResult)
        {
            facebookOAuthResult = null;
            if (url == null)
                return false;
            var values = ParseQuery(url.Query);
            foreach (var pair in ParseQuery(url.Fragment))
                values[pair.Key] = pair.Value;
            if (!values.ContainsKey("access_token") && !values.ContainsKey("error"))
                return false;
            string value;
            facebookOAuthResult = new FacebookOAuthResult { AccessToken = values.TryGetValue("access_token", out value) ? value : null };
            return true;
        }

        private static Dictionary<string, string> ParseQuery(string text)
        {
            var result = new Dictionary<string, string>();
            foreach (var part in text.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = part.IndexOf('=');
                var key = Uri.UnescapeDataString(index < 0 ? part : part.Substring(0, index));
                result[key] = index < 0 ? "" : Uri.UnescapeDataString(part.Substring(index + 1).Replace('+', ' '));
            }
            return result;
        }
    }

    public class FacebookOAuthResult
    {
        public string AccessToken { get; set; }

        public bool IsSuccess
        {
            get { return !string.IsNullOrEmpty(AccessToken); }
        }
    }

    // Only caught: nothing here fails a token.
    public class FacebookOAuthException : Exception
    {
    }
}
