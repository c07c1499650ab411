/*
 * Supplies the macOS side of IAppPlatform that the shared CompanionApp code calls. It covers
 * main-thread dispatch, console logging, the view factory, an HTTP handler, the OS version, the
 * documents path and the URL-launch flag that AppDelegate sets.
 */
using Foundation;
using System.Net.Http;
using AppKit;
using System;
using CompanionApp;


namespace OSX
{
    public class AppPlatformOSX : IAppPlatform
    {
        private ViewFactoryOSX mViewFactory = new ViewFactoryOSX();

        void IAppPlatform.CallOnMainThread(Action dispatch)
        {
			// Queues the action on the main run loop and returns at once, without waiting for it
			// to run.
			NSApplication.SharedApplication.BeginInvokeOnMainThread (() => {
				dispatch();
			});
        }
        void IAppPlatform.AssertMainThread()
        {
            NSApplication.EnsureUIThread();
        }

        void IAppPlatform.DebugLog(string message)
        {
            Console.WriteLine(message);
        }

        void IAppPlatform.Warning(string message)
        {
            Console.WriteLine(message);
        }

		IViewFactory IAppPlatform.GetViewFactory() {
			return mViewFactory;
		}

		void IAppPlatform.SetView(IRootView newView)
        {
        }
        HttpMessageHandler IAppPlatform.GetHttpHandler()
        {
			return new NSUrlSessionHandler();
        }

		String IAppPlatform.GetOSVersion() {
			var major = NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major;
			var minor = NSProcessInfo.ProcessInfo.OperatingSystemVersion.Minor;
			// Only the major and minor numbers are joined, with a dot, after "MacOS "; the patch
			// number is left out.
			return "MacOS " + major + "." + minor;
		}

        bool IAppPlatform.isURILaunched()
        {
            // Reports whether AppDelegate's get-URL Apple event handler has fired; the static flag
            // is only ever set to true.
            return AppDelegate.isURIlaunched;
        }

        String IAppPlatform.GetDocumentsDir() {
            // Appends "/Documents" to the folder .NET reports for SpecialFolder.Personal.
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Documents";
        }

    }
}
