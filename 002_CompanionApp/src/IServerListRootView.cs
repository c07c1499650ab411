/*
 * The server list root view gives access to its list, add-server menu and add-button views, and
 * takes a callback for the wait-connection button.
 */
using System;
using static CompanionApp.ServerFinder;
using static CompanionApp.ServerListModel;

namespace CompanionApp
{
    public interface IServerListRootView : IRootView
    {
        IServerListView GetServerListView();

        IAddServerMenuView GetAddServerMenuView();

        IAddServerButtonView GetAddServerButtonView();

        void RegisterWaitConnectionButtonCallback(Action callback);
    }
}
