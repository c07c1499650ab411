/*
 * Builds the server list screen: Init creates the root view, hands its sub-views to the list and
 * add-server controllers, and routes the add-server callback into the list controller. The
 * wait-connection button replaces this screen with WSServerWaitRootController.
 */
namespace CompanionApp
{
    /// <summary>
    /// Root controller of the server list screen. Wires the server list and the add-server menu together.
    /// </summary>
    public class ServerListRootController : RootViewController
    {
        private IServerListRootView mRootView;
        private ServerListController mServerListController;
        private AddServerController mAddServerController = new AddServerController();

        public ServerListRootController(bool connectToLocalGame = false)
        {
            mServerListController = new ServerListController(connectToLocalGame);
        }

        public override void Init()
        {
            mRootView = CreateRootView(RootViewType.ServerListRootView) as IServerListRootView;
            // The button is ignored while the list controller reports an active connection
            // request, so a pending connection is not torn down by a screen swap.
            mRootView.RegisterWaitConnectionButtonCallback(() =>
            {
                if (!mServerListController.ActiveConnectionRequest)
                {
                    CompanionApp.Get().ReplaceController(new WSServerWaitRootController());
                }
            });
            mServerListController.Init(mRootView.GetServerListView(), this);
            mAddServerController.Init(mRootView.GetAddServerMenuView(), mRootView.GetAddServerButtonView(), this);
            // Adding a server is delegated to the list controller, whose returned ServerAddStatus
            // goes back to the add-server controller.
            mAddServerController.RegisterOnAddServerCallback(
                new System.Func<string, string, string, ServerListController.ServerAddStatus>(mServerListController.OnAddServerListClick));
        }

        public override void UnInit()
        {
            mRootView = null;
            mServerListController.UnInit();
        }
    }
}
