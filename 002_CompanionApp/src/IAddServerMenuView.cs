/*
 * A menu view for adding a server, whose add callback takes three strings and returns an add
 * status.
 */
using System;

namespace CompanionApp
{
    public interface IAddServerMenuView : IView
    {
        void Show(bool isVisible);
        void RegisterOnAddServerClick(Func<string, string, string, ServerListController.ServerAddStatus> callback);
        void RegisterOnBackClick(Action callback);
    }
}
