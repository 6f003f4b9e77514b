/*
 * Runs an OAuth2 installed-app sign-in through the system browser and keeps the refresh token on
 * disk for later runs. SetStartBrowserDelegate must be called before RequestNativeAuthorization,
 * which hands the sign-in address to that delegate and then blocks until the browser is redirected
 * back to a local HttpListener. The refresh token is encrypted with DPAPI for the current Windows
 * user, with the caller's key as extra entropy, in one file per storage name under the
 * application-data folder. Reading it back with another key or account gives null instead of an
 * exception.
 */
namespace PackageAdvicesWpfLib.Helpers
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography;
    using System.Text;
    using DotNetOpenAuth.OAuth2;
    using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;

    /// <summary>
    /// Native-application authorization with a loopback redirect, and the refresh-token cache.
    /// </summary>
    public class AuthorizationMgr
    {
        /// <summary>
        /// Opens the sign-in address; null until SetStartBrowserDelegate is called.
        /// </summary>
        private Action<string> startBrowser;

        public void SetStartBrowserDelegate(Action<string> startBrowserDelegate)
        {
            startBrowser = startBrowserDelegate;
        }

        /// <summary>
        /// Hands the authorization address to the start-browser delegate and waits for the redirect to a
        /// listener on a free loopback port; a redirect without a code throws AuthenticationException.
        /// </summary>
        public IAuthorizationState RequestNativeAuthorization(NativeApplicationClient client, params string[] scopes)
        {
            // The trailing slash is required, because HttpListener only accepts prefixes that end
            // in '/'.
            var redirectUri = string.Format("http://localhost:{0}/", GetFreeLoopbackPort());
            var state = new AuthorizationState(scopes) { Callback = new Uri(redirectUri) };
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(redirectUri);
                // The listener starts before the browser opens, so a fast redirect is queued
                // instead of being refused.
                listener.Start();
                startBrowser(client.RequestUserAuthorization(state).AbsoluteUri);

                // Blocks with no timeout until one request arrives; that first request is taken as
                // the redirect, whatever its path.
                var context = listener.GetContext();
                var code = context.Request.QueryString["code"];
                var page = Encoding.UTF8.GetBytes("<html><body>You may close this window.</body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(page, 0, page.Length);
                // The page goes out before the code is checked, so the browser gets it on a
                // refusal too.
                context.Response.Close();

                if (string.IsNullOrEmpty(code))
                {
                    throw new AuthenticationException("Authorization was refused: " + context.Request.QueryString["error"]);
                }
                return client.ProcessUserAuthorization(code, state);
            }
        }

        /// <summary>
        /// Returns null when no file exists for the storage name or DPAPI cannot decrypt it, for
        /// example one written under another key or Windows account.
        /// </summary>
        public static IAuthorizationState GetCachedRefreshToken(string storageName, string key)
        {
            var file = GetCacheFile(storageName);
            if (!File.Exists(file))
            {
                return null;
            }
            try
            {
                var token = ProtectedData.Unprotect(File.ReadAllBytes(file), Encoding.UTF8.GetBytes(key),
                                                    DataProtectionScope.CurrentUser);
                return new AuthorizationState { RefreshToken = Encoding.UTF8.GetString(token) };
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public void SetCachedRefreshToken(string storageName, string key, IAuthorizationState state)
        {
            var file = GetCacheFile(storageName);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Overwrites any token saved before under the same storage name, whatever key was used
            // then.
            File.WriteAllBytes(file, ProtectedData.Protect(Encoding.UTF8.GetBytes(state.RefreshToken),
                                                           Encoding.UTF8.GetBytes(key), DataProtectionScope.CurrentUser));
        }

        private static string GetCacheFile(string storageName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                      Utilities.ApplicationName);
            // For storage name "viewer" the file is viewer.auth inside the ApplicationName folder
            // under the roaming application-data folder.
            return Path.Combine(folder, storageName + ".auth");
        }

        private static int GetFreeLoopbackPort()
        {
            // Port 0 makes the OS pick a free loopback port; the socket is stopped at once and
            // only the number is kept.
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            var port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }
    }
}
