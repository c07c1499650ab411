/*
 * Exit button that sets its three cross images and, when clicked, asks PlatformUtil to exit the
 * window.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace OSX
{
	[Register ("ExitButton")]
	public class ExitButton : InteractableButton
	{
		public ExitButton (IntPtr handle) : base (handle)
		{
			this.SetImages ("ExitCross", "ExitCrossHover", "ExitCrossPress");

			RegisterClickCallback ((object sender, EventArgs e) => {
				PlatformUtil.ExitWindow ();
			});
		}

	}
}
