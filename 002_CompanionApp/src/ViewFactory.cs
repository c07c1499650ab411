/*
 * Lists the kinds of root view and a factory that creates a root view for a given kind.
 */
namespace CompanionApp
{
    public enum RootViewType
    {
        TestRootView,
        MapRootView,
        AuthenticationRootView,
        ServerListRootView,
        LoginRootView,
        WSServerWaitRootView
    }

    public interface IViewFactory
    {
        IRootView CreateView(RootViewType viewType);
    }
}
