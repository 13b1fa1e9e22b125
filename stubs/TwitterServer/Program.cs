// Stands in for Twitter's API on this machine: it answers the requests of the Tweetinvi
// replacement in stubs/Tweetinvi (log-in by PIN, home timeline, retweet) from a JSON data file,
// and keeps its state in memory.
// Usage: TwitterServer.exe PORT DATAFILE
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TwitterServer
{
    public class Account
    {
        public string screen_name;
        public string name;
        public string access_token;
        public string access_token_secret;
        public List<string> follows = new List<string>();
    }

    public class Post
    {
        public long id;
        public string user;
        public string text;
        public string created_at;
        public string media_url;
    }

    public class Data
    {
        public List<Account> users = new List<Account>();
        public List<Post> tweets = new List<Post>();
    }

    /// <summary>
    /// A request token on its way to an access token: the account and PIN are set when the user
    /// picks an account on the authorisation page.
    /// </summary>
    class Grant
    {
        public string secret;
        public string screenName;
        public string pin;
    }

    class Refusal : Exception
    {
        public readonly int status;

        public Refusal(int status, string message) : base(message)
        {
            this.status = status;
        }
    }

    class Program
    {
        private static Data data;
        private static Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        private static Random random = new Random();

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: TwitterServer.exe PORT DATAFILE");
                Environment.Exit(2);
            }
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(args[1]));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://localhost:" + args[0] + "/");

            while (true)
            {
                answer(listener.GetContext());
            }
        }

        private static void answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body;
            try
            {
                body = handle(request.HttpMethod, path, request, parseAuthorization(request.Headers["Authorization"]));
                context.Response.StatusCode = 200;
            }
            catch (Refusal refusal)
            {
                body = refusal.Message;
                context.Response.StatusCode = refusal.status;
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " " + context.Response.StatusCode);

            context.Response.ContentType = path.StartsWith("oauth/") ?
                (request.HttpMethod == "GET" ? "text/html; charset=utf-8" : "application/x-www-form-urlencoded") : "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string handle(string method, string path, HttpListenerRequest request, Dictionary<string, string> oauth)
        {
            if (method == "POST" && path == "oauth/request_token")
            {
                string token = randomHex();
                grants[token] = new Grant { secret = randomHex() };
                return "oauth_token=" + token + "&oauth_token_secret=" + grants[token].secret + "&oauth_callback_confirmed=true";
            }
            if (method == "GET" && path == "oauth/authorize")
            {
                string token = request.QueryString["oauth_token"];
                grantFor(token);
                // Lists every account with a link that makes the PIN at once, whereas Twitter's
                // page has the user sign in and approve the app first.
                return "<html><body><h1>Log in as</h1><ul>" + string.Concat(data.users.Select(user =>
                    "<li><a href=\"/oauth/pin?oauth_token=" + Uri.EscapeDataString(token) + "&amp;screen_name=" + Uri.EscapeDataString(user.screen_name) + "\">" +
                    WebUtility.HtmlEncode(user.name + " (@" + user.screen_name + ")") + "</a></li>")) + "</ul></body></html>";
            }
            if (method == "GET" && path == "oauth/pin")
            {
                Grant grant = grantFor(request.QueryString["oauth_token"]);
                Account account = data.users.FirstOrDefault(user => user.screen_name == request.QueryString["screen_name"]);
                if (account == null)
                {
                    throw new Refusal(404, "Unknown account");
                }
                grant.screenName = account.screen_name;
                grant.pin = random.Next(0, 10000000).ToString("D7");
                return "<html><body><p>PIN for @" + WebUtility.HtmlEncode(account.screen_name) + ":</p><h1>" + grant.pin + "</h1></body></html>";
            }
            if (method == "POST" && path == "oauth/access_token")
            {
                Grant grant = grantFor(oauthValue(oauth, "oauth_token"));
                if (grant.pin == null || grant.pin != oauthValue(oauth, "oauth_verifier"))
                {
                    throw new Refusal(401, "Wrong PIN");
                }
                grants.Remove(oauth["oauth_token"]);
                Account account = data.users.First(user => user.screen_name == grant.screenName);
                return "oauth_token=" + Uri.EscapeDataString(account.access_token) + "&oauth_token_secret=" + Uri.EscapeDataString(account.access_token_secret) +
                    "&screen_name=" + Uri.EscapeDataString(account.screen_name);
            }

            if (!path.StartsWith("1.1/"))
            {
                throw new Refusal(404, "Not found");
            }
            Account caller = data.users.FirstOrDefault(user => user.access_token == oauthValue(oauth, "oauth_token"));
            if (caller == null)
            {
                throw new Refusal(401, "{\"errors\":[{\"code\":89,\"message\":\"Invalid or expired token.\"}]}");
            }

            if (method == "GET" && path == "1.1/account/verify_credentials.json")
            {
                // Only the two names are sent back, where Twitter returns the whole user object.
                return new JObject { { "name", caller.name }, { "screen_name", caller.screen_name } }.ToString();
            }
            if (method == "GET" && path == "1.1/statuses/home_timeline.json")
            {
                // The count has no cap and the calls have no rate limit here, while Twitter caps
                // count at 200 and limits how often the timeline may be read.
                int count = request.QueryString["count"] != null ? int.Parse(request.QueryString["count"]) : 20;
                return new JArray(data.tweets
                    .Where(post => post.user == caller.screen_name || caller.follows.Contains(post.user))
                    .OrderByDescending(post => post.id)
                    .Take(count)
                    .Select(toJson)).ToString();
            }
            Match retweet = Regex.Match(path, @"^1\.1/statuses/retweet/(\d+)\.json$");
            if (method == "POST" && retweet.Success)
            {
                Post original = data.tweets.FirstOrDefault(p => p.id == long.Parse(retweet.Groups[1].Value));
                if (original == null)
                {
                    throw new Refusal(404, "{\"errors\":[{\"code\":144,\"message\":\"No status found with that ID.\"}]}");
                }
                // The same post can be retweeted any number of times here, which Twitter refuses
                // with error 327, and the answer is a plain post, without the retweeted_status
                // that Twitter nests in a retweet.
                Post post = new Post
                {
                    id = data.tweets.Max(p => p.id) + 1,
                    user = caller.screen_name,
                    text = "RT @" + original.user + ": " + original.text,
                    created_at = DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture),
                    media_url = original.media_url
                };
                data.tweets.Add(post);
                return toJson(post).ToString();
            }
            // Answers with plain text under a JSON content type, whereas Twitter answers an
            // unknown path with a JSON error of code 34.
            throw new Refusal(404, "Not found");
        }

        /// <summary>
        /// A post as the API gives it, with its author's names.
        /// </summary>
        private static JObject toJson(Post post)
        {
            Account author = data.users.FirstOrDefault(user => user.screen_name == post.user);
            JObject json = new JObject
            {
                { "id", post.id },
                { "text", post.text },
                { "created_at", post.created_at },
                { "user", new JObject { { "name", author != null ? author.name : post.user }, { "screen_name", post.user } } }
            };
            // Entities appear only when there is media here, while Twitter always sends an
            // entities object and gives more fields for each media item.
            if (post.media_url != null)
            {
                json["entities"] = new JObject { { "media", new JArray(new JObject { { "media_url", post.media_url } }) } };
            }
            return json;
        }

        private static Grant grantFor(string requestToken)
        {
            Grant grant;
            if (requestToken == null || !grants.TryGetValue(requestToken, out grant))
            {
                throw new Refusal(401, "Unknown request token");
            }
            return grant;
        }

        private static string oauthValue(Dictionary<string, string> oauth, string key)
        {
            string value;
            oauth.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// The parameters of an "OAuth key="value", ..." header; none without one.
        /// </summary>
        private static Dictionary<string, string> parseAuthorization(string header)
        {
            Dictionary<string, string> oauth = new Dictionary<string, string>();
            if (header != null && header.StartsWith("OAuth "))
            {
                foreach (Match parameter in Regex.Matches(header, "([^\\s,=]+)=\"([^\"]*)\""))
                {
                    oauth[Uri.UnescapeDataString(parameter.Groups[1].Value)] = Uri.UnescapeDataString(parameter.Groups[2].Value);
                }
            }
            return oauth;
        }

        private static string randomHex()
        {
            byte[] bytes = new byte[16];
            random.NextBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
