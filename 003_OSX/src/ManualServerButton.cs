using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace OSX {
	// We extend the ServerListButton class, because we want this to look and act like those
	public class ManualServerButton : ServerListButton {

		// Variables specific to this type of button
		private string serverName = "";
		private string networkName = "";
		private string playerCounts = "???";
		private bool isActive = false;
		
		// Handles to graphical parts we'll need to change if our model changes
		private MojanglesTextField topLineField;
		private MojanglesTextField bottomLineField;
		private MojanglesTextField playerCountsField;
		private NSImageView greenDotImageView;
		private NSImageView redDotImageView;

		/// <summary>
		/// The unique key that will go back to the app to select this network, eg
		/// `cubecraft.com:25565`
		/// </summary>
		/// <value>The unique name.</value>
		public String UniqueName { get; set; }

		/// <summary>
		/// Indicator on whether this API was added by the server or by the client (needed
		/// for when we want to show an edit/delete button vs not for the network in question)
		/// </summary>
		/// <value><c>true</c> if is manually added; otherwise, <c>false</c>.</value>
		public bool IsManuallyAdded { get; set; }

		/// <summary>
		/// e.g. "Lobby"
		/// Currently the serverName is the topline and whether or not a
		/// manual entry we leave this as-is
		/// </summary>
		/// <value>The name of the server.</value>
		public String ServerName { 
			get { return serverName; }
			set {
				serverName = value;

				// Also update the myself on-screen, if possible
				if (topLineField != null)
					topLineField.StringValue = serverName;
			}
		}

		/// <summary>
		/// e.g. cubecraft.com:25565
		/// Currently the networkName is the bottomline and wheter or not a
		/// manual entry we leave this as-is
		/// </summary>
		/// <value>The name of the network.</value>
		public String NetworkName { 
			get { return networkName; }
			set {
				networkName = value;

				// Also update the myself on-screen, if possible
				if (bottomLineField != null)
					bottomLineField.StringValue = networkName;
			}
		}

		/// <summary>
		/// Indicator for whether it shows a red or a green dot.
		/// </summary>
		/// <value><c>true</c> if is active; otherwise, <c>false</c>.</value>
		public bool IsActive {
			get {
				return isActive;
			}
			set {
				isActive = value;

				// Also update the on-screen, if possible
				if (greenDotImageView != null) {
					greenDotImageView.Hidden = !isActive;
					redDotImageView.Hidden = isActive;
				}
			}
		}

		/// <summary>
		/// The player-count x/y string that indicates how many players
		/// are currently playing on this API vs how many spots remain.
		/// </summary>
		/// <param name="playerCount">Players.</param>
		/// <param name="maxPlayers">Max players.</param>
		public void UpdatePlayerCounts(int playerCount, int maxPlayers) {
			// Update my local string value for re-drawing later
			if (maxPlayers > 0) {
				// Any positive maximum gives an "x/y" string, e.g. (12, 20) becomes "12/20"; the
				// player count itself is not checked, so (25, 20) shows "25/20".
				playerCounts = String.Format("{0}/{1}", playerCount, maxPlayers);
			} else {
				// Zero or negative maximum means the count is unknown, so the same "???"
				// placeholder as the initial value is shown.
				playerCounts = "???";
			}

			// Also update the myself on-screen, if possible
			if (playerCountsField != null) {
				playerCountsField.StringValue = playerCounts;
			}
		}

		public override void ViewDidMoveToSuperview()
		{
			base.ViewDidMoveToSuperview();
			// The handler and parts are made once; removing or re-adding the button keeps them.
			if (topLineField != null)
				return;

			// Because mac's .net has a bug that renders the action field into nil
			Activated += delegate(object sender, EventArgs e) {
				Clicked(this, new ServerSelectedEventArgs(UniqueName));
			};
					
			//          ***********************
			// Your ServerIP [CubeCraft.com:25565] *******
			// Or
			// What it calls itself [CubeCraft.Games]  |  Number of Players 
			//********************************************

			topLineField = new MojanglesTextField(
				new CGRect(20, 2, 250, 20),
				16
			);
			// The backing fields are copied because values set before the view was attached had no
			// field to go into.
			topLineField.StringValue = serverName; // Yeah, this is the var not prop, because we don't care
			topLineField.TextColor = NSColor.White;
			topLineField.Editable = false;
			topLineField.Bordered = false;
			topLineField.DrawsBackground = false;
			AddSubview(topLineField);

			bottomLineField = new MojanglesTextField(
				new CGRect(20, 24, 250, 20),
				16
			);
			bottomLineField.StringValue = networkName;
			bottomLineField.TextColor = NSColor.Gray;
			bottomLineField.Editable = false;
			bottomLineField.Bordered = false;
			bottomLineField.DrawsBackground = false;
			AddSubview(bottomLineField);

			// Its X position here is only a start; DrawRect keeps it pinned to the right edge.
			playerCountsField = new MojanglesTextField(
				new CGRect(100, 14, 250, 20),
				16
			);
			playerCountsField.StringValue = playerCounts;
			playerCountsField.TextColor = NSColor.Gray;
			playerCountsField.Editable = false;
			playerCountsField.Bordered = false;
			playerCountsField.DrawsBackground = false;
			playerCountsField.Alignment = NSTextAlignment.Right;
			AddSubview(playerCountsField);
			
			// Add indicator dot (hack, just make two images and swap out as necessary)

			greenDotImageView = new NSImageView(new CGRect(50, 18, 15, 15));
			greenDotImageView.Image = NSImage.ImageNamed("GreenDot.png");
			greenDotImageView.Hidden = !isActive;
			AddSubview(greenDotImageView);

			redDotImageView = new NSImageView(new CGRect(60, 18, 15, 15));
			redDotImageView.Image = NSImage.ImageNamed("RedDot.png");
			redDotImageView.Hidden = isActive;
			AddSubview(redDotImageView);
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);

			// Runs on every redraw so right-aligned parts follow width changes. For a 300-point
			// wide button and a 250-point count field, the field's left edge goes to 300 - (40 +
			// 250) = 10.
			var size = new CGSize(Frame.Width, Frame.Height);
			RepositionControlX(playerCountsField, (float)(40 + playerCountsField.Frame.Width), size);
			RepositionControlX(greenDotImageView, 30, size);
			RepositionControlX(redDotImageView, 30, size);
		}

	}

}
