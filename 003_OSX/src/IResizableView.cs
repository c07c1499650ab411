using AppKit;
using Foundation;
using CoreGraphics;

namespace OSX {
	/// <summary>
	/// Implemented by views or controllers that must lay out their contents again when the window
	/// changes size.
	/// </summary>
	public interface IResizableView {
		/// <summary>
		/// Will be called anytime the NSWindow is resized to give the controller a chance to update their
		/// elements.
		/// </summary>
		/// <param name="notification">Notification.</param>
		/// <param name="size">Size.</param>
		void onDidResize(NSNotification notification, CGRect size);
	}
}
