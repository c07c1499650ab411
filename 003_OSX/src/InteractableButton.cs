/*
 * Image button that switches between base, hover and press images as the mouse enters, leaves and
 * presses it, and runs a single click handler that can be replaced. The constructor installs a
 * tracking area that delivers the enter and exit events. No image shows until SetImages is called,
 * and an image that fails to load is skipped, so the current image stays.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace OSX
{
	[Register ("InteractableButton")]
	public class InteractableButton : NSButton
	{
		/// <summary>
		/// Starts as an empty handler so the first RegisterClickCallback has something to
		/// unsubscribe.
		/// </summary>
		private EventHandler mClickCallback = (object sender, EventArgs e) => {};

		public InteractableButton (IntPtr handle) : base (handle)
		{
			// InVisibleRect makes tracking follow the button's visible rect, so the Frame passed
			// below stops mattering after a resize.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.InVisibleRect  | NSTrackingAreaOptions.MouseEnteredAndExited |
				NSTrackingAreaOptions.ActiveInActiveApp |  NSTrackingAreaOptions.AssumeInside; 

			NSTrackingArea trackingArea = new NSTrackingArea (Frame,  options, this, null);
			AddTrackingArea (trackingArea);
			SetNeedsDisplay ();

			this.Activated += mClickCallback;
		}

		public void SetImages(string baseImage, string hoverImage, string pressImage)
		{
			mBase = TryGetImageNamed (baseImage + ".png");
			mHover = TryGetImageNamed (hoverImage + ".png");
			mPress = TryGetImageNamed (pressImage + ".png");
			SetBaseImage ();
		}

		private NSImage TryGetImageNamed(string imageName) {
			return NSImage.ImageNamed (imageName);
		}

		private void SetHoverImage()
		{
			if(mHover != null)
				this.Image = mHover;
		}

		private void SetPressImage()
		{
			if(mPress != null)
				this.Image = mPress;
		}

		private void SetBaseImage()
		{
			if(mBase != null)
				this.Image = mBase;
		}

		public void ClearState()
		{
			mIsHover = false;
			SetBaseImage ();
		}

		public void RegisterClickCallback(EventHandler clickCallback)
		{
			// Only one click handler is attached at a time: the previous one is removed before the
			// new one is added.
			this.Activated -= mClickCallback;
			this.Activated += clickCallback;
			mClickCallback = clickCallback;
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			mIsHover = true;
			SetHoverImage ();
			base.MouseEntered (theEvent);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			ClearState ();
			base.MouseExited (theEvent);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			SetPressImage ();
			base.MouseDown (theEvent);
			// The base MouseDown tracks the press until the button is released. Afterwards the
			// image goes back to hover or base, depending on whether the pointer is still over the
			// button.
			if (mIsHover) {
				SetHoverImage ();
			} else {
				SetBaseImage ();
			}
		}

		private bool mIsHover = false;
		private NSImage mBase;
		private NSImage mHover;
		private NSImage mPress;
	}
}
