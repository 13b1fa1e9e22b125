/*
 * Runs each test against a separate stub Twitter server process, so no real service is involved.
 * The constructor starts the stub on a free local port with its sample data. It waits for the
 * stub's first output line and then sets TWITTER_API_URL to the stub's address. Dispose kills the
 * process and waits until it is gone. The test loads saved per-panel tokens, initializes Twitter,
 * reads panel timelines and retweets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Tweetinvi.Models;
using Xunit;

namespace KinectStreams.Tests
{
    public class TwitterTests : IDisposable
    {
        private readonly Process server;

        /// <summary>
        /// Starts stubs/TwitterServer, built beside the tests, on a free port with its sample data,
        /// and points the program at it.
        /// </summary>
        public TwitterTests()
        {
            WpfStandIn.register();

            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // In a layout such as bin/Debug/net48, the parent's name gives Debug, so the stub is
            // taken from the same build configuration.
            string configuration = output.Parent.Name;
            DirectoryInfo root = output;
            // Walks up until it reaches the folder that holds the solution file; if none is found,
            // root becomes null and the loop throws.
            while (!File.Exists(Path.Combine(root.FullName, "KinectStreams.sln")))
            {
                root = root.Parent;
            }
            string serverFolder = Path.Combine(root.FullName, "stubs", "TwitterServer");
            string program = Path.Combine(serverFolder, "bin", configuration, "net48", "TwitterServer.exe");

            // Binding port 0 makes the OS choose a free port, and the listener is stopped again so
            // the stub can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string arguments = port + " \"" + Path.Combine(serverFolder, "sample.json") + "\"";
            // Under Mono, the executable is run through mono, with its path quoted ahead of the
            // arguments.
            bool mono = Type.GetType("Mono.Runtime") != null;
            server = Process.Start(new ProcessStartInfo(mono ? "mono" : program, mono ? "\"" + program + "\" " + arguments : arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the stub prints its first line, so no request is sent before
            // it is listening.
            Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("TWITTER_API_URL", "http://localhost:" + port + "/");
        }

        public void Dispose()
        {
            server.Kill();
            // Waiting for exit makes sure the port and process are gone before the next test
            // starts another stub.
            server.WaitForExit();
        }

        [Fact]
        public void savedAccountsShowTheirTimelinesAndRetweet()
        {
            // Panel 1 logged in as @bor_wall; panel 0 has no account yet.
            Properties.Settings.Default.userAccessTokens.Clear();
            // Settings.Default persists across tests, so both lists are emptied before they are
            // filled.
            Properties.Settings.Default.userAccessTokenSecrets.Clear();
            // The list index is the panel number, and the empty entry leaves panel 0 without an
            // account.
            Properties.Settings.Default.userAccessTokens.AddRange(new[] { "", "1002-bor-access-token" });
            Properties.Settings.Default.userAccessTokenSecrets.AddRange(new[] { "", "bor-access-token-secret" });

            // Once when the wall window loads, and once more from its Twitter button.
            Twitter.initialize(2);
            Twitter.initialize(2);

            // A panel with no token, or one beyond the two panels initialized, has no timeline and
            // gives null.
            Assert.Null(Twitter.getTweets(0));
            Assert.Null(Twitter.getTweets(3));
            List<ITweet> timeline = Twitter.getTweets(1);
            Assert.Equal(new[] { "Ana Novak", "Bor Kranjc", "Ana Novak", "Bor Kranjc", "Ana Novak" }, timeline.Select(tweet => tweet.CreatedBy.Name));

            Twitter.retweet(timeline.First(), 1);
            // The retweet becomes the newest entry on the retweeting panel's timeline and is
            // authored by that panel's own account.
            ITweet retweet = Twitter.getTweets(1).First();
            Assert.Equal("Bor Kranjc", retweet.CreatedBy.Name);
            Assert.Equal("RT @ana_wall: " + timeline.First().Text, retweet.Text);
        }
    }
}
