/*
 * Creates screens by replacing the first window's content view controller with a storyboard scene
 * chosen by RootViewType. The new controller is sized to the window's current frame before it is
 * installed, and the result is passed to the platform's SetView.
 */
namespace OSX
{
    using CompanionApp;
	using AppKit;
    using CoreGraphics;

    public class ViewFactoryOSX : IViewFactory
    {
        private IRootView LoadScreenViewFromStoryboard(string name)
        {
            // Windows[0] is used as the window to swap, and its size is read before the swap.
            CGSize size = NSApplication.SharedApplication.Windows[0].Frame.Size;
            

            var orig = NSApplication.SharedApplication.Windows[0].ContentViewController;
            // The scene is found by identifier in the same storyboard as the current controller.
            var newController = orig.Storyboard.InstantiateControllerWithIdentifier(name) as NSViewController;

            newController.View.SetFrameSize(size);
            orig.View.Window.ContentViewController = newController;
            orig.RemoveFromParentViewController();

            // Returns null if the scene's controller does not implement IRootView, and CreateView
            // then skips SetView.
            return newController as IRootView;
        }

        IRootView IViewFactory.CreateView(RootViewType type)
        {
            IRootView root = null;

            switch (type)
            {
                case RootViewType.AuthenticationRootView:
                    root = LoadScreenViewFromStoryboard("AuthenticationView");
                    break;
                case RootViewType.TestRootView:
                    // The test screen loads the "TestView" scene and the map screen loads
                    // "DashboardView".
                    root = LoadScreenViewFromStoryboard("TestView");
                    break;
                case RootViewType.MapRootView:
                    root = LoadScreenViewFromStoryboard("DashboardView");
                    break;
                case RootViewType.ServerListRootView:
                    root = LoadScreenViewFromStoryboard("ServerListView");
                    break;
                case RootViewType.WSServerWaitRootView:
                    root = LoadScreenViewFromStoryboard("WSServerWaitView");
                    break;
                // Unlisted view types return null and leave the current screen in place.
                default:
                    break;
            }

            if (root != null)
            {
                global::CompanionApp.CompanionApp.Get().Platform.SetView(root);
            }
            return root;
        }

    }
}
