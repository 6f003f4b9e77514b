/*
 * Tests AuthorizationMgr's loopback sign-in and its refresh-token cache with a
 * NativeApplicationClient that takes the returned code as both tokens. SignIn acts as the browser
 * by sending an HTTP request to the redirect address. The cache test writes a real file under the
 * application-data folder and deletes it afterwards.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DotNetOpenAuth.OAuth2;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using PackageAdvicesWpfLib.Helpers;
using Xunit;

namespace PackageAdvicesWpfLib.Tests
{
    public class AuthorizationMgrTests
    {
        /// <summary>
        /// Set inside the start-browser delegate; a test awaits it to read the page the listener
        /// sent back.
        /// </summary>
        private Task<string> browser;

        /// <summary>
        /// Plays the browser: follows the authorization address to its redirect and answers it.
        /// </summary>
        private IAuthorizationState SignIn(string answer)
        {
            var authMgr = new AuthorizationMgr();
            authMgr.SetStartBrowserDelegate(url =>
            {
                var redirect = Uri.UnescapeDataString(Regex.Match(url, "redirect_uri=([^&]+)").Groups[1].Value);
                // The request is left running and stored, since the listener answers it only after
                // the delegate returns and RequestNativeAuthorization reaches GetContext.
                browser = Task.Run(() => new HttpClient().GetStringAsync(redirect + "?" + answer));
            });
            var client = new NativeApplicationClient(GoogleAuthenticationServer.Description) { ClientIdentifier = "tips_viewer" };
            return authMgr.RequestNativeAuthorization(client, "profile", "email");
        }

        [Fact]
        public async Task CodeFromTheRedirectYieldsTheTokens()
        {
            // The query code=moderator comes back as both the access and the refresh token.
            var state = SignIn("code=moderator");
            Assert.Equal("moderator", state.AccessToken);
            Assert.Equal("moderator", state.RefreshToken);
            Assert.Contains("close this window", await browser);
        }

        [Fact]
        public void RedirectWithoutACodeIsARefusal()
        {
            // A redirect with an error and no code makes the manager throw, after it has answered
            // the browser.
            Assert.Throws<AuthenticationException>(() => SignIn("error=access_denied"));
        }

        [Fact]
        public void RefreshTokenIsCachedUnderItsKey()
        {
            // A new GUID name keeps this test from reading a cache file left by another run.
            var storage = "tests_" + Guid.NewGuid().ToString("N");
            new AuthorizationMgr().SetCachedRefreshToken(storage, "key", new AuthorizationState { RefreshToken = "refresh" });
            try
            {
                Assert.Equal("refresh", AuthorizationMgr.GetCachedRefreshToken(storage, "key").RefreshToken);
                // Another key as entropy makes DPAPI decryption fail, which the manager turns into
                // null.
                Assert.Null(AuthorizationMgr.GetCachedRefreshToken(storage, "other key"));
                // A storage name without a file gives null before any decryption is tried.
                Assert.Null(AuthorizationMgr.GetCachedRefreshToken("tests_unknown", "key"));
            }
            finally
            {
                // Rebuilds the path GetCacheFile uses, since that method is private.
                File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                         Utilities.ApplicationName, storage + ".auth"));
            }
        }
    }
}
