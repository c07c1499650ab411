using AppKit;
using Foundation;
using CoreGraphics;

namespace OSX
{
	public class RemoveServerButton : ServerListButton
	{
		public string UniqueName { get; set; }

		#region NSView Overrides
		/// <summary>
		/// The click handler and image are added on the first move to a superview only.
		/// </summary>
		public override void ViewDidMoveToSuperview()
		{
			base.ViewDidMoveToSuperview();
			if (redXImageView != null)
				return;
			Activated += (sender, e) => Clicked(this, new ServerSelectedEventArgs(UniqueName));
			// Red X image inset 7 points inside the button, 40x40.
			redXImageView = new NSImageView(new CGRect(7, 7, 40, 40));
			redXImageView.Image = NSImage.ImageNamed("RedX.png");
			this.AddSubview(redXImageView);
		}
		#endregion //NSView Overrides

		private NSImageView redXImageView;
	}
}
