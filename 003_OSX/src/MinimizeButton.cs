/*
 * Minimize button that sets its three images and asks PlatformUtil to minimize the window when
 * clicked.
 */
using System;

using Foundation;
using AppKit;

namespace OSX
{
	[Register ("MinimizeButton")]
	public class MinimizeButton : InteractableButton
	{
		public MinimizeButton (IntPtr handle) : base (handle)
		{
			this.SetImages ("minimize", "minimizeHover", "minimizePress");

			RegisterClickCallback ((object sender, EventArgs e) => {
				PlatformUtil.MinimizeWindow ();
			});
		}
	}
}
