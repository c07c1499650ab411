/*
 * Signs the user in through the ADAL binding and passes the resulting tokens to a callback
 * supplied by the caller. BeginADLogin creates the authentication context the first time it runs
 * and then asks for a token with an interactive prompt. RefreshADLogin reuses that same context to
 * get a token without prompting, so BeginADLogin must run first. Both methods record the token's
 * expiry time, and IsLoginExpired compares that time against the current time.
 */
using System;

using Foundation;
using CompanionApp;
using AdalBinding;

namespace OSX
{
	public class ADAuthenticator : IADAuthenticator
	{
		private readonly String resource = "https://resource-service.example";
		private readonly String clientId = "00000000-0000-0000-0000-000000000000";
		private readonly NSUrl redirectUri = new NSUrl("https://login.microsoftonline.com/common/oauth2/nativeclient");
		private readonly String authority = "https://login.windows.net/common";
		/// <summary>
		/// Set from the most recent successful token result and read by IsLoginExpired.
		/// </summary>
		private NSDate expiration;

		private ADAuthenticationContext context;

		void IADAuthenticator.BeginADLogin(ADLoginCallback callback)
		{
			// The context is created once and kept for later refresh calls. If creation fails,
			// this throws instead of invoking the callback.
			if (context == null) {
				ADAuthenticationError error;
				context = ADAuthenticationContext.AuthenticationContextWithAuthority (authority, out error);
				if (context == null) {
					throw new Exception ("no context");
				}
			}

			context.AcquireTokenWithResource (resource, clientId, redirectUri, ADPromptBehavior.PromptAlways, "", "", result => {
				if (result.Status == ADAuthenticationResultStatus.Succeeded) {
					var accessToken = result.AccessToken;
					var idToken = result.TokenCacheItem.UserInformation.RawIdToken;
					expiration = result.TokenCacheItem.ExpiresOn;
					callback.Invoke(idToken, accessToken, true);
				} else {
					// Any status other than success gives the callback empty tokens and false.
					callback.Invoke("", "", false);
				}
			});
		}

		bool IADAuthenticator.IsLoginExpired()
		{
			//Returns true if the expiration date has passed
			return expiration.Compare (NSDate.Now) == NSComparisonResult.Ascending || expiration.Compare (NSDate.Now) == NSComparisonResult.Same;
		}

		void IADAuthenticator.RefreshADLogin(ADLoginCallback callback)
		{
			// Refresh cannot create the context itself, so it throws if BeginADLogin has not
			// created one yet.
			if (context == null) {
				throw new Exception ("no context");
			}

			context.AcquireTokenSilentWithResource (resource, clientId, redirectUri, result => {
				if (result.Status == ADAuthenticationResultStatus.Succeeded) {
					var accessToken = result.AccessToken;
					var idToken = result.TokenCacheItem.UserInformation.RawIdToken;
					expiration = result.TokenCacheItem.ExpiresOn;
					callback.Invoke(idToken, accessToken, true);
				} else {
					callback.Invoke("", "", false);
				}
			});
		}
	}
}
