/*
 * Toggle button controller that reports the button's on/off state to one registered callback on
 * each click.
 */
using AppKit;
using CompanionApp;
using Foundation;
using System;

namespace OSX
{
	[Register ("HamburgerButtonView")]
	public class HamburgerButtonView : NSViewController, CompanionApp.IHamburgerButtonView
	{
		Action<bool> buttonClicked;

		public HamburgerButtonView (IntPtr handle) : base (handle)
		{
		}
	        
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}
        
		[Action ("ButtonClicked:")]
		void ButtonClicked (NSObject sender)
		{
			// Nothing happens until a callback is registered; the argument is true when the
			// button's state is On after the click.
			if (buttonClicked != null)
				buttonClicked(HamburgerButton.State == NSCellStateValue.On);
		}

		#region IHamburgerButtonView

		void IHamburgerButtonView.RegisterOnButtonPress (Action<bool> onButtonPress)
		{
			// Replaces any earlier callback.
			buttonClicked = onButtonPress;
		}

		#endregion

		[Outlet]
		NSButton HamburgerButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (HamburgerButton != null) {
				HamburgerButton.Dispose ();
				HamburgerButton = null;
			}
		}
	}
}
