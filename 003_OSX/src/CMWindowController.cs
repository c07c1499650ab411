/*
 * Controls the main window. Once the window loads, it writes the content view's size to the
 * console, and its showHelp action opens the help URL through the shared workspace.
 */
using System;

using AppKit;
using Foundation;

namespace OSX
{
	[Register ("CMWindowController")]
	public class CMWindowController : NSWindowController
	{
		public CMWindowController (IntPtr handle) : base (handle)
		{
		}

		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();
			Console.WriteLine (ContentViewController.View.Frame.Size);
		}

		[Action ("showHelp:")]
		public void showHelp (NSObject sender)
		{
			NSUrl helpUrl = new NSUrl ("http://help-site.example");
			NSWorkspace.SharedWorkspace.OpenUrl (helpUrl);
		}
	}
}
