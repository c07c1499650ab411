/*
 * Screen shown while waiting for a connection. It displays a command for the user to copy, a
 * status message, and an OK button and download link for failure states. CompanionApp sets the
 * command text and calls ShowConnectState, which hides every optional control and then reveals
 * only those for the given state; the OK action returns the view to Waiting. Font sizes scale with
 * the window: ViewDidLoad records the designed frame, and each resize from the window delegate
 * recomputes sizes against it. The exit button exits only when the registered predicate returns
 * true.
 */
using Foundation;
using AppKit;
using CoreGraphics;
using CompanionApp;
using System;
using CompanionApp.Properties;

namespace OSX
{
	[Register ("WSServerWaitView")]
	public class WSServerWaitView : NSViewController, IWSServerWaitRootView, IRootView, IView, IResizableView
	{
		public WSServerWaitView (IntPtr handle) : base (handle)
		{
		}


		[Action("CopyClick:")]
		void CopyClick(NSObject sender)
		{
			// Replaces the general pasteboard's contents with the stored command text under the
			// string pasteboard type.
			var pb = NSPasteboard.GeneralPasteboard;
			pb.ClearContents ();

			pb.SetDataForType ((NSData)mCommandText, "NSStringPboardType");
		}

		[Action ("OkClick:")]
		void OkClick(NSObject sender)
		{
			((IWSServerWaitRootView)this).ShowConnectState (WSServerWaitRootController.ConnectState.Waiting, Loc.wait_status_notconnected);
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			this.ApplicationName.TextColor = PlatformUtil.GetMojanglesColor();
			this.OkButtonText.TextColor = PlatformUtil.GetMojanglesColor ();

			// This frame is the reference every later font scale is measured against, so it must
			// be recorded before UpdateFontSizes runs.
			mOriginalViewFrame = View.Frame;

			UpdateFontSizes (mOriginalViewFrame);
			this.CopyButton.SetImages ("copy", "copyHover", "copyPress");
			this.OkButton.SetImages ("button", "buttonHover", "buttonPress");

			this.ExitButton.RegisterClickCallback ((object sender, EventArgs e) => {
				if(this.mShouldExit())
					PlatformUtil.ExitWindow();
			});
		}

		private void UpdateFontSizes(CGRect size)
		{
			nfloat oR = this.mOriginalViewFrame.Height / this.mOriginalViewFrame.Width;
			// The factor follows whichever dimension limits the view. For example, a designed
			// 800x600 frame (oR 0.75) resized to 1600x900 gives 0.5625, which is not above 0.75,
			// so factor is 900/600 = 1.5 and 32pt text becomes 48pt.
			nfloat factor = (size.Height / size.Width > oR) ? size.Width / this.mOriginalViewFrame.Width : size.Height / this.mOriginalViewFrame.Height;
			
			this.VersionNumber.Font = this.StatusText.Font = this.OkButtonText.Font = this.ConnectionText.Font = this.ApplicationName.Font = NSFont.FromFontName ("Mojangles", 32 * factor);
			this.DownloadLink.Font = NSFont.FromFontName ("Mojangles", 24  * factor);
		}


		void IResizableView.onDidResize (NSNotification notification, CGRect size)
		{
			UpdateFontSizes (size);
		}

		void IWSServerWaitRootView.SetWaitCommandText (string text)
		{
			mCommandText = text;
		}

		void IWSServerWaitRootView.ShowConnectState (WSServerWaitRootController.ConnectState state, string message)
		{
			// Every optional control starts hidden, so nothing from the previous state stays
			// visible unless this state shows it.
			string cText = "";
			this.OkButton.Hidden = true;
			this.OkButtonText.Hidden = true;
			this.CopyButton.Hidden = true;
			this.Textbox.Hidden = true;
			this.ConnectionText.Hidden = true;
			this.DownloadLink.Hidden = true;

			switch (state)
			{
				case WSServerWaitRootController.ConnectState.Waiting:
					// Only the Waiting state shows the command text and copy button.
					cText = mCommandText;
					this.CopyButton.Hidden = false;
					this.Textbox.Hidden = false;
					this.ConnectionText.Hidden = false;
					break;
				// These states show only the OK button and its text; clicking OK goes back to
				// Waiting.
				case WSServerWaitRootController.ConnectState.CheckingTenancy:
				case WSServerWaitRootController.ConnectState.NotConnectedHost:
				case WSServerWaitRootController.ConnectState.Rejected:
				case WSServerWaitRootController.ConnectState.ThisOutOfDate:
				case WSServerWaitRootController.ConnectState.MinecraftOutOfDate:
				case WSServerWaitRootController.ConnectState.FailedGetInfo:
					this.OkButton.Hidden = false;
					this.OkButtonText.Hidden = false;
					break;
				default:
					break;
			}

			this.DownloadLink.Hidden = true;
			// The download link appears only for the refused and out-of-date states.
			if (state == WSServerWaitRootController.ConnectState.Rejected
				|| state == WSServerWaitRootController.ConnectState.ThisOutOfDate
				|| state == WSServerWaitRootController.ConnectState.MinecraftOutOfDate)
			{
				this.DownloadLink.Hidden = false;
			}
			this.StatusText.StringValue = message;
			// The version label is refreshed on every state change.
			this.VersionNumber.StringValue = "v" + CompanionApp.CompanionApp.Get ().Version;
			this.ConnectionText.StringValue = cText;
		}

		void IWSServerWaitRootView.RegisterOnExitButton (Func<bool> onExit)
		{
			mShouldExit = onExit;
		}

		[Outlet]
		MojanglesTextField ApplicationName { get; set; }

		[Outlet]
		MojanglesTextField ConnectionText { get; set; }

		[Outlet]
		InteractableButton CopyButton { get; set; }

		[Outlet]
		MojanglesTextField DownloadLink { get; set; }

		[Outlet]
		InteractableButton ExitButton { get; set; }

		[Outlet]
		InteractableButton OkButton { get; set; }

		[Outlet]
		MojanglesTextField OkButtonText { get; set; }

		[Outlet]
		MojanglesTextField StatusText { get; set; }

		[Outlet]
		NSImageView Textbox { get; set; }

		[Outlet]
		MojanglesTextField VersionNumber { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ApplicationName != null) {
				ApplicationName.Dispose ();
				ApplicationName = null;
			}

			if (ConnectionText != null) {
				ConnectionText.Dispose ();
				ConnectionText = null;
			}

			if (CopyButton != null) {
				CopyButton.Dispose ();
				CopyButton = null;
			}

			if (DownloadLink != null) {
				DownloadLink.Dispose ();
				DownloadLink = null;
			}

			if (this.ExitButton != null) {
				this.ExitButton.Dispose ();
				this.ExitButton = null;
			}

			if (OkButton != null) {
				OkButton.Dispose ();
				OkButton = null;
			}

			if (OkButtonText != null) {
				OkButtonText.Dispose ();
				OkButtonText = null;
			}

			if (StatusText != null) {
				StatusText.Dispose ();
				StatusText = null;
			}

			if (VersionNumber != null) {
				VersionNumber.Dispose ();
				VersionNumber = null;
			}

			if (Textbox != null) {
				Textbox.Dispose ();
				Textbox = null;
			}
		}

		/// <summary>
		/// Exit is allowed by default until RegisterOnExitButton replaces this predicate.
		/// </summary>
		private Func<bool> mShouldExit = () => { return true; };
		/// <summary>
		/// Empty until SetWaitCommandText runs; it is shown in the Waiting state and is what
		/// CopyClick puts on the pasteboard.
		/// </summary>
		private string mCommandText = "";
		private CGRect mOriginalViewFrame;
	}
}
