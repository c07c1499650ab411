/*
 * Passes window resize events, together with the window's new frame, to the content view
 * controller when that controller implements IResizableView.
 */
using AppKit;
using Foundation;
using CoreGraphics;


namespace OSX
{
	public class CMWindowDelegate : NSWindowDelegate
	{
		public override void DidResize (NSNotification notification)
		{
			IResizableView resizeView = mWindow.ContentViewController as IResizableView;	

			if (resizeView != null) {
				resizeView.onDidResize (notification, mWindow.Frame);
			}
		}

		CMWindow mWindow;

		public CMWindowDelegate (CMWindow window)
		{
			mWindow = window;
		}
	}
}
