namespace OSX
{
    using System;
    using AppKit;
    using Foundation;
    using CoreGraphics;

    [Register("MojanglesTextField")]
    public class MojanglesTextField : NSTextField
    {
        nfloat col=100f/255f;

        public MojanglesTextField(IntPtr handle) : base(handle)
        {
            this.Font = NSFont.FromFontName("Mojangles", 22);
            // NSColor.FromRgb takes components from 0 to 1, so 100 of 255 is written as a fraction.
            TextColor = NSColor.FromRgb(col, col, col);
        }
        public MojanglesTextField(CoreGraphics.CGRect rect, int pointSize = 22) : base(rect)
        {
            this.Font = NSFont.FromFontName("Mojangles", pointSize);
            TextColor = NSColor.FromRgb(col, col, col);
        }
        private void ReleaseDesignerOutlets()
        {
        }

        //HitTest only so that the rest will be hit
        public override NSView HitTest(CGPoint aPoint)
        {
            // Returning null lets clicks pass through to the views beneath, such as the map under
            // player labels.
            return null;
        }
    }
}
