/*
 * Adapts the shared map view interface to a macOS view controller. Most registration and update
 * calls are passed straight to the drag-destination subview that is picked up when the view loads,
 * so those calls need ViewDidLoad to have run first. When the view appears, it saves the window's
 * content size and resizes the window to the fixed map size. Uninit puts the saved size back.
 */
using System;
using CompanionApp;
using static CompanionApp.MapModel;
using AppKit;
using Foundation;
using System.Collections.Generic;
using CoreGraphics;


namespace OSX
{
	[Register ("MapView")]
	public class MapView : NSViewController, IMapView
	{

		private DragDestinationView mapView;
		private CoreGraphics.CGSize mPreviousWindowSize;

		public MapView (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// Takes the first storyboard subview. If that subview is not a DragDestinationView,
			// the `as` cast leaves mapView null, and every forwarding method below then needs it
			// to be non-null.
			mapView = View.Subviews[0] as DragDestinationView;
		}

		public override void ViewDidAppear()
		{
			base.ViewDidAppear ();

			if (View.Window != null) {
				// The size is captured before the resize, so Uninit can restore the window as it
				// was before the map was shown.
				mPreviousWindowSize = this.View.Window.ContentView.Frame.Size;
				PlatformUtil.ResizeWindow (View.Window, MapViewSize);
			}
		}

        void IMapView.ResetMap()
        {

        }

        void IMapView.RegisterOnCoordinatesChanged(System.Action<CompanionApp.Vec3> callback)
        {
			mapView.CoordinatesChangedCallback = callback;
        }

        void IMapView.RegisterOnNoCoordinates(System.Action callback)
        {
			mapView.NoCoordinatesCallback = callback;
		}

        void IMapView.RegisterOnHeightChanged(System.Action<int> onHeightchanged)
        {

		}

        void IMapView.UpdateMap(List<ChunkData> dirtyChunks)
        {
			mapView.UpdateMap (dirtyChunks);
        }

        void IMapView.UpdatePlayers(Dictionary<string, CompanionApp.MapModel.PlayerData> playerData, List<string> removedPlayers, List<string> addedPlayers)
        {
			mapView.UpdatePlayers (playerData, removedPlayers, addedPlayers);
        }

        void IMapView.RegisterOnRosterDrop(Action<string> onRosterDrop)
        {
			mapView.SuccessfulDropCallback = onRosterDrop;
		}

        void IMapView.SetModel(IModel model)
        {
			// The cast throws InvalidCastException if the model passed in is not a MapModel.
			mapView.Model = (MapModel)model;
		}

		void IMapView.Initialize()
		{
			
		}

		void IMapView.Uninit()
		{
			if (View.Window != null) {
				// Restores the size saved in ViewDidAppear. If the window was null at that point,
				// the field still holds its default size.
				PlatformUtil.ResizeWindow (View.Window, mPreviousWindowSize);
			}
		}

        void IMapView.RegisterTeleportAllCallback(Action teleportAll)
        {
			mapView.TeleportAllCallback = teleportAll;
		}

        void IMapView.PanToPlayer(string playerID)
        {
			mapView.PanToPlayer (playerID);
		}

		/// <summary>
		/// Content size of 800 by 600, applied to the window while the map is showing.
		/// </summary>
		static CoreGraphics.CGSize MapViewSize = new CoreGraphics.CGSize(800, 600);
		void ReleaseDesignerOutlets()
		{
		}
	}
}
