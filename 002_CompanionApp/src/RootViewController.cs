/*
 * Root controllers implement Init and UnInit; CreateRootView gets a view by type from the platform
 * factory.
 */
namespace CompanionApp
{
    public abstract class RootViewController
    {
        public abstract void Init();
        public abstract void UnInit();

        public IRootView CreateRootView(RootViewType type)
        {
            return CompanionApp.Get().Platform.GetViewFactory().CreateView(type);
        }
    }
}
