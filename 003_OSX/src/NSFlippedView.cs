/*
 * Two view subclasses: one with a top-left origin, and one that draws images without smoothing.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;

namespace OSX
{
    public class NSFlippedView : NSView
    {
        public NSFlippedView(CGRect frameRect) : base(frameRect) { }
        /// <summary>
        /// In a flipped view, y grows downward from the top edge.
        /// </summary>
        public override bool IsFlipped { get { return true; } }
    }

    [Register("NonIterpolatingNSImageView")]
    public class NonIterpolatingNSImageView : NSImageView
    {
        public NonIterpolatingNSImageView(IntPtr handle) : base(handle) { }
        public NonIterpolatingNSImageView(CGRect frameRect) : base(frameRect) { }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Interpolation is turned off before the base class draws, so scaled images keep hard
            // pixel edges.
            NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.None;
            base.DrawRect(dirtyRect);
        }
    }
}
