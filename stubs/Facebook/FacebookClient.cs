// Plain stand-in for the Facebook C# SDK (a sign-in service, not rebuilt): FacebookClient makes Graph API GET
// requests (results are Json.NET tokens, so `dynamic` member access works) and builds OAuth/dialog URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        private const string GraphUrl = "https://graph.facebook.com/";
        private const string DialogUrl = "https://www.facebook.com/dialog/";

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

        public object Get(string path, object parameters)
        {
            var query = ToDictionary(parameters);
            if (!string.IsNullOrEmpty(AccessToken) && !query.ContainsKey("access_token"))
                query["access_token"] = AccessToken;
            var url = GraphUrl + path.Replace('\\', '/').TrimStart('/');
            if (query.Count > 0)
                url += (url.Contains("?") ? "&" : "?") + ToQuery(query);
            string body;
            try
            {
                using (var response = WebRequest.Create(url).GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                    throw;
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }
                var error = ParseOrNull(body) as JObject;
                var details = error != null ? error["error"] as JObject : null;
                if (details == null)
                    throw new FacebookApiException(ex.Message);
                var message = (string)details["message"];
                var type = (string)details["type"];
                if (type == "OAuthException")
                    throw new FacebookOAuthException(message, type);
                throw new FacebookApiException(message, type);
            }
            return JToken.Parse(body);
        }

        public Uri GetLoginUrl(object parameters)
        {
            return GetDialogUrl("oauth", parameters);
        }

        public Uri GetDialogUrl(string dialog, object parameters)
        {
            var query = ToDictionary(parameters);
            return new Uri(DialogUrl + dialog + (query.Count > 0 ? "?" + ToQuery(query) : ""));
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
            facebookOAuthResult = new FacebookOAuthResult
            {
                AccessToken = values.TryGetValue("access_token", out value) ? value : null,
                Error = values.TryGetValue("error", out value) ? value : null,
                ErrorDescription = values.TryGetValue("error_description", out value) ? value : null
            };
            return true;
        }

        private static IDictionary<string, object> ToDictionary(object parameters)
        {
            var result = new Dictionary<string, object>();
            var dictionary = parameters as IDictionary<string, object>;
            if (dictionary != null)
            {
                foreach (var pair in dictionary)
                    result[pair.Key] = pair.Value;
            }
            else if (parameters != null)
            {
                foreach (var property in parameters.GetType().GetProperties())
                    result[property.Name] = property.GetValue(parameters, null);
            }
            return result;
        }

        private static string ToQuery(IDictionary<string, object> parameters)
        {
            return string.Join("&", parameters.Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture))));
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

        private static JToken ParseOrNull(string body)
        {
            try
            {
                return JToken.Parse(body);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }

    public class FacebookOAuthResult
    {
        public string AccessToken { get; set; }

        public string Error { get; set; }

        public string ErrorDescription { get; set; }

        public bool IsSuccess
        {
            get { return !string.IsNullOrEmpty(AccessToken); }
        }
    }

    public class FacebookApiException : Exception
    {
        public FacebookApiException(string message) : base(message)
        {
        }

        public FacebookApiException(string message, string errorType) : base(message)
        {
            ErrorType = errorType;
        }

        public string ErrorType { get; private set; }
    }

    public class FacebookOAuthException : FacebookApiException
    {
        public FacebookOAuthException(string message, string errorType) : base(message, errorType)
        {
        }
    }
}
