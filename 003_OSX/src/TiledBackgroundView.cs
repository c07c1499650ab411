using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace OSX
{
	/// <summary>
	/// Fills its bounds with the backgroundTile.png pattern.
	/// </summary>
	[Register ("TiledBackgroundView")]
	public class TiledBackgroundView : NSView
	{
		private NSColor backgroundTileColor;

		public TiledBackgroundView (IntPtr handle) : base (handle)
		{
			backgroundTileColor = NSColor.FromPatternImage (NSImage.ImageNamed ("backgroundTile.png"));
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			NSGraphicsContext currentContext = NSGraphicsContext.CurrentContext;

			// Save the current graphics context
			currentContext.SaveGraphicsState ();

			// Apply a translation (must change phase to be in-sync with window movement)
			NSGraphicsContext.CurrentContext.PatternPhase =  new CGPoint (0, Frame.Size.Height);
		

			// Fill the entire rect with the backgroundTileColor
			backgroundTileColor.Set ();
			// The pattern phase is set from the frame height so tiles stay anchored as the window
			// moves or resizes.
			NSGraphics.RectFill (Bounds);

			// Restore current graphics context
			currentContext.RestoreGraphicsState ();

			// Call base
			base.DrawRect (dirtyRect);
		}
	}
}
