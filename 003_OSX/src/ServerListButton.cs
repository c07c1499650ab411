/*
 * Dark, borderless button base class that paints its own background by drawing into its Image on
 * every redraw. Setup runs in ViewDidMoveToSuperview, which fills in the colour and empty images,
 * so drawing expects it to have run first. Subclasses call RepositionControlX to pin controls to
 * the right edge.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using System.Drawing;

namespace OSX {
	public class ServerListButton : NSButton {
		public EventHandler<ServerSelectedEventArgs> Clicked;
		NSColor backgroundColor;

		public override void ViewDidMoveToSuperview()
		{
			base.ViewDidMoveToSuperview();

			// set up our initial attributes
			Bordered = false;
			backgroundColor = NSColor.FromRgb(0.262f, 0.262f, 0.262f);

			Image = new NSImage();
			AlternateImage = new NSImage();
			SetButtonType(NSButtonType.MomentaryChange);
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			var size = new CGSize(Frame.Width, Frame.Height);
			// The fill is painted into Image before base.DrawRect so the button's own drawing
			// lands on top of it.
			DrawButtonBackground(Image, size, backgroundColor);
			base.DrawRect(dirtyRect);
		}

		/// <summary>
		/// Only X changes: width 300 with margin 30 puts the control's left edge at 270, keeping
		/// its Y and size.
		/// </summary>
		protected void RepositionControlX(NSView control, float rightMargin, CGSize size) {
			var oldPosition = control.Frame;
			control.Frame = new CGRect(
				size.Width - rightMargin,
				oldPosition.Y,
				oldPosition.Width,
				oldPosition.Height
			);
		}

		NSImage DrawButtonBackground(NSImage image, CGSize size, NSColor color) {
			var borderThickness = 2f;
			var frameWidth = (float)size.Width;
			var frameHeight = (float)size.Height;

			// The image is resized to match the button on each draw, then filled and edged with
			// 2-point black strips.
			image.Size = size;						
			image.LockFocus();
		
			color.DrawSwatchInRect(new CGRect(0, 0, frameWidth, frameHeight));

			var borderColor = NSColor.Black;

			// top
			borderColor.DrawSwatchInRect(new CGRect(0, 0, frameWidth, borderThickness));

			// bottom
			borderColor.DrawSwatchInRect(new CGRect(0, frameHeight - borderThickness, frameWidth, borderThickness));

			// left
			borderColor.DrawSwatchInRect(new CGRect(0, 0, borderThickness, frameHeight));

			// right
			borderColor.DrawSwatchInRect(new CGRect(frameWidth - borderThickness, 0, borderThickness, frameHeight));

			image.UnlockFocus();
			return image;
		}
	}
}
