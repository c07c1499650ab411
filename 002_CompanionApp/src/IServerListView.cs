/*
 * The server list view holds two kinds of entries, external servers and servers, each with add,
 * remove and update calls, and reports selection and removal through callbacks.
 */
using System;
using static CompanionApp.ExternalServersFile;
using static CompanionApp.ServerFinder;
using static CompanionApp.ServerListModel;

namespace CompanionApp
{
    public interface IServerListView : IView
    {
        void AddExternalServer(ExternalServerStatus external);

        void RemoveExternalServer(ExternalServerStatus external);

        void UpdateExternalServer(ExternalServerStatus external);

        void AddServer(Server server);

        void RemoveServer(Server server);

        void UpdateServer(Server server);

        void RegisterOnServerSelect(Action<String> callback);

        void RegisterOnRemoveExternalServerClick(Action<ExternalServer> callback);

        /// <summary>
        /// Shows connection progress as a status plus message text.
        /// </summary>
        void ShowConnectProgress(ConnectStatus status, String message);
    }
}
