/*
 * A resizable window with a transparent, hidden titlebar and no standard buttons, which the user
 * moves by dragging anywhere on it. A left mouse press arms dragging and the release disarms it.
 * Drag events that arrive while dragging is armed are passed to PerformWindowDrag.
 */
using AppKit;
using Foundation;
using System;

namespace OSX
{
	[Register ("CMWindow")]
	public class CMWindow : NSWindow
	{
		/// <summary>
		/// True between a left mouse down and its matching up; only then do drags move the window.
		/// </summary>
		bool mMouseDragCaptured = false;

		public CMWindow (IntPtr handle)
			: base (handle)
		{			
			Initialize ();
		}

		private void Initialize ()
		{
			StyleMask |=  NSWindowStyle.Resizable;
			TitlebarAppearsTransparent = true;
			TitleVisibility =  NSWindowTitleVisibility.Hidden;
			BackgroundColor =  NSColor.Black;
			IsOpaque = false;

			// The delegate forwards resize notifications to the content view controller.
			Delegate = new CMWindowDelegate (this);

			ShowsToolbarButton = false;
			StandardWindowButton (NSWindowButton.ZoomButton).Hidden = true;
			StandardWindowButton (NSWindowButton.CloseButton).Hidden = true;
			StandardWindowButton (NSWindowButton.MiniaturizeButton).Hidden = true;

		}

		public override void MouseDown(NSEvent e)
		{
			base.MouseDown (e);
			if (e.Type == NSEventType.LeftMouseDown) {
				mMouseDragCaptured = true;
			}
		}

		public override void MouseUp(NSEvent e)
		{
			base.MouseUp (e);
			if (e.Type == NSEventType.LeftMouseUp) {
				mMouseDragCaptured = false;
			}
		}

		public override void MouseDragged (NSEvent e)
		{
			base.MouseDragged (e);
			if (e.Type == NSEventType.LeftMouseDragged && mMouseDragCaptured) {
				PerformWindowDrag (e);
			}
		}

		public override NSButton StandardWindowButton (NSWindowButton b)
		{
			return base.StandardWindowButton (b);
		}
	}
}
