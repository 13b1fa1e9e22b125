using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tweetinvi;
using Tweetinvi.Models;

namespace KinectStreams
{
    /// <summary>
    /// Holds one signed-in account per slot; a slot's index is the panel identifier passed to
    /// getTweets and retweet, so order of the saved token lists matters.
    /// </summary>
    static class Twitter
    {
        private static readonly string consumerKey = "YOUR_CONSUMER_KEY";
        private static readonly string consumerSecret = "YOUR_CONSUMER_SECRET";

        private static IAuthenticationContext authenticationContext = null;

        /// <summary>
        /// These two lists are read from settings in parallel: entry i of each forms one account,
        /// so they must always grow together. An empty entry is a slot whose panel has no account.
        /// </summary>
        private static List<string> userAccessTokens = Properties.Settings.Default.userAccessTokens;
        private static List<string> userAccessTokenSecrets = Properties.Settings.Default.userAccessTokenSecrets;
        private static List<IAuthenticatedUser> users = new List<IAuthenticatedUser>();

        private static UserDesktop loginSender = null;

        /// <summary>
        /// Rebuilds one account per saved token pair, in place of the ones built before;
        /// numOfUsers does not limit the loop.
        /// </summary>
        public static void initialize(int numOfUsers)
        {
            users.Clear();
            for (int i = 0; i < userAccessTokens.Count; i++)
            {
                ITwitterCredentials credentials = Tweetinvi.Auth.CreateCredentials(consumerKey, consumerSecret,
                                                        userAccessTokens.ElementAt(i), userAccessTokenSecrets.ElementAt(i));
                users.Add(userAccessTokens.ElementAt(i) == "" ? null : User.GetAuthenticatedUser(credentials));
            }
        }

        public static void loginNewUser(UserDesktop sender)
        {
            loginSender = sender;

            var appCredentials = new TwitterCredentials(consumerKey, consumerSecret);
            // Only one login can be pending at a time; a second call replaces the context and the
            // panel awaiting the PIN.
            authenticationContext = AuthFlow.InitAuthentication(appCredentials);
            Process.Start(authenticationContext.AuthorizationURL);
        }

        public static void authenticateUser(string pin)
        {
            // Must follow loginNewUser, which sets authenticationContext and loginSender.
            ITwitterCredentials userCredentials = AuthFlow.CreateCredentialsFromVerifierCode(pin, authenticationContext);

            // The account takes the waiting panel's slot; the slots before it stay empty until
            // their panels log in.
            int slot = loginSender.getIdentifier();
            while (users.Count <= slot)
            {
                users.Add(null);
                Properties.Settings.Default.userAccessTokens.Add("");
                Properties.Settings.Default.userAccessTokenSecrets.Add("");
            }
            Properties.Settings.Default.userAccessTokens[slot] = userCredentials.AccessToken;
            Properties.Settings.Default.userAccessTokenSecrets[slot] = userCredentials.AccessTokenSecret;
            Properties.Settings.Default.Save();

            IAuthenticatedUser authenticatedUser = User.GetAuthenticatedUser(userCredentials);
            users[slot] = authenticatedUser;

            loginSender.loadTweets();
            loginSender = null;
        }

        public static void retweet(ITweet tweet, int userId)
        {
            IAuthenticatedUser authenticatedUser = users.ElementAt(userId);
            // Credentials are set globally, so the retweet is published as the account at userId.
            Auth.SetCredentials(authenticatedUser.Credentials);
            tweet.PublishRetweet();
        }

        public static List<ITweet> getTweets(int userId)
        {
            // Negative identifiers are not caught here; an unset panel identifier of -1 passes
            // this check. An empty slot has no account either.
            if (userId > users.Count -1 || users.ElementAt(userId) == null)
            {
                return null;
            }
            IAuthenticatedUser authenticatedUser = users.ElementAt(userId);
            // Fetches 40 posts though a panel shows at most six.
            return authenticatedUser.GetHomeTimeline(40).ToList();
        }
    }
}
