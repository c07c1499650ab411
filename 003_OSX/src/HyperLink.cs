namespace OSX { // We had to name it HyperLink because Apple already used the name Hyperlink

	using System;
	using Foundation;
	using AppKit;
	using CoreGraphics;

	/// <summary>
	/// This allows for a clickable URL on the window.
	/// </summary>
	/// <seealso cref="AppKit.NSTextField" />
	[Register ("Hyperlink")]
	public class Hyperlink : NSTextField 
	{
		// I tried using NSColorSpace but it doesn't support Gray so I'm making everything gray here
		private nfloat col = 100.0f / 255.0f;
		const int defaultFont = 22;
		/// <summary>
		/// Used when the field is loaded from a nib or storyboard under the registered name
		/// "Hyperlink".
		/// </summary>
		public Hyperlink(IntPtr handle) : base(handle) {
			// Allow for the custom MinecraftFont
			Font = NSFont.FromFontName("Mojangles", defaultFont);

			// Set the intial value, e.g. when the app starts up
			TextColor = NSColor.FromRgb(col, col, col); ;
			// The link target is the field's current text, so the text must be a full URL;
			// changing StringValue later does not update the link attributes.
			makeHyperlink(this, StringValue);
		}

		public Hyperlink(CGRect rect, int pointSize = defaultFont) : base(rect) {
			Font = NSFont.FromFontName("Mojangles", pointSize);

			// Set the intial value, e.g. when the app starts up
			TextColor = NSColor.FromRgb(col, col, col); ;
			makeHyperlink(this, StringValue);
		}

		/// <summary>
		/// Left empty so that the base class does not handle the press; opening the link is done in
		/// MouseUp.
		/// </summary>
		public override void MouseDown (NSEvent theEvent)
		{
		}
		
		public override void MouseUp (NSEvent theEvent)
		{
			// Opens whatever text the field currently holds, whether or not it matches the link
			// attribute set earlier.
			NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl(StringValue));
		}

		#region makeSetText/mouseActions

		void makeHyperlink(NSTextField field, string linkUrl)
		{
			// Setup so we can add the link
			NSMutableAttributedString attrs = new NSMutableAttributedString (field.StringValue);
			NSRange range = new NSRange (0, field.StringValue.Length);
			NSUrl url = new NSUrl (linkUrl);
			NSMutableParagraphStyle style = new NSMutableParagraphStyle ();

			// Keep the field's own line breaking and alignment for the link.
			style.LineBreakMode = field.Cell.LineBreakMode;
			style.Alignment = field.Alignment;

			// Add the link and styling
			attrs.BeginEditing();
			attrs.AddAttribute(NSStringAttributeKey.Link, url, range);
			attrs.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Blue, range);
			attrs.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), range);
			// The paragraph style covers the whole string so the field's own alignment and line
			// breaking still apply once the attributed value takes over.
			attrs.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, attrs.Length));
			attrs.EndEditing();

			// Make it so.
			field.AttributedStringValue = attrs;
		}

		#endregion

		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
