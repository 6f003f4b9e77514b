// Stand-in for the OAuth2 libraries the client names (DotNetOpenAuth.OAuth2, DotNetOpenAuth.Messaging,
// Google.Apis.Authentication.OAuth2 and its DotNetOpenAuth part), which NuGet does not serve here.
// It holds only the members the client calls. Sign-in is not rebuilt: the authorization address is
// built from the server description, client id, scopes and callback, and the code handed back is
// taken as the tokens, with no token server asked.
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetOpenAuth.Messaging;
using DotNetOpenAuth.OAuth2;

namespace DotNetOpenAuth.Messaging
{
    public class ProtocolException : Exception
    {
        public ProtocolException(string message) : base(message)
        {
        }
    }
}

namespace DotNetOpenAuth.OAuth2
{
    public interface IAuthorizationState
    {
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        Uri Callback { get; set; }
        HashSet<string> Scope { get; }
    }

    public class AuthorizationState : IAuthorizationState
    {
        public AuthorizationState(IEnumerable<string> scopes = null)
        {
            Scope = new HashSet<string>(scopes ?? Enumerable.Empty<string>());
        }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public Uri Callback { get; set; }
        public HashSet<string> Scope { get; private set; }
    }

    public class AuthorizationServerDescription
    {
        public Uri AuthorizationEndpoint { get; set; }
    }
}

namespace Google.Apis.Authentication.OAuth2
{
    public static class GoogleAuthenticationServer
    {
        /// <summary>
        /// Only the authorization endpoint is set here; the library's Google description also
        /// carries the token endpoint.
        /// </summary>
        public static readonly AuthorizationServerDescription Description = new AuthorizationServerDescription
        {
            AuthorizationEndpoint = new Uri("https://accounts.google.com/o/oauth2/auth")
        };
    }

    public class OAuth2Authenticator<TClient>
    {
        private readonly TClient tokenProvider;
        private readonly Func<TClient, IAuthorizationState> authProvider;

        public OAuth2Authenticator(TClient tokenProvider, Func<TClient, IAuthorizationState> authProvider)
        {
            this.tokenProvider = tokenProvider;
            this.authProvider = authProvider;
        }

        public IAuthorizationState State { get; private set; }

        public void LoadAccessToken()
        {
            State = authProvider(tokenProvider);
        }
    }
}

namespace Google.Apis.Authentication.OAuth2.DotNetOpenAuth
{
    public class NativeApplicationClient
    {
        private readonly AuthorizationServerDescription server;

        public NativeApplicationClient(AuthorizationServerDescription server)
        {
            this.server = server;
        }

        public string ClientIdentifier { get; set; }
        public string ClientSecret { get; set; }

        public Uri RequestUserAuthorization(IAuthorizationState state)
        {
            var query = string.Format("response_type=code&client_id={0}&redirect_uri={1}&scope={2}",
                                      Uri.EscapeDataString(ClientIdentifier ?? string.Empty),
                                      Uri.EscapeDataString(state.Callback.AbsoluteUri),
                                      Uri.EscapeDataString(string.Join(" ", state.Scope)));
            return new UriBuilder(server.AuthorizationEndpoint) { Query = query }.Uri;
        }

        public IAuthorizationState ProcessUserAuthorization(string code, IAuthorizationState state)
        {
            state.AccessToken = code;
            state.RefreshToken = code;
            return state;
        }

        /// <summary>
        /// Copies the refresh token into the access token without contacting any server, whereas
        /// the library exchanges it at the token endpoint for a new access token.
        /// </summary>
        public bool RefreshToken(IAuthorizationState state)
        {
            if (string.IsNullOrEmpty(state.RefreshToken))
            {
                throw new ProtocolException("The authorization holds no refresh token.");
            }
            state.AccessToken = state.RefreshToken;
            return true;
        }
    }
}
