/*
 * Builds the authentication root view through the shared view factory and hands it to one view
 * controller, which Init starts and UnInit stops before the view reference is dropped.
 */
namespace CompanionApp
{
    public class AuthenticationRootController : RootViewController
    {
        public override void Init()
        {
            //
            // Create all views
            //
            mContract = (CreateRootView(RootViewType.AuthenticationRootView) as IAuthenticationRootView);

            mController.Init(mContract, this);
        }

        public override void UnInit()
        {
            //
            // Remove all pointers
            //
            mController.UnInit();
            mContract = null;
        }

        AuthenticationViewController mController = new AuthenticationViewController();
        IAuthenticationRootView mContract;
    }

}
