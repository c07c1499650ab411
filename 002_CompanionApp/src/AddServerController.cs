/*
 * Connects an add-server button to an add-server menu. Clicking the button shows the menu and Back
 * hides it. The menu's add request goes straight to the callback set through
 * RegisterOnAddServerCallback, and the view gets that callback's status back.
 */
using System;

namespace CompanionApp
{
  public class AddServerController : ViewController
  {
    Func<string, string, string, ServerListController.ServerAddStatus> mAddServerCallback = null;
    IAddServerButtonView mServerButtonView;

    public void Init(IAddServerMenuView serverMenu, IAddServerButtonView serverButton, RootViewController root)
    {
      base.Init( serverMenu, root );
      mModel = new AddServerModel();

      mServerButtonView = serverButton;
      mServerButtonView.RegisterOnClick( OnInitialAddServerClick );

      GetView().RegisterOnAddServerClick( OnAddServerClick );
      GetView().RegisterOnBackClick( OnBackClick );
    }

    public override void UnInit()
    {
      base.UnInit();
    }

    /// <summary>
    /// Must be called before the menu's add click fires, because OnAddServerClick invokes the
    /// stored delegate with no null check. A later call replaces the earlier callback.
    /// </summary>
    public void RegisterOnAddServerCallback(Func<string, string, string, ServerListController.ServerAddStatus> callback)
    {
      mAddServerCallback = callback;
    }

    private AddServerModel GetModel() { return mModel as AddServerModel; }
    private IAddServerMenuView GetView() { return mView as IAddServerMenuView; }

    private void OnInitialAddServerClick()
    {
      GetView().Show(true);
    }

    private void OnBackClick()
    {
      GetView().Show(false);
    }

    private ServerListController.ServerAddStatus OnAddServerClick(string name, string ip, string port)
    {
      return mAddServerCallback(name, ip, port);
    }
  }

  public class AddServerModel : IModel
  {
  }
}
