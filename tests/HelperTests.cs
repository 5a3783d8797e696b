/*
 * Exercises HttpHelper and VersionHelper against a local Stubs.Server that ServerFixture starts
 * with version 1.0.0. The server keeps one version for the whole run, so each test that reads it
 * first posts its own value to /version and does not depend on what earlier tests left.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.Content;
using Android.Preferences;
using Android.Webkit;
using Newtonsoft.Json.Linq;
using Stubs;
using TalneTix.Android;
using Xunit;

namespace Tests
{
    // One class, so the server stand-in starts once for the run and the tests, which each set the
    // server's version first, run one after another.
    public class HelperTests : IClassFixture<HelperTests.ServerFixture>
    {
        private const string VersionUrl = "http://localhost:5080/version";

        public class ServerFixture : System.IDisposable
        {
            /// <summary>
            /// Constructing Server starts both listeners and writes the client .p12 file before any
            /// test runs, and Dispose stops the server when the run ends.
            /// </summary>
            private readonly Server server = new Server("1.0.0");

            public void Dispose()
            {
                server.Dispose();
            }
        }

        [Fact]
        public void PostSendsTheBodyAsUtf8()
        {
            // The server stores the posted body and returns it as web_version, so reading it back
            // checks that the non-ASCII é survives the round trip.
            string answer = HttpHelper.Post(VersionUrl, "1.0.1-é");
            Assert.Equal("1.0.1-é", (string)JObject.Parse(answer)["data"]["web_version"]);
        }

        [Fact]
        public void GetReturnsTheBodyAndTimesOut()
        {
            HttpHelper.Post(VersionUrl, "1.0.2");
            Assert.Contains("1.0.2", HttpHelper.Get(VersionUrl));
            Assert.Contains("1.0.2", HttpHelper.Get(VersionUrl, 5));

            // The kernel accepts the connection; nothing ever answers.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                int port = ((IPEndPoint)silent.LocalEndpoint).Port;
                Stopwatch watch = Stopwatch.StartNew();
                WebException e = Assert.Throws<WebException>(() => HttpHelper.Get("http://127.0.0.1:" + port + "/", 1));
                Assert.Equal(WebExceptionStatus.Timeout, e.Status);
                // An elapsed time under 10 seconds shows the call gave up on its own instead of
                // waiting for an answer that never comes.
                Assert.True(watch.Elapsed.TotalSeconds < 10);
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion above fails.
                silent.Stop();
            }
        }

        [Fact]
        public void PostRequestWithCertificatePresentsTheClientCertificate()
        {
            string answer = HttpHelper.PostRequestWithCertificate("https://localhost:5443/pay", "amount=1", "POST", Server.P12Path, Server.Password);
            // The server answers the presented certificate's subject, a newline, then the body, so
            // this checks that the client certificate was sent.
            Assert.Equal("CN=Proofs client\namount=1", answer);
            // The server certificate does not hold the name 127.0.0.1.
            Assert.Throws<WebException>(() => HttpHelper.PostRequestWithCertificate("https://127.0.0.1:5443/pay", "amount=1", "POST", Server.P12Path, Server.Password));
        }

        [Fact]
        public void GetLastWebVersionReadsDataOnlyOnSuccess()
        {
            HttpHelper.Post(VersionUrl, "2.0");
            Assert.Equal("2.0", VersionHelper.GetLastWebVersion(VersionUrl));
            // With an empty version the server answers success false and no data, and the helper
            // is expected to give an empty string.
            HttpHelper.Post(VersionUrl, "");
            Assert.Equal("", VersionHelper.GetLastWebVersion(VersionUrl));
        }

        [Fact]
        public void CheckWebUpdateStoresTheVersionAndClearsTheCacheOnChange()
        {
            HttpHelper.Post(VersionUrl, "3.0");
            Context context = new Context();
            WebView webView = new WebView(context);
            // The first check after posting 3.0 should store web_version 3.0 and clear the cache
            // once; a repeat with the server unchanged gives false, and posting 3.1 gives true and
            // a second clear.
            Assert.True(VersionHelper.CheckWebUpdate(context, webView, VersionUrl));
            Assert.Equal("3.0", PreferenceManager.GetDefaultSharedPreferences(context).GetString("web_version", ""));
            Assert.Equal(1, webView.CacheClears);
            Assert.False(VersionHelper.CheckWebUpdate(context, webView, VersionUrl));
            HttpHelper.Post(VersionUrl, "3.1");
            Assert.True(VersionHelper.CheckWebUpdate(context, webView, VersionUrl));
            Assert.Equal(2, webView.CacheClears);
        }
    }
}
