/*
 * Backs a dialog for entering a server's name, address and port, and reports the outcome through
 * the DialogAccepted and DialogCanceled handlers. ViewWillAppear styles and localizes the
 * controls, then attaches Changed handlers that copy valid edits into the public properties. When
 * an edit is too long or invalid, those handlers restore the last accepted value instead.
 * Accepting raises DialogAccepted but leaves the window open, so the owner can close it or call
 * ShowFailedReason to swap the inputs for a message. Cancelling raises DialogCanceled and then
 * closes the dialog.
 */
using AppKit;
using Foundation;
using System;

namespace OSX
{
	[Register ("AddServerDialogController")]
	public class AddServerDialogController : NSViewController
	{
		#region Computed Properties
		public string ServerName { get; set; }
		public string Address { get; set; }
		public int Port { get; set; }
		#endregion // Computed Properties

		/// <summary>
		/// Kept in step with the visibility of the failure message by UpdateShowFailedReason.
		/// </summary>
		public bool ShowingFailedReason = false;

		public AddServerDialogController (IntPtr handle) : base(handle)
		{
			ServerName = "";
			Address = "";
			// Default port until the user edits it; ViewWillAppear writes it into the port field.
			Port = 19132;
		}

		#region Presentor and Sender
		public NSViewController Presentor
		{
			get { return _presentor; }
			set { _presentor = value; }
		}
		private NSViewController _presentor;
		#endregion // Presentor and Sender

		/// <summary>
		/// Called whenever the user agrees to the settings (AcceptDialog)
		/// </summary>
		public EventHandler DialogAccepted;
		/// <summary>
		/// Called whenever the user cancels the dialog (CancelDialog)
		/// </summary>
		public EventHandler DialogCanceled;

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// Limits checked by the Changed handlers below. Text longer than these is undone as a
			// whole rather than truncated.
			int maxServerNameTextLength = 30; 
			int maxAddressTextLength = 256; 

			NSFont mojFont = NSFont.FromFontName("Mojangles", 16);
			serverName.Font = address.Font = port.Font = mojFont;

			addressLabel.TextColor = portLabel.TextColor = serverLabel.TextColor = NSColor.FromRgb(62,62,62);
			serverLabel.Font = addressLabel.Font = portLabel.Font = mojFont;
			cancelButton.Font = okButton.Font = failedReason.Font = mojFont;
			serverLabel.StringValue = CompanionApp.Properties.Loc.serverlist_name;
			addressLabel.StringValue = CompanionApp.Properties.Loc.serverlist_ipaddress;
			portLabel.StringValue = CompanionApp.Properties.Loc.serverlist_port;
			okButton.Title = CompanionApp.Properties.Loc.ui_ok;
			cancelButton.Title = CompanionApp.Properties.Loc.ui_cancel;

			View.Window.Title = CompanionApp.Properties.Loc.serverlist_addserver;
			// Clearing the Resizable bit keeps the dialog at its designed size.
			View.Window.StyleMask = View.Window.StyleMask & ~NSWindowStyle.Resizable;

			cancelButton.SizeToFit ();
			// The OK button takes the cancel button's fitted size so the two match.
			okButton.SetFrameSize(cancelButton.Frame.Size);

			serverName.Changed += (object sender, EventArgs e) => {
				// An edit that pushes the name past 30 characters puts back the last accepted
				// value held in ServerName.
				if (serverName.StringValue.Length > maxServerNameTextLength) {
					serverName.StringValue = ServerName;
				}
				else {
					ServerName = serverName.StringValue;
				}
			};

			address.Changed += (object sender, EventArgs e) => {
				if (address.StringValue.Length > maxAddressTextLength) {
					address.StringValue = Address;
				}
				else {
					Address = address.StringValue;
				}
			};

			port.Changed += (object sender, EventArgs e) => {
				int portValue = 0;
				// Empty text stores 0 without rewriting the field, so the user can clear the port
				// and type a new one.
				if (port.StringValue.Length == 0) {
					Port = 0;
				} 
				else if (Int32.TryParse (port.StringValue, out portValue) &&  portValue <= 999999 && portValue >= 0) {
					Port = portValue;
				} else { 
					port.StringValue = Port.ToString();
				}
			};
				
			port.StringValue = Port.ToString ();	
		}
		/// <summary>
		/// Closes the window and dismisses the controller; only the cancel action calls this.
		/// </summary>
		private void CloseDialog ()
		{
			View.Window.Close ();
			DismissController(this);
		}

		public void ShowFailedReason(string reason)
		{
			UpdateShowFailedReason(true);
			failedReason.StringValue = reason;
		}

		public void StopShowFailedReason()
		{
		UpdateShowFailedReason (false);
		}

		private void UpdateShowFailedReason(bool showFailedReason)
		{
			ShowingFailedReason = showFailedReason;

			// While the message shows, the inputs and their labels are hidden; passing false shows
			// them again and hides the message.
			port.Hidden = showFailedReason;
			portLabel.Hidden = showFailedReason;
			address.Hidden = showFailedReason;
			addressLabel.Hidden = showFailedReason;
			serverName.Hidden = showFailedReason;
			serverLabel.Hidden = showFailedReason;
			failedReason.Hidden = !showFailedReason;
		}

		/// <summary>
		/// Raises the event only when a handler is attached.
		/// </summary>
		internal void RaiseDialogAccepted ()
		{
			if (DialogAccepted != null) {
				DialogAccepted (this, EventArgs.Empty);
			}
		}
	
		internal void RaiseDialogCanceled ()
		{
			if (DialogCanceled != null) {
				DialogCanceled(this, EventArgs.Empty);
			}
		}

		#region Outlets
		[Outlet]
		NSTextField address { get; set; }

		[Outlet]
		NSTextField addressLabel { get; set; }

		[Outlet]
		NSButton cancelButton { get; set; }

		[Outlet]
		NSTextField failedReason { get; set; }

		[Outlet]
		NSButton okButton { get; set; }

		[Outlet]
		NSTextField port { get; set; }

		[Outlet]
		NSTextField portLabel { get; set; }

		[Outlet]
		NSTextField serverLabel { get; set; }

		[Outlet]
		NSTextField serverName { get; set; }
		#endregion // Outlets

		#region IBActions
		[Action ("AcceptDialog:")]
		void AcceptDialog (NSObject sender)
		{
			// Reads all three fields directly rather than relying on the Changed handlers, then
			// raises the event; the window stays open.
			ServerName = serverName.StringValue;
			Address = address.StringValue;
			Port = port.StringValue.Length > 0 ? int.Parse(port.StringValue) : 0;

			RaiseDialogAccepted ();
		}

		[Action ("CancelDialog:")]
		void CancelDialog (NSObject sender)
		{
			RaiseDialogCanceled ();
			CloseDialog ();
		}
		#endregion // IBActions

		/// <summary>
		/// Disposes each outlet and clears its reference, and the null checks make repeated calls
		/// harmless.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (address != null) {
				address.Dispose ();
				address = null;
			}

			if (addressLabel != null) {
				addressLabel.Dispose ();
				addressLabel = null;
			}

			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}

			if (okButton != null) {
				okButton.Dispose ();
				okButton = null;
			}

			if (port != null) {
				port.Dispose ();
				port = null;
			}

			if (portLabel != null) {
				portLabel.Dispose ();
				portLabel = null;
			}

			if (failedReason != null) {
				failedReason.Dispose ();
				failedReason = null;
			}

			if (serverLabel != null) {
				serverLabel.Dispose ();
				serverLabel = null;
			}

			if (serverName != null) {
				serverName.Dispose ();
				serverName = null;
			}
		}
	}
}
