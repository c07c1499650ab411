/*
 * Declares the sign-in contracts: an authenticator that reports identity and access tokens with a
 * success flag through a callback, and a view that raises login clicks and shows status.
 */
namespace CompanionApp
{
    public delegate void ADLoginCallback(string identityToken, string accessToken, bool success);
    public interface IADAuthenticator
    {
        void BeginADLogin(ADLoginCallback callback);
        void RefreshADLogin(ADLoginCallback callback);
        bool IsLoginExpired();
    }

    public interface IAuthenticationRootView : IRootView
    {
        void RegisterLoginButton(System.Action callback);
        void ShowStatus(AuthenticationViewController.LoginStatus status, string message);

    }
}
