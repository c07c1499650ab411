/*
 * Starts drag sessions for players picked by position. A registered callback maps a window point
 * to a PlayerInfo, and dragging over a player begins a session that carries "playerid-" plus its
 * ID, which DragDestinationView parses on drop. The callback is called without a null check, so it
 * must be registered before the first drag or menu use.
 */
namespace OSX
{
    using System;
    using AppKit;
    using Foundation;
    using CompanionApp;

    [Register("DragSourceView")]
    public class DragSourceView : NSView, INSDraggingSource
    {
        private Func<CoreGraphics.CGPoint, PlayerInfo> getPlayerInfoCallback;
        private readonly NSImage playerIcon = NSImage.ImageNamed("PlayerMapIcon.png");
        NSMenu contextMenu;

        public DragSourceView(IntPtr handle) : base(handle)
        {
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            contextMenu = new NSMenu("");
            // Looks up the player under the current mouse location and writes its name, or "no
            // player", to the console.
            var renameItem = new NSMenuItem("rename...", (sender, e) =>
            {
                PlayerInfo p = getPlayerInfoCallback(Window.MouseLocationOutsideOfEventStream);

                if (p != null)
                {
                    System.Console.WriteLine(p.Name);
                    return;
                }
                System.Console.WriteLine("no player");
            });
            contextMenu.InsertItem(renameItem, 0);

        }

        public void registerGetPlayerInfoCallback(Func<CoreGraphics.CGPoint, PlayerInfo> callback)
        {
            getPlayerInfoCallback = callback;
        }
        public override void MouseDragged(NSEvent theEvent)
        {
            PlayerInfo p = getPlayerInfoCallback(theEvent.LocationInWindow);
            // A drag that starts away from any player is ignored.
            if (p != null)
            {
                // The dragged string identifies the player for the drop target
                NSDraggingItem item = new NSDraggingItem((NSString)("playerid-" + p.Id));

                // Player Icon
                var image = PlatformUtil.ImageTintedWithColor(playerIcon, p.Color);
                // The tinted icon is shown as a 20-point square whose corner is at the pointer, in
                // view coordinates.
                var loc = ConvertPointFromView(theEvent.LocationInWindow, null);
                item.SetDraggingFrame(new CoreGraphics.CGRect(loc, new CoreGraphics.CGSize(20, 20)), image);

                BeginDraggingSession(new NSDraggingItem[1] { item }, theEvent, this);
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
