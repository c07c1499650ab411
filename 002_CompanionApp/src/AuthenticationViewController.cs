/*
 * Runs the sign-in flow: an account login starts on Init and on each button press, a successful
 * login triggers credential population, and the resulting role decides which controller is pushed
 * next. mLoginInProgress is the shared guard across these steps. It is set when a login starts and
 * cleared only when the flow ends in a failure or a disallowed role, so presses during a running
 * attempt are ignored. Results may arrive off the UI thread, so view updates go through
 * CallOnMainThread.
 */
using System;

using CompanionApp.Properties;

namespace CompanionApp
{
  public class AuthenticationViewController : ViewController
  {
    public enum LoginStatus
    {
      LoginAD,
      FailedLoginAD,
      LoginMuts, 
      FailedLoginMuts,
      NotAllowed
    }

    public delegate void ADLoginCallback(string identityToken, string accessToken, LoginStatus status);

    private LoginStatus mStatus;
    private bool mLoginInProgress;

    public override void Init( IView view, RootViewController root)
    {
      base.Init( view, root );
      GetView().RegisterLoginButton( PerformLogin );
      // Starts the first login at once rather than waiting for the button.
      PerformLogin();
    }

    private IAuthenticationRootView GetView() { return (IAuthenticationRootView)mView; }

    private string GetStatusString(LoginStatus status)
    {
      switch (status)
      {
      case LoginStatus.FailedLoginAD:
        return Loc.ad_status_loginfailed;
      case LoginStatus.FailedLoginMuts:
        return Loc.ad_status_serviceloginfailed;
      case LoginStatus.LoginAD:
        return Loc.ad_status_loggingin;
      case LoginStatus.LoginMuts:
        return Loc.ad_status_servicelogin;
      case LoginStatus.NotAllowed:
        return Loc.ad_status_notallowed;
      }
      // Any status not listed above yields an empty status text.
      return "";
    }

    private void PerformLogin()
    {
      if( !mLoginInProgress )
      {
        mLoginInProgress = true;
        // Shows mStatus, which starts as the enum default LoginAD.
        GetView().ShowStatus( mStatus, GetStatusString( mStatus ) );
        (CompanionApp.Get() as ClassroomMode).Credentials.ADAuthenticator.BeginADLogin( OnADLogin );
      }
    }

    private void OnADLogin(string identityToken, string accessToken, bool success)
    {
      mLoginInProgress = true;
      LoginStatus status = success ? LoginStatus.LoginMuts : LoginStatus.FailedLoginAD;
      CompanionApp.Get().Platform.CallOnMainThread( () => GetView().ShowStatus( status, GetStatusString( status ) ) );
      if (success)
      {
        PopulateCredentials( identityToken, accessToken );
      }
      else
      {
        // Clearing the guard lets the login button start a new attempt.
        mLoginInProgress = false;
      }
    }

    private async void PopulateCredentials(string identityToken, string accessToken)
    {
      bool success = await (CompanionApp.Get() as ClassroomMode).Credentials.PopulateCredentials( accessToken, identityToken );
      CompanionApp.Get().Platform.CallOnMainThread( () => CredentialsPopulated( success ) );
    }

    private void CredentialsPopulated( bool success )
    {
      var app = CompanionApp.Get();
      var creds = (app as ClassroomMode).Credentials;
      LoginStatus status;

      if ( success )
      {
        switch ( creds.Role )
        {
        case RoleChecker.Role.Unknown:
          status = LoginStatus.NotAllowed;
          break;
        case RoleChecker.Role.Teacher:
          // Teachers and students leave the guard set, since a new controller takes over.
          app.PushController( new ServerListRootController(CompanionApp.Get().Platform.isURILaunched()) );
          return;
        case RoleChecker.Role.Student:
          app.PushController( new WSServerWaitRootController() );
          return;
        default:
          // Any role other than the three listed is treated as a service login failure.
          status = LoginStatus.FailedLoginMuts;
          break;
        }
      }
      else
      {
        status = LoginStatus.FailedLoginMuts;
      }

      GetView().ShowStatus( status, GetStatusString( status ) );
      mLoginInProgress = false;
    } 
  }
}
