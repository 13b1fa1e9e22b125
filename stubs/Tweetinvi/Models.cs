// Replaces the TweetinviAPI package's models: credentials, the log-in context, users and posts as
// Twitter's REST API gives them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Tweetinvi.Models
{
    public interface ITwitterCredentials
    {
        string ConsumerKey { get; }
        string ConsumerSecret { get; }
        string AccessToken { get; }
        string AccessTokenSecret { get; }
    }

    public class TwitterCredentials : ITwitterCredentials
    {
        public TwitterCredentials(string consumerKey, string consumerSecret)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }

        public string ConsumerKey { get; private set; }
        public string ConsumerSecret { get; private set; }
        /// <summary>
        /// Settable only inside this assembly, and the interface offers getters alone, while
        /// Tweetinvi's credentials have public setters.
        /// </summary>
        public string AccessToken { get; internal set; }
        public string AccessTokenSecret { get; internal set; }
    }

    public interface IAuthenticationContext
    {
        string AuthorizationURL { get; }
    }

    internal class AuthenticationContext : IAuthenticationContext
    {
        internal readonly ITwitterCredentials appCredentials;
        internal readonly string requestToken;
        internal readonly string requestTokenSecret;

        internal AuthenticationContext(ITwitterCredentials appCredentials, string requestToken, string requestTokenSecret, string authorizationURL)
        {
            this.appCredentials = appCredentials;
            this.requestToken = requestToken;
            this.requestTokenSecret = requestTokenSecret;
            AuthorizationURL = authorizationURL;
        }

        public string AuthorizationURL { get; private set; }
    }

    public interface IUser
    {
        string Name { get; }
        string ScreenName { get; }
    }

    public interface IAuthenticatedUser : IUser
    {
        ITwitterCredentials Credentials { get; }
        IEnumerable<ITweet> GetHomeTimeline(int maximumNumberOfTweets);
    }

    public interface IMediaEntity
    {
        string MediaURL { get; }
    }

    public interface ITweet
    {
        IUser CreatedBy { get; }
        string Text { get; }
        DateTime CreatedAt { get; }
        List<IMediaEntity> Media { get; }
        ITweet PublishRetweet();
    }

    internal class TwitterUser : IUser
    {
        internal TwitterUser(JObject json)
        {
            Name = (string)json["name"];
            ScreenName = (string)json["screen_name"];
        }

        public string Name { get; private set; }
        public string ScreenName { get; private set; }
    }

    internal class AuthenticatedUser : TwitterUser, IAuthenticatedUser
    {
        internal AuthenticatedUser(JObject json, ITwitterCredentials credentials) : base(json)
        {
            Credentials = credentials;
        }

        public ITwitterCredentials Credentials { get; private set; }

        public IEnumerable<ITweet> GetHomeTimeline(int maximumNumberOfTweets)
        {
            string answer = TwitterApi.send("GET", "1.1/statuses/home_timeline.json?count=" + maximumNumberOfTweets, Credentials, Credentials.AccessToken, Credentials.AccessTokenSecret);
            return JArray.Parse(answer).Select(tweet => (ITweet)new Tweet((JObject)tweet)).ToList();
        }
    }

    internal class MediaEntity : IMediaEntity
    {
        public string MediaURL { get; internal set; }
    }

    internal class Tweet : ITweet
    {
        private readonly long id;

        internal Tweet(JObject json)
        {
            id = (long)json["id"];
            Text = (string)json["text"];
            CreatedAt = DateTime.ParseExact((string)json["created_at"], "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture);
            CreatedBy = new TwitterUser((JObject)json["user"]);

            JToken media = json.SelectToken("entities.media");
            Media = media == null ? new List<IMediaEntity>() :
                media.Select(entity => (IMediaEntity)new MediaEntity { MediaURL = (string)entity["media_url"] }).ToList();
        }

        public IUser CreatedBy { get; private set; }
        public string Text { get; private set; }
        public DateTime CreatedAt { get; private set; }
        public List<IMediaEntity> Media { get; private set; }

        /// <summary>
        /// Retweets as the account whose credentials Auth.SetCredentials set last.
        /// </summary>
        public ITweet PublishRetweet()
        {
            ITwitterCredentials credentials = Auth.credentials;
            string answer = TwitterApi.send("POST", "1.1/statuses/retweet/" + id + ".json", credentials, credentials.AccessToken, credentials.AccessTokenSecret);
            return new Tweet(JObject.Parse(answer));
        }
    }
}
