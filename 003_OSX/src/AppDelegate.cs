namespace OSX {
    using AppKit;
    using Foundation;
    using CompanionApp;
    
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate {
        // In order to prevent a crash when closing we use a flag to not enter applicationShouldTerminate more than once
        private bool mTerminating = false;
        // Set when the first pass starts UnInit, so a second quit before it completes waits for it
        private bool mUnInitStarted = false;
        public static bool isURIlaunched = false;
        public AppDelegate()
        {
        }

		public override void DidFinishLaunching (NSNotification notification)
		{
            // The platform and authenticator are built first and the app is registered globally
            // before Init, so code running during Init can call CompanionApp.Get().
            var myCompanionApp = new ClassroomMode(new AppPlatformOSX(), new ADAuthenticator());

            global::CompanionApp.CompanionApp.Set(myCompanionApp);

            myCompanionApp.Init();
        }

            public override void WillFinishLaunching(NSNotification notification)
        {
            // Registering in WillFinishLaunching rather than DidFinishLaunching lets a get-URL
            // event that launched the app reach the handler before startup completes.
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this.Self, new ObjCRuntime.Selector("handleGetURLEvent:withReplyEvent:"),
               AEEventClass.Internet, AEEventID.GetUrl);
        }

        [Export("handleGetURLEvent:withReplyEvent:")]
        private void HandlegetURLEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
            // Only records that a URL arrived; the URL itself is never read here.
            isURIlaunched = true;
        }

		public override void WillTerminate (NSNotification notification)
		{
		}
		
		public override NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender)
		{
			// The first pass always cancels and starts an asynchronous UnInit; its completion sets
			// mTerminating and calls Terminate again, and the second pass returns Now.
			if (!mTerminating) {
				if (mUnInitStarted)
					return NSApplicationTerminateReply.Cancel;
				mUnInitStarted = true;
				// cancel the termination, let the app continue to run, and asynchronously finish shutting down the app
				// to allow for (a) the hiding of the window so user gets responsive feedback that App is closing
				// and (b) the all over app shutdown to take place on the main thread
				NSApplication.SharedApplication.Hide(NSApplication.SharedApplication);
                // The callback runs on a background thread, so Terminate is posted back to the
                // main thread.
                global::CompanionApp.CompanionApp.Get().UnInit(() => { // will be called from background thread
                    mTerminating = true;
                    // The shared instance is cleared before the second Terminate, so nothing can
                    // reach a torn-down app during the final pass.
                    global::CompanionApp.CompanionApp.Set(null);
                    NSApplication.SharedApplication.InvokeOnMainThread(() => {
                        NSApplication.SharedApplication.Terminate(this);
                    });
                });
                NSApplication.SharedApplication.Unhide(NSApplication.SharedApplication);

				return NSApplicationTerminateReply.Cancel;
            }
            // on the second loop around, we really want to close, so let it close
            return NSApplicationTerminateReply.Now;
        }

        public void onMouseDrag(NSEvent e)
        {
        }
        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            return true;
        }
    }

    static class MainClass {
        static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
