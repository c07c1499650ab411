/*
 * Shows the connected players as a scrolling column of text rows, one per player, with a mute icon
 * on rows whose player is muted. It also lets the drag source view turn a mouse point into the
 * player under it. UpdatePlayers edits the players list and then rebuilds every row from scratch.
 * listItems holds the text rows in the same order as players, so a row index can be used directly
 * as a player index. Each row has a context menu whose single item sends that player's ID to the
 * registered mute callback. PlayerInfo is the per-row data built from a roster entry.
 */
using System;
using CompanionApp;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Linq;
using static CompanionApp.PlayerRosterModel;
using CompanionApp.Properties;

namespace OSX
{
	[Register ("PlayerRosterView")]
	public class PlayerRosterView : NSViewController, IPlayerRosterView
	{
		[Outlet]
		NSScrollView rosterScrollView { get; set; }

		private NSView playerListView;
		public List<PlayerInfo> players = new List<PlayerInfo> ();
		private List<NSView> listItems = new List<NSView>();
		private Action<string> toggleMute;

		public PlayerRosterView (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidLoad ()
		{
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.FromRgb (45, 45, 45).CGColor;

			// Rows are placed in this document view. It starts at the scroll view's size and gets
			// its final height after each rebuild.
			playerListView = new NSFlippedView(rosterScrollView.Frame);
			rosterScrollView.DocumentView = playerListView;

			// Builds rows from whatever players already holds. The drag hookup on the next line
			// relies on View being a DragSourceView.
			RefreshPlayerListView ();

			(View as DragSourceView).registerGetPlayerInfoCallback (getPlayerInfoFromMousePositionOnRoster);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			
		}

		void IPlayerRosterView.Init(IMapView mapView, IChatMessageSenderView chatMessageView)
		{
			
		}

		void IPlayerRosterView.RegisterToggleMute(Action<string> callback)
		{
			toggleMute = callback;
		}

		void IPlayerRosterView.UpdatePlayers(Dictionary<string, RosterPlayer> playerData, List<RosterPlayer> removedPlayers, List<RosterPlayer> addedPlayers)
		{
			foreach (var p in removedPlayers) {
				// Removal matches by Name, not Id, so every entry with a removed player's name
				// goes. Removals run before additions.
				players.RemoveAll (pi => pi.Name == p.Name);
			}
			foreach (var p in addedPlayers) {
				// There is no duplicate check, so a player who is already listed gets a second
				// row.
				players.Add(PlayerInfo.FromRosterPlayer(p));
			}
			RefreshPlayerListView ();
		}

		void AddPlayerContextMenu(NSView playerElement, PlayerInfo info)
		{
			NSMenu menu = new NSMenu ("");

			var tbip = new NSMenuItem (Loc.context_roster_togglemute, delegate {
				// The delegate captures this row's info, so the ID sent is the one the menu was
				// built for. Nothing is sent when no mute callback is registered.
				toggleMute?.Invoke (info.Id);
			});
			menu.InsertItem (tbip, 0);

			playerElement.Menu = menu;
		}

		private void RefreshPlayerListView()
		{
			//remove previous children
			foreach (var i in playerListView.Subviews) {
				i.RemoveFromSuperview ();
			}

			float itemHeight = 32.0f;
			float padding = 1.0f;
			// Each row slot is 33 points, 32 for the row plus 1 of padding. Three players give a
			// list height of 99.
			float itemFullHeight = itemHeight + (padding);
			float listHeight = players.Count * itemFullHeight;

			listItems.Clear ();

			//create list items (name + mute if applicable)
			for (int i = 0; i < players.Count; ++i) {
				PlayerInfo info = players[i];
				// The text field sits at the slot's top and is 31 tall. Row 2 starts at 66, ends
				// at 97, and row 3 starts at 99.
				float playerItemY = i * itemFullHeight;

				// The row is as wide as the scroll view minus 1 point of padding on each side.
				var playerElement = new NSTextField (new CGRect (padding, playerItemY, rosterScrollView.Frame.Width - (padding * 2), itemHeight - padding));
				playerElement.Font = NSFont.FromFontName ("Mojangles", 22);
				playerElement.StringValue = info.Name;
				playerElement.TextColor = info.Color;
				playerElement.BackgroundColor = NSColor.FromRgb (53, 53, 53);
				playerElement.Editable = false;
				playerElement.AutoresizingMask = NSViewResizingMask.WidthSizable;
                playerElement.Bordered = false;

				playerElement.Cell.BackgroundStyle = NSBackgroundStyle.Raised;

				AddPlayerContextMenu (playerElement, info);

				// Only text rows go into listItems, never the icons, so its indices stay aligned
				// with players.
				listItems.Add (playerElement);
				playerListView.AddSubview (playerElement);

				// The row's own width, so rows scrolled out of view place the icon the same way.
				var rightItemX = (float)playerElement.Frame.Width;  

				if (info.Abilitites.Muted) {
					// mute icon is at the right of the text element
					var muteIcon = CreateIcon ("icon_mute", rightItemX - itemHeight, playerItemY, itemHeight);
					playerListView.AddSubview (muteIcon);
				}
			}

			// The height is set after all rows exist so the scroll view can reach the last one.
			// The width follows the scroll view.
			playerListView.Frame = new CoreGraphics.CGRect (0, 0, rosterScrollView.Frame.Width, listHeight);
		}

		public override void ViewDidLayout()
		{
			// Matches the list width to the scroll view on every layout pass and keeps the height
			// from the last rebuild. Text rows stretch with it through WidthSizable.
			playerListView.Frame = new CoreGraphics.CGRect (0, 0, rosterScrollView.Frame.Width, playerListView.Frame.Height);
			base.ViewDidLayout ();
		}

		private NSImageView CreateIcon(string imageName, float x, float y, float size)
		{
			var image = NSImage.ImageNamed (imageName);
			var imageView = new NSImageView (new CoreGraphics.CGRect (x, y, size, size)) {
				Image = image
			};
			return imageView;
		}

		private PlayerInfo getPlayerInfoFromMousePositionOnRoster(CoreGraphics.CGPoint mousePosition)
		{
			bool found = false;
			int i = 0;

			// Fix the offset of the mouse cursor due to the cursor being over the scroll view.
			var scrolledPoint = View.ConvertPointFromView (mousePosition, null);
			// A null source view means mousePosition is read as a window point. The second
			// conversion maps it into the list's own coordinates, where the row frames live.
			var viewPoint = View.ConvertPointToView (scrolledPoint, playerListView);
			// A linear scan. i stops at the first row whose frame contains the point, and because
			// rows are built in players order, it indexes players directly.
			foreach (NSView v in listItems) {
				if (v.Frame.Contains(viewPoint)) {
					found = true;
					break;
				}
				++i;
			}

			if (found) {
				return players[i];
			} else {
				// Returns null when the point falls in the gap between rows, below the last row,
				// or on an empty list.
				return null;
			}
		}

		// Only use this for testing purposes. It's just easier to build and see what happens.
		private void SetupTestData()
		{
			// The loop body runs once, adding three sample entries with IDs 0, 1 and 2.
			for (short i = 0; i < 1; ++i) {
				players.Add (new PlayerInfo ("Avery", (i*3+0).ToString(), NSColor.Red, new PlayerAbilities ()));
				players.Add (new PlayerInfo ("Blake", (i*3+1).ToString(), NSColor.FromRgb(176, 173, 167), new PlayerAbilities ()));
				players.Add (new PlayerInfo ("Casey", (i*3+2).ToString(), NSColor.FromRgb(83, 83, 83), new PlayerAbilities ()));
			}
		}
			
		void ReleaseDesignerOutlets()
		{
			// Disposes the outlet and clears the reference so it is not used after release.
			if (rosterScrollView != null) {
				rosterScrollView.Dispose ();
				rosterScrollView = null;
			}
		}

        
	}

	/// <summary>
	/// Data for one roster row. The constructor overwrites every default, and Abilitites.Muted
	/// decides whether a mute icon is drawn.
	/// </summary>
	public class PlayerInfo
	{
		public string Name { get; set; } = "";
		public NSColor Color { get; set; } = NSColor.Blue;
		public PlayerAbilities Abilitites { get; set; }
		public string Id { get; set; } = "";

		public PlayerInfo (string name, string id, NSColor color, PlayerAbilities abilities)
		{
			Name = name;
			Id = id;
			Color = color;
			Abilitites = abilities;
		}

		public static PlayerInfo FromRosterPlayer(RosterPlayer rosterPlayer)
		{
			// Turns the roster's integer color into an NSColor with the platform helper, which
			// defines how the integer is packed.
			var color = PlatformUtil.NSColorFromInt (rosterPlayer.Color);
			var m = new PlayerInfo (rosterPlayer.Name, rosterPlayer.ID, color, rosterPlayer.Abilities);
			return m;
		}
	}
}
