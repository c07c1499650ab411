/*
 * Full-screen toggle button that shows restore-down images while in full screen and maximize
 * images otherwise. The icon is chosen again on construction and on each frame size change. A
 * click toggles full screen and clears the hover state.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace OSX
{
	[Register ("MaximizeButton")]
	public class MaximizeButton : InteractableButton
	{
		public MaximizeButton (IntPtr handle) : base (handle)
		{
			this.UpdateIcon ();
			RegisterClickCallback ((object sender, EventArgs e) => {
				PlatformUtil.ToggleFullScreen ();
				this.ClearState ();
			});
		}

		public override void SetFrameSize (CGSize newSize)
		{
			this.UpdateIcon ();
			base.SetFrameSize (newSize);
		}

		private void UpdateIcon()
		{
			if (PlatformUtil.IsFullscreen ()) {
				this.SetImages("RestoreDown", "RestoreDownHover", "RestoreDownPress");
			} else {
				this.SetImages ("Maximize", "MaximizeHover", "MaximizePress");
			}
		}

	}
}
