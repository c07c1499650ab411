/*
 * Abstracts the host platform: main-thread dispatch and checks, logging, setting the root view,
 * view creation, OS version, documents path and the HTTP handler.
 */
using System;
using System.Net.Http;

namespace CompanionApp
{
    public interface IAppPlatform
    {
        void CallOnMainThread(Action dispatch);
        void DebugLog(String message);
        void Warning(String message);
        void SetView(IRootView newView);
        IViewFactory GetViewFactory();
        String GetOSVersion();
        void AssertMainThread();
        bool isURILaunched();
        string GetDocumentsDir();
        HttpMessageHandler GetHttpHandler();
    }
}
