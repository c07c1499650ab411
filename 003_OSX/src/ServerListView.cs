/*
 * Runs the server selection screen. It shows a scrolled list with two sections, manually added
 * servers and servers found on the local network, along with the add-server dialog, a connection
 * progress popup and font scaling on resize. The controller reaches this one object through
 * several interfaces, registers callbacks, and the buttons and dialog invoke those callbacks.
 * Every add or remove edits the matching button lists and subviews, and then LayoutList restacks
 * all headers and rows from the top. Manual servers are tracked in three parallel lists: their row
 * buttons, their remove buttons, which layout pairs with rows by index, and their data objects,
 * which are used when a removal is confirmed.
 */
using System;
using AppKit;
using CompanionApp;
using static CompanionApp.ServerFinder;
using static CompanionApp.ServerListController;
using static CompanionApp.ServerListModel;
using CoreGraphics;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using CompanionApp.Properties;
using static CompanionApp.ExternalServersFile;

namespace OSX
{
	[Register ("ServerListView")]
	public class ServerListView : NSViewController, IServerListRootView, IAddServerButtonView, IAddServerMenuView, IServerListView, IResizableView
	{
		#region Callbacks

		private Func<string, string, string, ServerAddStatus> serverAddedCallback;
		private Action<string> serverSelectedCallback;
		private Action<ExternalServer> removeManualServerCallback;
		private Action gotoWSServerWaitCallback;

		#endregion

		#region Widget Outlets

		[Outlet]
		NSButton addServerButton { get; set; }

		[Outlet]
		NSButton awaitConnectionButton { get; set; }
		[Outlet]
		NSView connectionPopup { get; set; }

		[Outlet]
		NSButton connectionPopupButton { get; set; }

		[Outlet]
		NSTextField connectionPopupLabel { get; set; }

		[Outlet]
		NSView listView { get; set; }

		[Outlet]
		NSTextField serverListName { get; set; }

		[Outlet]
		NSScrollView serverScrollView { get; set; }

		[Outlet]
		NSTextField downloadLink { get; set; }


		#endregion

		#region Variables

		/// <summary>
		/// Document view of the scroll view. Headers, server rows and remove buttons are all its
		/// direct subviews.
		/// </summary>
		private NSView serverListStackPanel;

		private NSView manualServerHeader;
		private NSView discoveredServerHeader;

		/// <summary>
		/// The view frame at load time. Font scaling compares later heights against it.
		/// </summary>
		private CGRect mOriginalViewFrame;

		/// <summary>
		/// Rows in display order. LayoutSection walks them in this order.
		/// </summary>
		private List<ManualServerButton> manualServers = new List<ManualServerButton>();

		private List<ManualServerButton> discoveredServers = new List<ManualServerButton>();

		/// <summary>
		/// Holds one entry per manual server, in the same order as manualServers, because
		/// LayoutSection pairs the two lists by index.
		/// </summary>
		private List<RemoveServerButton> removeServerButtons = new List<RemoveServerButton>();

		/// <summary>
		/// Data for manual servers, searched by hostname when a remove is confirmed and passed to
		/// the remove callback.
		/// </summary>
		private List<ExternalServer> manualServerDataObjects = new List<ExternalServer>();

		#endregion

		#region Constructors

		public ServerListView (IntPtr handle) : base (handle)
		{
		}

		#endregion

		#region View Functions

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			mOriginalViewFrame = View.Frame;

			// At load the size equals mOriginalViewFrame, so the scale factor is 1.
			UpdateFontSizes (mOriginalViewFrame);

			serverListStackPanel = new NSFlippedView(serverScrollView.Frame);
			serverScrollView.DocumentView = serverListStackPanel;

			serverListName.TextColor = NSColor.FromRgb (65, 62, 62);

			// We don't want to remove all the server headers, as we will use them again.
			manualServerHeader = CreateListHeader (Loc.serverlist_servers);
			discoveredServerHeader = CreateListHeader (Loc.serverlist_lan);
			serverListStackPanel.AddSubview (manualServerHeader);
			serverListStackPanel.AddSubview (discoveredServerHeader);

			// Sizes the view to the first application window before the first layout.
			View.SetFrameSize(NSApplication.SharedApplication.Windows [0].Frame.Size);
			LayoutList ();

			// Dismissing the popup hides it and re-enables every button that was disabled while
			// connecting.
			connectionPopupButton.Activated += delegate {
				connectionPopup.Hidden = true;
				SetAllButtonsEnablement(this.View, true);
			};

			addServerButton.Title = Loc.serverlist_addserver;
			awaitConnectionButton.Title = Loc.wait_title;
			serverListName.StringValue = Loc.serverlist_title;
		}


		private void UpdateFontSizes(CGRect size)
		{ 
			// The scale is the current height over the height at load. A 900-tall view against an
			// original 600 gives 1.5, which yields 36-point buttons, a 39-point title and a
			// 27-point link.
			float scaleFactor = (float)size.Height / (float)mOriginalViewFrame.Height;

			var font = NSFont.FromFontName ("Mojangles", (float)24 * scaleFactor);
			awaitConnectionButton.Font = connectionPopupLabel.Font = connectionPopupButton.Font = addServerButton.Font = font;
			serverListName.Font = NSFont.FromFontName("Mojangles", (nfloat)(26 * scaleFactor));
			downloadLink.Font = NSFont.FromFontName ("Mojangles", (float)18 * scaleFactor);

			addServerButton.Title = addServerButton.Title;
			awaitConnectionButton.Title = awaitConnectionButton.Title;
		}

		public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue (segue, sender);

			// Handle the new server segue.
			if (segue.Identifier == "AddServerModalSegue") {
				var dialog = segue.DestinationController as AddServerDialogController;
				dialog.DialogAccepted += delegate
				{
					// While an error is showing, accepting only clears it, so the message must be
					// dismissed before the next attempt.
					if (dialog.ShowingFailedReason)
					{
                        dialog.StopShowFailedReason();
                        return;
					}
					else {
						// The port is passed as a string. Zero flags means the add succeeded and
						// the dialog closes; otherwise it stays open showing the returned message.
						var result = serverAddedCallback.Invoke (dialog.ServerName, dialog.Address, dialog.Port.ToString ());
						if (result.Flags == 0) {
							this.DismissViewController (dialog);
						} else {
							dialog.ShowFailedReason (result.Message);
						}
					}
				};
				dialog.Presentor = this;
			}
		}

		public override void ViewDidLayout()
		{
			base.ViewDidLayout ();

			LayoutList ();
		}

		private void LayoutList()
		{
			float currY = 0;
			// The manual section comes first, then the discovered one, each followed by 10 points.
			// With two 50-tall manual rows and no discovered ones: 30+52+52+10 gives 144, then
			// 144+30+10 gives a panel height of 184.
			currY = LayoutSection (manualServerHeader, manualServers, currY);
			currY += 10;
			currY = LayoutSection (discoveredServerHeader, discoveredServers, currY);
			currY += 10;

			serverListStackPanel.Frame = new CoreGraphics.CGRect (0, 0, serverScrollView.Frame.Width, currY);
		}

		private float LayoutSection(NSView header, List<ManualServerButton> servers, float currY)
		{
			// Each header takes 30 points. Each row then takes its own height plus 2.
			float scrollY = 30;
			float padding = 2;
			var width = (float)serverScrollView.Frame.Width;

			header.Frame = new CGRect (0, currY, width, header.Frame.Height);
			currY += scrollY;

			for (int i = 0; i < servers.Count (); ++i) {
				var server = servers [i];
				var height = (float)server.Frame.Size.Height;
				var butW = width - (padding * 1);

				if (server.IsManuallyAdded) {
					// Assumes the i-th remove button belongs to the i-th row. This only holds
					// because both lists are added to and removed from together.
					var removeButton = removeServerButtons [i];
					// A manual row gives up room for its remove button. With width 300 and a
					// 50-wide button, the row gets 298-52=246, and the button sits at x 248 and
					// ends at 298.
					butW -= padding + (float)removeButton.Frame.Size.Width;
					removeButton.Frame = new CGRect (padding * 1 + butW, currY, removeButton.Frame.Width, (float)height);
				}
				server.Frame = new CGRect (0, currY, butW, (float)height);

				currY += height + 2;

			}

			return currY;
		}

		// Creates a list header label spanning the width of the server list.
		private MojanglesTextField CreateListHeader(string label)
		{
			// The 30-point height matches the space LayoutSection reserves for each header.
			var curr = new MojanglesTextField (new CoreGraphics.CGRect (0, 0, this.serverScrollView.Frame.Width, 30), 16) {
				StringValue = label,
				TextColor = NSColor.White,
				BackgroundColor = NSColor.Gray,
				Editable = false,
				Bordered = false,
			};
			return curr;
		}

		private void SetAllButtonsEnablement(NSView view, bool enabled)
		{
			// Searches the view tree depth-first. It does not look inside a button's own subviews.
			foreach (var subview in view.Subviews) 
			{
				var button = subview as NSButton;
				if (button != null) {
					button.Enabled = enabled;
				} else {
					SetAllButtonsEnablement (subview, enabled);
				}
			}
		}
		#endregion

		#region Interface Implementation

		void IServerListView.RegisterOnServerSelect(Action<string> callback)
        {
			this.serverSelectedCallback = callback;
		}

        IAddServerButtonView IServerListRootView.GetAddServerButtonView()
        {
			return this;
		}

        IAddServerMenuView IServerListRootView.GetAddServerMenuView()
        {
			return this;
		}

        IServerListView IServerListRootView.GetServerListView()
        {
			return this;
		}

        void IServerListView.AddExternalServer(ExternalServerStatus status)
        {
			var server = new ManualServerButton ();
			server.UniqueName = status.Server.Hostname;
			server.ServerName = status.Server.ServerName;
			// Shows a placeholder until UpdateExternalServer supplies the real network name.
			server.NetworkName = Loc.serverlist_locating;
			server.IsActive = status.Active;
			server.IsManuallyAdded = true;
			server.UpdatePlayerCounts (status.Players, status.MaxPlayers);

			server.Frame = new CGRect (0, 0, serverScrollView.Frame.Width, 50);

			server.Clicked += delegate(object sender, ServerSelectedEventArgs e)
			{
				serverSelectedCallback(e.Server);
			};

			// Walks backward so RemoveAt does not skip entries. Discovered rows display their
			// hostname as their network name, so this drops a LAN entry for the same host that is
			// now listed as manual.
			for (int i = discoveredServers.Count - 1; i >= 0; --i) {
				if (discoveredServers [i].NetworkName == status.Server.Hostname) {
					discoveredServers [i].RemoveFromSuperview ();
					discoveredServers.RemoveAt (i);
				}
			}

			manualServers.Add (server);
			serverListStackPanel.AddSubview (server);

			var remove = new RemoveServerButton ();
			remove.Frame = new CoreGraphics.CGRect (0, 0, 50, 50);
			// Added in step with manualServers to keep the index pairing used in layout.
			removeServerButtons.Add (remove);
			remove.UniqueName = status.Server.Hostname;
			serverListStackPanel.AddSubview (remove);

			remove.Clicked += delegate(object sender, ServerSelectedEventArgs e)
			{
				var alert = new NSAlert()
				{
					MessageText = Loc.serverlist_removeServer,
					InformativeText = Loc.ui_areyousure,
					AlertStyle = NSAlertStyle.Warning  
				};
				alert.AddButton (Loc.ui_ok);
				alert.AddButton (Loc.ui_cancel);
				if (alert.RunModal () == 1000) { // 1000 is the id of the OK button.
					// Looks up the data by the hostname the button carries. The rows stay on
					// screen until RemoveExternalServer is called.
					var external = manualServerDataObjects.Find (s => s.Hostname == e.Server);
					manualServerDataObjects.Remove (external);
					this.removeManualServerCallback(external);
				}
			};

			manualServerDataObjects.Add (status.Server);

			LayoutList ();
		}

        void IServerListView.UpdateExternalServer(ExternalServerStatus external)
        {
			manualServers.FindAll (s => s.UniqueName == external.Server.Hostname).ForEach (s => {
				s.UpdatePlayerCounts (external.Players, external.MaxPlayers);
				s.IsActive = external.Active;
				// The network name is stripped of formatting codes and cut to 30 characters before
				// display.
				s.NetworkName = PlatformUtil.RemoveFormattingCodes(external.NetworkName).StringTruncate(30);
			});
		}

        void IServerListView.RemoveExternalServer(ExternalServerStatus external)
        {
			// Removes every row with this hostname from the list and from the panel.
			manualServers.FindAll (s => s.UniqueName == external.Server.Hostname).ForEach (s => {
				this.manualServers.Remove (s);
				s.RemoveFromSuperview ();
			});

			// The matching remove buttons go too, which keeps the index pairing intact.
			removeServerButtons.FindAll (s => s.UniqueName == external.Server.Hostname).ForEach (s => {
				this.removeServerButtons.Remove (s);
				s.RemoveFromSuperview ();

			});

			LayoutList ();
		}
			
        void IServerListView.RegisterOnRemoveExternalServerClick(Action<ExternalServer> callback)
        {
			this.removeManualServerCallback = callback;
		}

        void IServerListView.AddServer(Server server)
        {
			var discovered = new ManualServerButton ();
			// The hostname serves as both the unique key and the displayed network name, which is
			// what AddExternalServer matches against.
			discovered.UniqueName = server.Hostname;
			discovered.ServerName = server.Name;
			discovered.NetworkName = server.Hostname;
			discovered.IsActive = true;
			discovered.UpdatePlayerCounts (server.Players, server.MaxPlayers);

			discovered.Frame = new CGRect (0, 0, serverScrollView.Frame.Width, 50);

			discovered.Clicked += delegate(object sender, ServerSelectedEventArgs e)
			{
				serverSelectedCallback(e.Server);
			};

			discoveredServers.Add (discovered);
			serverListStackPanel.AddSubview (discovered);

			LayoutList ();
		}

        void IServerListView.RemoveServer(Server server)
        {
			discoveredServers.FindAll (s => s.UniqueName == server.Hostname).ForEach (s => {
				this.discoveredServers.Remove (s);
				s.RemoveFromSuperview ();
			});

			LayoutList ();
		}

        void IServerListView.UpdateServer(Server server)
        {
			// Only the player counts are refreshed for discovered servers.
			discoveredServers.FindAll (s => s.UniqueName == server.Hostname).ForEach (s => {
				s.UpdatePlayerCounts (server.Players, server.MaxPlayers);
			});
		}

        void IAddServerButtonView.RegisterOnClick(Action callback)
        {

		}

        void IAddServerMenuView.Show(bool isVisible)
        {

		}

        void IAddServerMenuView.RegisterOnAddServerClick(Func<string, string, string, ServerAddStatus> callback)
        {
			this.serverAddedCallback = callback;
		}

        void IAddServerMenuView.RegisterOnBackClick(Action callback)
        {

		}

        void IServerListView.ShowConnectProgress(ConnectStatus status, string message)
        {
			// The link is hidden at the start of every update and shown again only for version or
			// rejection failures.
			downloadLink.Hidden = true;
			switch (status)
			{
				case ConnectStatus.Connecting:
					// While connecting, the popup has no dismiss button and every button is
					// disabled.
					connectionPopup.Hidden = false;
					SetAllButtonsEnablement (this.View, false);
					connectionPopupButton.Hidden = true;
					break;
				// Success hides the popup and enables the buttons again.
				case ConnectStatus.Connected:
					connectionPopup.Hidden = true;
					SetAllButtonsEnablement (this.View, true);
					break;
				
				case ConnectStatus.ThisOutOfDate:
				case ConnectStatus.MinecraftOutOfDate:
				case ConnectStatus.Rejected:
					// Failure states leave the other buttons disabled but enable the popup's
					// dismiss button, whose handler re-enables them.
					connectionPopupButton.Hidden = false;
					connectionPopupButton.Enabled = true;
					downloadLink.Hidden = false;
					break;

				default:
					connectionPopupButton.Hidden = false;
					connectionPopupButton.Enabled = true;
					break;

			}
			// The message is set in every case, including success.
			connectionPopupLabel.StringValue = message;
        }

        void IServerListRootView.RegisterWaitConnectionButtonCallback(Action callback)
        {
			this.gotoWSServerWaitCallback = callback;
		}

        [Action("awaitConnectionClicked:")]
        private void awaitConnectionClicked(NSObject sender)
        {
            // Invokes the callback directly, so RegisterWaitConnectionButtonCallback must have
            // been called first.
            this.gotoWSServerWaitCallback();
        }

		void IResizableView.onDidResize(NSNotification notifiaction, CGRect size)
		{
			// Only fonts are rescaled here; list positions are redone in ViewDidLayout.
			UpdateFontSizes (size);
		}
        #endregion

        void ReleaseDesignerOutlets()
		{
			// Each outlet is disposed and then set to null.
			if (addServerButton != null) {
				addServerButton.Dispose ();
				addServerButton = null;
			}

			if (awaitConnectionButton != null) {
				awaitConnectionButton.Dispose ();
				awaitConnectionButton = null;
			}

			if (connectionPopup != null) {
				connectionPopup.Dispose ();
				connectionPopup = null;
			}

			if (connectionPopupButton != null) {
				connectionPopupButton.Dispose ();
				connectionPopupButton = null;
			}

			if (connectionPopupLabel != null) {
				connectionPopupLabel.Dispose ();
				connectionPopupLabel = null;
			}

			if (listView != null) {
				listView.Dispose ();
				listView = null;
			}

			if (serverListName != null) {
				serverListName.Dispose ();
				serverListName = null;
			}

			if (serverScrollView != null) {
				serverScrollView.Dispose ();
				serverScrollView = null;
			}

			if (downloadLink != null) {
				downloadLink.Dispose ();
				downloadLink = null;
			}
		}

    }
}
