// Replaces the TweetinviAPI package: requests to Twitter's REST API signed with OAuth 1.0a
// (HMAC-SHA1), at the base address in TWITTER_API_URL, else Twitter's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Tweetinvi.Models;

namespace Tweetinvi
{
    public static class Auth
    {
        /// <summary>
        /// The credentials that a tweet's PublishRetweet acts with.
        /// </summary>
        internal static ITwitterCredentials credentials = null;

        public static ITwitterCredentials CreateCredentials(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret)
        {
            return new TwitterCredentials(consumerKey, consumerSecret) { AccessToken = accessToken, AccessTokenSecret = accessTokenSecret };
        }

        /// <summary>
        /// Stored once for every thread here, whereas Tweetinvi keeps credentials set this way for
        /// the calling thread only.
        /// </summary>
        public static void SetCredentials(ITwitterCredentials twitterCredentials)
        {
            credentials = twitterCredentials;
        }
    }

    public static class User
    {
        public static IAuthenticatedUser GetAuthenticatedUser(ITwitterCredentials credentials)
        {
            // A refused request throws from here and from each public call in these stubs, whereas
            // Tweetinvi by default swallows web exceptions and returns null.
            string answer = TwitterApi.send("GET", "1.1/account/verify_credentials.json", credentials, credentials.AccessToken, credentials.AccessTokenSecret);
            return new AuthenticatedUser(Newtonsoft.Json.Linq.JObject.Parse(answer), credentials);
        }
    }

    /// <summary>
    /// Log-in by PIN: a request token, the page where the user grants it and reads a PIN, and the
    /// PIN exchanged for the user's access token.
    /// </summary>
    public static class AuthFlow
    {
        public static IAuthenticationContext InitAuthentication(ITwitterCredentials appCredentials)
        {
            string answer = TwitterApi.send("POST", "oauth/request_token", appCredentials, null, null, new KeyValuePair<string, string>("oauth_callback", "oob"));
            Dictionary<string, string> tokens = TwitterApi.parseForm(answer);
            return new AuthenticationContext(appCredentials, tokens["oauth_token"], tokens["oauth_token_secret"],
                TwitterApi.baseUri() + "oauth/authorize?oauth_token=" + Uri.EscapeDataString(tokens["oauth_token"]));
        }

        public static ITwitterCredentials CreateCredentialsFromVerifierCode(string verifierCode, IAuthenticationContext authContext)
        {
            AuthenticationContext context = (AuthenticationContext)authContext;
            string answer = TwitterApi.send("POST", "oauth/access_token", context.appCredentials, context.requestToken, context.requestTokenSecret,
                new KeyValuePair<string, string>("oauth_verifier", verifierCode));
            Dictionary<string, string> tokens = TwitterApi.parseForm(answer);
            return Auth.CreateCredentials(context.appCredentials.ConsumerKey, context.appCredentials.ConsumerSecret, tokens["oauth_token"], tokens["oauth_token_secret"]);
        }
    }

    internal static class TwitterApi
    {
        internal static Uri baseUri()
        {
            return new Uri(Environment.GetEnvironmentVariable("TWITTER_API_URL") ?? "https://api.twitter.com/");
        }

        /// <summary>
        /// Sends a request signed with the consumer and, where there is one, the token; returns the
        /// body of the answer. A failed request throws.
        /// </summary>
        internal static string send(string method, string path, ITwitterCredentials consumer, string token, string tokenSecret, params KeyValuePair<string, string>[] oauthParameters)
        {
            Uri uri = new Uri(baseUri(), path);

            Dictionary<string, string> oauth = new Dictionary<string, string>
            {
                { "oauth_consumer_key", consumer.ConsumerKey },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString() },
                { "oauth_version", "1.0" }
            };
            if (token != null)
            {
                oauth["oauth_token"] = token;
            }
            foreach (KeyValuePair<string, string> parameter in oauthParameters)
            {
                oauth[parameter.Key] = parameter.Value;
            }
            oauth["oauth_signature"] = signature(method, uri, oauth, consumer.ConsumerSecret, tokenSecret);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ", oauth.Select(p => encode(p.Key) + "=\"" + encode(p.Value) + "\""));
            if (method == "POST")
            {
                request.ContentLength = 0;
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// HMAC-SHA1 of the method, the address without its query, and every OAuth and query
        /// parameter, encoded and sorted.
        /// </summary>
        internal static string signature(string method, Uri uri, Dictionary<string, string> oauth, string consumerSecret, string tokenSecret)
        {
            IEnumerable<KeyValuePair<string, string>> parameters = oauth.Concat(parseForm(uri.Query.TrimStart('?')));
            string normalized = string.Join("&", parameters
                .Select(p => encode(p.Key) + "=" + encode(p.Value))
                .OrderBy(p => p, StringComparer.Ordinal));
            string baseString = method + "&" + encode(uri.GetLeftPart(UriPartial.Path)) + "&" + encode(normalized);

            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(encode(consumerSecret) + "&" + encode(tokenSecret ?? ""))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
        }

        internal static Dictionary<string, string> parseForm(string form)
        {
            return form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
        }

        private static string encode(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
