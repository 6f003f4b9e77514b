/*
 * Builds an authenticator for Google's OAuth2 server that identifies the app with
 * ClientCredentials and obtains the user's authorization through GetAuthorization, which it calls
 * with the client when a token is needed.
 */
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;

namespace PackageAdvicesWpfLib.ViewModel
{
    public partial class MainViewModel
    {
        private OAuth2Authenticator<NativeApplicationClient> CreateAuthenticator()
        {
            var provider = new NativeApplicationClient(GoogleAuthenticationServer.Description)
            {
                ClientIdentifier = ClientCredentials.ClientId,
                ClientSecret = ClientCredentials.ClientSecret
            };
            return new OAuth2Authenticator<NativeApplicationClient>(provider, GetAuthorization);
        }
    }
}
