/*
 * Draws a pannable, zoomable map from chunk tiles and player markers, and turns mouse and drag
 * positions into world block coordinates. UpdateMap turns each dirty chunk's pixels into a bitmap
 * stored by (column, row), and DrawRect paints every stored tile. UpdatePlayers adds and removes
 * icon and label subviews from the Model's player lists and repositions them. The block under the
 * pointer goes to Model.CursorBlockPos and the coordinates callback. A player dropped from
 * DragSourceView fires the drop callback, and the context menu fires the teleport-all callback.
 * Model must be set before any update or pointer event, since these use it directly.
 */
namespace OSX
{
    using System;
    using AppKit;
    using Foundation;
    using System.Collections.Generic;
    using CoreGraphics;
    using CompanionApp;


    [Register("DragDestinationView")]
    public class DragDestinationView : NSView
    {
        /// <summary>
        /// The callbacks are optional; each one is null-checked before it is called.
        /// </summary>
        public Action<Vec3> CoordinatesChangedCallback { get; set; }
        public Action NoCoordinatesCallback { get; set; }
        public Action<String> SuccessfulDropCallback { get; set; }
        public Action TeleportAllCallback { get; set; }
        public MapModel Model { get; set; }

        /// <summary>
        /// Set when a drag enters and cleared on exit or end, so DraggingEnded only acts on drops
        /// made over this view.
        /// </summary>
        private bool draggingCursorIsOverThisView = false;

        /// <summary>
        /// Both are keyed by player ID, and an ID is added to and removed from both together.
        /// </summary>
        Dictionary<string, NSView> playerIcons = new Dictionary<string, NSView>();
        Dictionary<string, NSTextField> playerLabels = new Dictionary<string, NSTextField>();

        /// <summary>
        /// Each map tile spans pxSize points, two per zoom step; the starting zoom of 24 gives
        /// 48-point tiles.
        /// </summary>
        const int pxPerZoomFactor = 2;
        int pxSize { get => pxPerZoomFactor * zoomFactor; }

        //Map Canvas
        Dictionary<Tuple<int, int>, Tuple<NSImage, CGRect>> tiles =
            new Dictionary<Tuple<int, int>, Tuple<NSImage, CGRect>>();

        /// <summary>
        /// StepZoom keeps the zoom within minZoom..maxZoom, so tiles range from 8 to 160 points.
        /// </summary>
        int zoomFactor = 24;
        const int minZoom = 4;
        const int maxZoom = 80;


        NSTrackingArea trackingArea;
        NSImageCell tileImageCell;
        NSMenu contextMenu;

        public DragDestinationView(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Finalizers run on a separate thread, so closing the menu is posted to the main thread.
        /// </summary>
        ~DragDestinationView()
        {
            if (contextMenu != null)
                BeginInvokeOnMainThread(contextMenu.CancelTracking);
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();


            // Accepts string pasteboard data, which is what DragSourceView puts in its dragging
            // items.
            RegisterForDraggedTypes(new[] { (string)NSPasteboard.NSStringType });

            // InVisibleRect makes the area follow the visible rect, so it keeps covering the view
            // after the origin moves.
            trackingArea = new NSTrackingArea(this.Bounds, (NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect), this, null);
            AddTrackingArea(trackingArea);

            var offset = new CGPoint(
                Superview.Bounds.Width / 2,
                Superview.Bounds.Height / 2
                );
            // Shifts the origin by half the superview's size, so tile (0,0) starts in the middle
            // of the screen.
            TranslateOriginToPoint(offset);

            tileImageCell = new NSImageCell();

            // Popup menu for this view
            contextMenu = new NSMenu("");
            var teleportAllItem = new NSMenuItem(global::CompanionApp.Properties.Loc.context_map_teleportall, (sender, e) =>
            {
                teleportAll();
            });
            contextMenu.InsertItem(teleportAllItem, 0);
            // Assigning Menu lets the default right-click show it; OtherMouseDown pops it up
            // explicitly.
            this.Menu = contextMenu;
        }

        public override void ViewWillMoveToWindow(NSWindow newWindow)
        {
            // A null window means the view is leaving its window, so an open context menu is
            // closed first.
            if (newWindow == null && contextMenu != null)
                contextMenu.CancelTracking();

            base.ViewWillMoveToWindow(newWindow);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            // Turning interpolation off keeps the small chunk bitmaps blocky when they are drawn
            // at tile size.
            NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.None;

            foreach (var tile in tiles)
            {
                var newTile = tile.Value;
                tileImageCell.Image = newTile.Item1;
                CGRect tileSize = newTile.Item2;
                // Each tile is drawn at the rectangle stored with it, which StepZoom recomputes
                // when the zoom changes.
                tileImageCell.DrawWithFrame(tileSize, this);
            }
        }

        public void UpdateMap(List<MapModel.ChunkData> dirtyChunks)
        {
            foreach (var chunk in dirtyChunks)
            {
                var chunkLocal = chunk;
                // Chunk X and Z become the tile column and row; a chunk already on screen has its
                // tile replaced.
                UpdateImageContentAtRowAndColumn(chunkLocal.Pos.X, chunkLocal.Pos.Z, chunk.Pixels);
            }
            this.NeedsDisplay = true;
        }

        private void UpdateImageContentAtRowAndColumn(int col, int row, ColorVal[] pixelData)
        {
            //Draw Rect
            float xS = pxSize * col;
            // Rows grow downward on screen: with pxSize 48, tile (2, 3) covers x 96..144 and y
            // -144..-96.
            float yS = row * -pxSize;
            CGRect tileSize = new CGRect(xS, yS, pxSize, pxSize);

            int dimInBlocks = Model.MapWidth;
            int heightInBlocks = Model.MapHeight;

            // Bytes per pixel
            const int bpc = 4;
            // Each ColorVal becomes four bytes in A, R, G, B order, and NoneSkipFirst makes the
            // bitmap context ignore the leading alpha byte. pixelData must hold MapWidth ×
            // MapHeight entries to match the row stride of MapWidth × 4 bytes.
            byte[] rawData = new byte[pixelData.Length * bpc];
            for (int i = 0; i < rawData.Length;)
            {
                rawData[i] = pixelData[i / bpc].A;
                rawData[i + 1] = pixelData[i / bpc].R;
                rawData[i + 2] = pixelData[i / bpc].G;
                rawData[i + 3] = pixelData[i / bpc].B;
                i += bpc;
            }

            using (var colorSpace = CGColorSpace.CreateGenericRgb())
            using (var img = new CGBitmapContext(rawData, dimInBlocks, heightInBlocks, 8, dimInBlocks * bpc,
                colorSpace, CGImageAlphaInfo.NoneSkipFirst))
            using (var cgImage = img.ToImage())
            {
                // The bitmap is shown as one tile of pxSize points, whatever its pixel dimensions.
                var theImage = new NSImage(cgImage, new CGSize(pxSize, pxSize));
                var tileCoord = Tuple.Create(col, row);
                this.tiles[tileCoord] = Tuple.Create(theImage, tileSize);
            }
        }

        public void UpdatePlayers(Dictionary<String, MapModel.PlayerData> playerData, List<string> removedPlayers, List<string> addedPlayers)
        {
            // Works from Model.RemovedPlayers and Model.AddedPlayers; removals run first, and
            // adding ends by repositioning every player.
            RemoveFormerPlayers();
            AddNewPlayers();
        }

        public void PanToPlayer(string playerId)
        {
            // The indexer throws KeyNotFoundException if the player has no icon. The point is the
            // visible center minus the icon's corner, so translating by it brings that corner to
            // the middle of the view.
            var location = playerIcons[playerId].Frame.Location;
            location = new CGPoint(this.Bounds.X + this.Bounds.Width / 2 - location.X, this.Bounds.Y + this.Bounds.Height / 2 - location.Y);
            var scanRect = new CGRect(location.X, location.Y, 5, 5);
            scanRect = this.CenterScanRect(scanRect);
            this.TranslateOriginToPoint(scanRect.Location);
        }

        private void RemoveFormerPlayers()
        {
            foreach (var id in Model.RemovedPlayers)
            {
                // A player is removed only when both its icon and its label are found.
                if (playerIcons.TryGetValue(id, out NSView icon) && playerLabels.TryGetValue(id, out NSTextField label))
                {
                    icon.RemoveFromSuperview();
                    label.RemoveFromSuperview();
                    playerIcons.Remove(id);
                    playerLabels.Remove(id);
                }
            }
        }

        private void AddNewPlayers()
        {
            foreach (var id in Model.AddedPlayers)
            {
                // IDs that already have a label are skipped, so adding the same ID again creates
                // no second icon.
                if (!this.playerLabels.ContainsKey(id)) {
                    var player = Model.PlayerDataDic[id];
                    // Copied so that tinting does not change the image ImageNamed hands out to
                    // other callers.
                    var icon = NSImage.ImageNamed("PlayerMapIcon.png").Copy() as NSImage;
                    var nsFrame = new CGRect(0.0f, 0.0f, 50.0f, 50.0f);

                    icon.LockFocus();
                    PlatformUtil.NSColorFromInt(player.Color).ColorWithAlphaComponent(0.5f).Set();
                    // SourceAtop paints the half-transparent player colour only over the icon's
                    // opaque pixels.
                    NSGraphics.RectFill(nsFrame, NSCompositingOperation.SourceAtop);
                    icon.UnlockFocus();
                    icon.Template = false;

                    var playerImageView = new NonIterpolatingNSImageView(nsFrame);
                    playerImageView.Image = icon;
                    playerImageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
                    this.playerIcons[id] = playerImageView;
                    AddSubview(playerImageView);

                    var playerName = player.Name;
                    // This is a placeholder frame; PositionAndSizePlayers sets the real one.
                    var label = new MojanglesTextField(new CoreGraphics.CGRect(0, 0, 50, 22), 16) { StringValue = playerName };
                    label.TextColor = PlatformUtil.NSColorFromInt(player.Color);
                    label.Editable = false;
                    label.DrawsBackground = true;
                    label.BackgroundColor = NSColor.Gray.ColorWithAlphaComponent(0.5f);
                    label.Bezeled = false;
                    label.Bordered = false;
                    label.Alignment = NSTextAlignment.Center;
                    this.playerLabels[id] = label;
                    AddSubview(label);
                }
            }

            PositionAndSizePlayers();
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            // Only the sign of the scroll is used: a trackpad event moves one zoom step and a
            // mouse wheel event moves two.
            StepZoom(Math.Sign(theEvent.ScrollingDeltaY), theEvent.HasPreciseScrollingDeltas);
            base.ScrollWheel(theEvent);
        }

        //
        // The loop below holds the UI thread until the left mouse button is released,
        // so only one drag operation is possible at a time
        public override void MouseDown(NSEvent e)
        {
            if (e.Type == NSEventType.LeftMouseDown)
            {
                do
                {
                    NSEvent dragEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseDragged | NSEventMask.LeftMouseUp | NSEventMask.RightMouseDown | NSEventMask.RightMouseUp);
                    if (dragEvent.Type == NSEventType.LeftMouseUp)
                        break;
                    // Each drag event shifts the origin by its delta, with Y negated to match the
                    // view's upward Y axis. Right-button events are consumed and ignored until the
                    // left button is released.
                    if (dragEvent.Type == NSEventType.LeftMouseDragged)
                        TranslateOriginToPoint(new CoreGraphics.CGPoint(dragEvent.DeltaX, -1 * dragEvent.DeltaY));
                }
                while (true);
            }
        }
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {

            this.draggingCursorIsOverThisView = true;
            // Any drag is accepted on entry; whether it was a player is decided in DraggingEnded.
            return NSDragOperation.Generic;
        }
        public override void DraggingExited(NSDraggingInfo sender)
        {
            this.draggingCursorIsOverThisView = false;
            base.DraggingExited(sender);
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            // Accepting here lets the drop complete; the teleport itself waits for DraggingEnded.
            return true;
        }
        public override void MouseExited(NSEvent theEvent)
        {
            // Leaving the view tells listeners that no block is under the pointer.
            if (NoCoordinatesCallback != null)
            {
                NoCoordinatesCallback();
            }
            base.MouseExited(theEvent);
        }
        public override void MouseMoved(NSEvent theEvent)
        {
            UpdateMapCoordindates(theEvent.LocationInWindow);
            base.MouseMoved(theEvent);
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            UpdateMapCoordindates(sender.DraggingLocation);
            return base.DraggingUpdated(sender);
        }

        public override void OtherMouseDown(NSEvent theEvent)
        {
            base.OtherMouseDown(theEvent);
            // Middle and other buttons open the teleport-all menu at the click point.
            NSMenu.PopUpContextMenu(contextMenu, theEvent, this);
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            // Updating first sets Model.CursorBlockPos to the clicked block before base shows the
            // view's Menu.
            UpdateMapCoordindates(theEvent.LocationInWindow);
            base.RightMouseDown(theEvent);
        }

        public override void DraggingEnded(NSDraggingInfo sender)
        {
            // This check is important because this function is called for every drag operation between views
            string draggings = (string)NSString.FromData(sender.DraggingPasteboard.GetDataForType((string)NSPasteboard.NSStringType), NSStringEncoding.UTF8);
            // A player drag is "playerid-" plus 36 more characters, 45 in all; any other string is
            // ignored.
            bool didDragPlayer = (draggings.StartsWith("playerid-", StringComparison.InvariantCulture) && draggings.Length == 45);

            if (this.draggingCursorIsOverThisView && didDragPlayer)
            {
                // Player id is at the end of the string
                const int IdOfffset = 9;
                // Skipping the 9-character prefix leaves the 36-character ID.
                var playerId = draggings.Substring(IdOfffset);

                teleportPlayer(playerId);
            }
            // A drop ends without DraggingExited, so the flag is cleared for the next drag.
            this.draggingCursorIsOverThisView = false;
        }

        private void teleportAll()
        {
            TeleportAllCallback?.Invoke();
        }

        private void teleportPlayer(string playerId)
        {
            SuccessfulDropCallback?.Invoke(playerId);
        }
        private void UpdateMapCoordindates(CGPoint locationInWindow)
        {
            // Convert Mouse Position
            CGPoint pointInView = this.ConvertPointFromView(locationInWindow, null);

            // Mouse Click is at Y TOP
            // Block Position:
            var block = new Vec3()
            {
                X = (int)Math.Floor(pointInView.X * 16 / (float)pxSize),
                Z = (int)Math.Floor((-1 * ((float)pointInView.Y - pxSize)) * 16 / (float)pxSize)
            };
            // Each tile of pxSize points covers 16 blocks, and Z grows downward from the tile's
            // top edge. With pxSize 48, point (100, 0) gives X = floor(1600/48) = 33 and Z =
            // floor(48·16/48) = 16.
            block.Y = Model.GetYForBlock(new MapModel.WorldPos((int)block.X, (int)block.Z));

            Model.CursorBlockPos = block;
            CoordinatesChangedCallback?.Invoke(block);
        }

        private void StepZoom(int inOrOut, bool isTrackPad)
        {
            // Trackpad events step by one and other events by two, so one wheel notch takes zoom
            // 24 to 26.
            var newZoom = zoomFactor + (isTrackPad ? inOrOut : inOrOut * 2);

            if (newZoom != zoomFactor)
            {
                // An out-of-range step is dropped, not clamped: from 79, a wheel step to 81 leaves
                // the zoom unchanged.
                if (newZoom >= minZoom && newZoom <= maxZoom)
                {
                    /// Where is the origin within the pixel size?
                    /// This is so that once we adjust the zoom, the
                    /// zoom coordinates are scaled and the map will 
                    /// be centered
                    var center = new CGPoint(this.Superview.Bounds.Width / 2, this.Superview.Bounds.Height / 2);
                    var curPoint = this.Bounds.Location;
                    // The screen center in view coordinates is turned into tiles with the old
                    // pxSize and back into points with the new one. The difference is the shift
                    // that keeps the same map spot under the center: going from 48 to 52 points, a
                    // center at 96 points (2 tiles) moves to 104, a shift of -8.
                    CGPoint offsetFromScreenTopLeftInPoints = new CGPoint(center.X + curPoint.X, center.Y + curPoint.Y);
                    // Now in terms of pixels (not points)
                    var offsetFromScreenTopLeftInPixels = new CGPoint(offsetFromScreenTopLeftInPoints.X / pxSize, offsetFromScreenTopLeftInPoints.Y / pxSize);

                    // The zoom factor is adjusted here
                    zoomFactor = newZoom;

                    // Back to points to get coordinates within new zoom
                    var newOffsetFromScreenTopLeftInPoints = new CGPoint(offsetFromScreenTopLeftInPixels.X * pxSize, offsetFromScreenTopLeftInPixels.Y * pxSize);
                    // Difference between the old and the new offsets
                    var offsetAdjustForNewZoomInPoints = new CGPoint(offsetFromScreenTopLeftInPoints.X - newOffsetFromScreenTopLeftInPoints.X,
                        offsetFromScreenTopLeftInPoints.Y - newOffsetFromScreenTopLeftInPoints.Y);

                    // Place MapView so it is aligned on a tile in the new zoom so the map will be centered on screen
                    var scanRect = new CGRect(offsetAdjustForNewZoomInPoints.X, offsetAdjustForNewZoomInPoints.Y, 5, 5);
                    // CenterScanRect aligns the shift to device pixels so that tile edges stay
                    // sharp.
                    scanRect = this.CenterScanRect(scanRect);

                    this.TranslateOriginToPoint(scanRect.Location);

                    // The rescaled rectangles are collected first and written back after the loop,
                    // because a dictionary must not be changed while it is enumerated.
                    var newTiles = new Dictionary<Tuple<int, int>, Tuple<NSImage, CGRect>>();
                    foreach (var tile in this.tiles)
                    {

                        var tileSelf = tile;
                        var xCoord = tileSelf.Key.Item1;
                        var yCoord = tileSelf.Key.Item2;
                        float xS = pxSize * xCoord;
                        float yS = yCoord * -pxSize;
                        CGRect scaledTileRect = new CGRect(xS, yS, pxSize, pxSize);
                        // The stored image itself is resized to the new tile size.
                        tileSelf.Value.Item1.Size = new CGSize(pxSize, pxSize);
                        scaledTileRect = this.CenterScanRect(scaledTileRect);
                        newTiles[tileSelf.Key] = Tuple.Create(tileSelf.Value.Item1, scaledTileRect);
                    }

                    foreach (var tile in newTiles)
                    {
                        this.tiles[tile.Key] = tile.Value;
                    }

                    // Move player icons around
                    PositionAndSizePlayers();

                    this.NeedsDisplay = true;
                }
            }

        }

        private void PositionAndSizePlayers()
        {
            foreach (var player in Model.PlayerDataDic.Values)
            {
                if (playerIcons.TryGetValue(player.ID, out NSView client))
                {
                    // Calculate size
                    float size = Utilities.Clamp(zoomFactor * pxPerZoomFactor, 10, 40);

                    // Calcuate world position to pixel position
                    float x = player.Pos.X * pxSize / 16.0f;
                    // Uses the same 16-blocks-per-tile mapping as UpdateMapCoordindates, in
                    // reverse, and the next line centers the icon on that point.
                    float y = -1 * ((player.Pos.Z * pxSize) / 16.0f - pxSize);

                    // Size icon
                    var p = new CGPoint(x, y);
                    client.Frame = new CGRect(p.X - 0.5f * size, p.Y - 0.5f * size, size, size);

                    // Calculate rotation without upper bound
                    float curRot = ((float)client.BoundsRotation) % 360;
                    // Rotation is applied as a change from the current bounds rotation, so the
                    // icon ends at minus the player's rotation. From 30 with rotation 90, it turns
                    // by -120 to end at -90.
                    float newRot = (player.Rotation * -1) % 360 - curRot;

                    // Rotate icon
                    client.RotateByAngle(newRot % 360);

                    // Move label
                    if (playerLabels.TryGetValue(player.ID, out NSTextField label))
                    {
                        // Allows 16 points per character; the label is centered horizontally and
                        // sits on the icon's top edge.
                        var playerNameCenterOffset = (label.StringValue.Length * 16);
                        label.Frame = new CGRect(
                            (client.Frame.X + client.Frame.Width / 2) - playerNameCenterOffset / 2,
                            client.Frame.Y + size,
                            playerNameCenterOffset,
                            20);
                    }
                }
            }
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
