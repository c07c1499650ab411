/*
 * Holds the tokens from ADAL sign-in, and the role and tenant that the role checker returns for
 * them. PopulateCredentials stores the tokens and signs in to set Role and TenantId.
 * RequestConnection refreshes the tokens when the login has expired, turns them into a user GUID
 * for the websocket endpoint, and passes that GUID to the ServerFinder.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using static CompanionApp.MCAPI;

using Newtonsoft.Json;

namespace CompanionApp
{
    public class ClassroomCredentials
    {
        public IADAuthenticator ADAuthenticator { get; private set; }

        private string mAccessToken;
        private string mIdentityToken;

        public string TenantId { get; private set; } = "";
        /// <summary>
        /// Stays Unknown, and TenantId stays empty, until a sign-in returns a response.
        /// </summary>
        public RoleChecker.Role Role { get; private set; } = RoleChecker.Role.Unknown;
        private RoleChecker mRoleChecker = new RoleChecker();

        public ClassroomCredentials(IADAuthenticator adAuthenticator)
        {
            ADAuthenticator = adAuthenticator;
        }

        public async Task<bool> PopulateCredentials(string accessToken, string identityToken)
        {
            mAccessToken = accessToken;
            mIdentityToken = identityToken;

            var getMyRole = mRoleChecker.SignIn(new RoleChecker.RequestBody(mIdentityToken, mAccessToken, "unused"));

            // Something went wrong, we give up
            var response = await getMyRole;
            // A null sign-in response returns false and leaves Role and TenantId as they were; the
            // tokens are stored either way.
            if (response == null)
            {
                return false;
            }
            else
            {
                Role = response.UserRole;
                TenantId = response.TenantId;
                return true;
            }
        }

        private async Task RefreshLogin()
        {
            bool awaitingAD = true;
            // The callback stores whatever tokens it is given and ends the polling loop below.
            ADAuthenticator.RefreshADLogin(delegate (string identityToken, string accessToken, bool success) {
                mAccessToken = accessToken;
                mIdentityToken = identityToken;
                awaitingAD = false;
            });

            // Wait... There is no good for us to await the ADAL authentication... so just wait...
            int delays = 0;
            // Polls every 100 ms up to 100 times, so it gives up after about 10 seconds and keeps
            // the old tokens.
            while (awaitingAD && delays < 100)
            {
                await Task.Delay(100);
                delays++;
            }
        }

        /// <summary>
        /// Being async void, it cannot be awaited; callers learn the outcome only through the
        /// callback, or through the finder.
        /// </summary>
        public async void RequestConnection(ServerFinder finder, string hostname, int port, Action<ServerFinder.ConnectStatus> callback)
        {
            string websocketEndpoint = CompanionApp.Get().API.LookupWebsocketEndpoint();

            string roleGuid = "";
            if (SharedConstants.UseAdal)
            {
                // First, make sure we're still logged in
                if (ADAuthenticator.IsLoginExpired())
                {
                    await RefreshLogin();
                }

                var guidResult = await mRoleChecker.GetUserGuid(new RoleChecker.RequestBody(mIdentityToken, mAccessToken, websocketEndpoint));
                if (guidResult == null)
                {
                    // Returns without contacting the finder when no GUID could be obtained.
                    callback(ServerFinder.ConnectStatus.FailedToRequest);
                    return;
                }
                // Without ADAL, roleGuid stays empty and the finder is called with no role GUID.
                roleGuid = guidResult.RequestJson;
            }
            else
            {
                await Task.Delay(0); // just so we don't get compile warnings about async it we're not using it
            }

            // Start waiting...
            finder.RequestConnection(hostname, port, roleGuid, callback);
        }
    }
}
