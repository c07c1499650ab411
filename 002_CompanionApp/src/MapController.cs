/*
 * Drives the Overworld map. Server chunk and player events flow into a MapModel, and two
 * BackgroundUpdate loops drain it: one sends queued chunk requests, the other redraws dirty chunks
 * and player markers on the main thread. Init must run first, because it creates the model, binds
 * the view and wires every subscriber and view callback; UnInit tears the loops down. A height
 * change resets the map and asks the server for its loaded chunk list, and the reply feeds load
 * requests back into the model. Teleports aim at the cursor position the view last reported, and
 * only go ahead over a block the model holds.
 */
using static CompanionApp.MCAPI;

namespace CompanionApp
{
    /// <summary>
    /// Controller responsible for updating the model and view based on user input and map events.
    /// </summary>
    public class MapController : ViewController
    {
        /** How frequently the model updates the map **/
        private BackgroundUpdate mUIUpdate;
        /// <summary>
        /// The request loop calls RequestChunks every 10 ms and the UI loop calls UIUpdate every
        /// 500 ms. Both are created in Init and set to null in UnInit.
        /// </summary>
        private BackgroundUpdate mRequestUpdate;

        private const int mMillisecondsBetweenMapUpdates = 500;
        /// <summary>
        /// Passed to GetDirtyChunks on every redraw, both after a height change and in UIUpdate.
        /// </summary>
        private const int mMaxMapUpdateChunks = 50;

        private const int mMilisecondsBeforedispatchingRequest = 10;

        /// <summary>
        /// Applies to change-mode requests only; RequestChunks sends the other mode with no delay.
        /// </summary>
        private const float mChunkChangeRequestDelaySeconds = 1.0f;

        private IMapCoordinatesView mCoordsView;

        /// <summary>
        /// Does nothing unless the model accepts the new height. Otherwise the map is cleared
        /// before the first batch of dirty chunks is drawn, so no tiles from the old height stay on
        /// screen. A fresh LoadedChunksRequest then makes OnLoadedChunks queue a load for each
        /// chunk the server reports.
        /// </summary>
        public void onHeightChanged(int newHeight)
        {
            if (GetModel().SetCurrentHeight(newHeight))
            {
                GetMapView().ResetMap();

                //update the model, get a list of chunks to remove and update.                
                GetMapView().UpdateMap(GetModel().GetDirtyChunks(mMaxMapUpdateChunks));

                UpdateViewPlayers();

                //the the updated chunk positions from the server.
                MCMessage.Send(new LoadedChunksRequest(MCDimension.Overworld), MCRequestPriority.Medium, 0f, null);
            }
        }

        /// <summary>
        /// Runs for each chunk reply; the model gets both the reply and the request it answers.
        /// </summary>
        public void OnChunkResponse(ChunkResponse response, ChunkRequest request)
        {
            using (new ProfileBlock("Add Chunk to Model"))
            {
                // THIS COULD BE ON THE UI THREAD
                GetModel().AddChunk(response, request);
            }
        }

        /// <summary>
        /// Players are first rebuilt in the model from the tracker, so that UpdateViewPlayers then
        /// pushes the moved positions to the view.
        /// </summary>
        public void OnPlayerTravelled(PlayerTravelled response)
        {
            OnPlayersChanged();
            //and updte positions
            UpdateViewPlayers();
        }

        /// <summary>
        /// Queues a load request in the model for each chunk the server lists; what happens to a
        /// position already known is left to TryAddLoadRequest.
        /// </summary>
        public void OnLoadedChunks(LoadedChunksResponse response, LoadedChunksRequest request)
        {
            foreach(ChunkPos chunk in response.LoadedChunks)
            {
                GetModel().TryAddLoadRequest(new MapModel.WorldPos(chunk.X, chunk.Z));
            }
        }

        /// <summary>
        /// Only Overworld changes reach the model, matching the Overworld-only chunk requests this
        /// controller sends.
        /// </summary>
        public void RequestChanged(ChunkChanged change)
        {
            if (change.Dimension == MCDimension.Overworld)
            {
                GetModel().TryAddChangeRequest(new MapModel.WorldPos(change.ChunkX, change.ChunkZ));
            }
        }

        public void LoadRequest(ChunkChanged change)
        {
            // Like changes, loads from other dimensions are ignored.
            if (change.Dimension == MCDimension.Overworld)
            {
                GetModel().TryAddLoadRequest(new MapModel.WorldPos(change.ChunkX, change.ChunkZ));
            }
        }

        /// <summary>
        /// The model must exist before base.Init and SetModel, so the view holds a live model
        /// before Initialize runs. The casts to DashboardRootController assume root is one. The
        /// players-initialized handler builds the first player set, pans to the host player if
        /// there is one, and only then asks for the loaded chunk list, so the first chunk loading
        /// waits for player data.
        /// </summary>
        public void Init(IMapView mapView, IMapCoordinatesView coordsView, RootViewController root)
        {
            mModel = new MapModel();
            mCoordsView = coordsView;

            base.Init(mapView, root);
            GetMapView().SetModel(GetModel());
            GetMapView().Initialize();

            DashboardRootController dash = root as DashboardRootController;

            dash.Subscriber.OnChunkResponse += OnChunkResponse;
            dash.Subscriber.OnChunkChanged += RequestChanged;
            dash.Subscriber.OnChunkLoaded += LoadRequest;
            dash.Subscriber.OnGetLoadedChunks += OnLoadedChunks;
            dash.Subscriber.OnPlayerTravelled += OnPlayerTravelled;
            dash.Subscriber.OnPlayersChanged += OnPlayersChanged;
            dash.Subscriber.OnChunkUnloaded += OnChunkUnloaded;
            dash.Subscriber.OnMessageError += OnMessageError;
            dash.ActivePlayers.OnPlayersInitialized += () =>
            {
                OnPlayersChanged();
                UpdateViewPlayers();
                if (dash.ActivePlayers.HostPlayer != null)
                {
                    mapView.PanToPlayer(dash.ActivePlayers.HostPlayer.ID);
                }

                MCMessage.Send(new LoadedChunksRequest(MCDimension.Overworld), MCRequestPriority.Medium, 0f, null);
            };

            // RequestChunks runs on the request loop as is, while UIUpdate posts its own work to
            // the main thread.
            mRequestUpdate = new BackgroundUpdate(mMilisecondsBeforedispatchingRequest, RequestChunks, false);
            mUIUpdate = new BackgroundUpdate(mMillisecondsBetweenMapUpdates, UIUpdate, true);

            IMapView mapViewRef = GetMapView();

            mapViewRef.RegisterOnHeightChanged(onHeightChanged);
            mapViewRef.RegisterOnCoordinatesChanged(OnCoordsChanged);
            mapViewRef.RegisterOnNoCoordinates(OnNoCoords);
            mapViewRef.RegisterOnRosterDrop(OnRosterDrop);
            mapViewRef.RegisterTeleportAllCallback(TeleportAll);
        }

        /// <summary>
        /// The view is released before the loops stop. Setting mUIUpdate to null makes a UIUpdate
        /// pass already queued on the main thread skip its UpdateComplete call.
        /// </summary>
        public override void UnInit()
        {
            GetMapView().Uninit();
            base.UnInit();

            mRequestUpdate.UnInit();
            mUIUpdate.UnInit();

            mRequestUpdate = mUIUpdate = null;
        }

        private void OnMessageError(MCMessage response, MCAPI.MessageError request)
        {
            GetModel().OnMessageChunkError(response);
        }

        /// <summary>
        /// Locking PlayerDataDic keeps out other code that locks it while the view reads it. The
        /// dirty state is reset only after the view has taken the added and removed lists.
        /// </summary>
        private void UpdateViewPlayers()
        {
            MapModel model = GetModel();

            lock (model.PlayerDataDic)
            {
                GetMapView().UpdatePlayers(model.PlayerDataDic, model.RemovedPlayers, model.AddedPlayers);
            }

            model.ResetDirtyPlayerState();
        }

        IMapView GetMapView()
        {
            return (IMapView)mView;
        }

        MapModel GetModel()
        {
            return (MapModel)mModel;
        }

        DashboardRootController GetRootController()
        {
            return mRootController as DashboardRootController;
        }

        private void OnChunkUnloaded(ChunkUnloaded obj)
        {
            if (obj.Dimension == MCDimension.Overworld)
            {
                GetModel().RemoveChunk(obj);
            }
        }

        /// <summary>
        /// Copies the tracker's added, removed and by-ID players into the model; callers follow it
        /// with UpdateViewPlayers to show the result.
        /// </summary>
        private void OnPlayersChanged()
        {
            using (new ProfileBlock("On Players Changed"))
            {
                ActivePlayersTracker trackers = GetRootController().ActivePlayers;
                GetModel().UpdatePlayerdata(trackers.AddedPlayers, trackers.RemovedPlayers, trackers.IdToPlayer);
            }
        }

        /// <summary>
        /// Dispatch requests based on the map tracker (on the request update thread)
        /// </summary>
        private void RequestChunks()
        {
            using (new ProfileBlock("Request Chunks"))
            {
                MapModel model = GetModel();

                // Drains every unqueued request in one pass. The result of QueueNextRequest picks
                // the mode: true sends a low-priority request delayed by
                // mChunkChangeRequestDelaySeconds, false sends a medium-priority one at once. Each
                // request names only the current height and the Overworld, and hands
                // ShouldSendRequest to the messaging layer.
                while (model.unqueuedRequests() > 0)
                {
                    MCRequestPriority priority;
                    float delay;

                    if (model.QueueNextRequest())
                    {
                        priority = MCRequestPriority.Low;
                        // send out change requests with a delay
                        delay = mChunkChangeRequestDelaySeconds;
                    } else
                    {
                        priority = MCRequestPriority.Medium;
                        // send out load requests immediately at medium priority.
                        delay = 0.0f;
                    }
                    
                    MCMessage.Send(new ChunkRequest(model.GetCurrentHeight(), MCDimension.Overworld), priority, delay, model.ShouldSendRequest);
                }
            }
        }

        /// <summary>
        /// Update the map view from the model on the main thread (background)
        /// </summary>
        private void UIUpdate()
        {
            // BackgroundUpdate calls this off the main thread, so all view work is posted to the
            // main thread. UpdateComplete is still called when the view is gone.
            CompanionApp.Get().Platform.CallOnMainThread(() =>
            {
                using (new ProfileBlock("MapController update"))
                {
                    if (GetMapView() != null)
                    {
                        GetMapView().UpdateMap(GetModel().GetDirtyChunks(mMaxMapUpdateChunks));
                        UpdateViewPlayers();
                    }
                    // The update may have been invalidated if this RootController was closed
                    mUIUpdate?.UpdateComplete();
                }
            });
        }

        /// <summary>
        /// Stores the hovered block so later teleports aim at it, and shows it in the coordinates
        /// view.
        /// </summary>
        private void OnCoordsChanged(Vec3 newCoords)
        {
            mCoordsView.Set(newCoords.X, newCoords.Y, newCoords.Z);
            var model = GetModel();
            model.CursorBlockPos = newCoords;
        }

        /// <summary>
        /// Only the readout is cleared. CursorBlockPos keeps the last position, so a teleport after
        /// this still uses it.
        /// </summary>
        private void OnNoCoords()
        {
            mCoordsView.Clear();
        }

        /// <summary>
        /// A null player sends one TeleportRequest for everyone. Local positions are then set
        /// without waiting for the server: cursor (10, 64, -3) puts every marker at (10.5, 66,
        /// -2.5).
        /// </summary>
        private void TeleportAll()
        {
            if (Teleport(null))
            {
                // Also teleport all clients
                Vec3 adjustedCoords = GetModel().CursorBlockPos;
                // The half-block offset puts each player's marker at the centre of the block, at
                // the raised height the teleport request used.
                adjustedCoords.X += 0.5f;
                adjustedCoords.Y += 2; // client pos offset
                adjustedCoords.Z += 0.5f;
                foreach (var entry in GetRootController().ActivePlayers.IdToPlayer)
                {
                    entry.Value.position = adjustedCoords;
                }
                OnPlayersChanged();
                UpdateViewPlayers();
            }
        }

        /// <summary>
        /// Returns false and sends nothing when the model has no block at the cursor's X and Z.
        /// Otherwise Y is raised by 2 for both the request and the local update, so a single player
        /// dropped on cursor (4, 70, 8) is shown at (4.5, 72, 8.5).
        /// </summary>
        private bool Teleport(Player player)
        {
            Vec3 cursorBlockPos = GetModel().CursorBlockPos;

            if (GetModel().BlockExists(new MapModel.WorldPos(cursorBlockPos.X, cursorBlockPos.Z)))
            {
                cursorBlockPos.Y += 2; // client pos offset

                MCMessage.Send(new TeleportRequest(player, new BlockPos(cursorBlockPos)));

                // doing this will send players messages to allow the side roster to sync up - for the case when we clicked on a map player.
                MCMessage.Send(new PlayerQueryRequest());


                if (player != null)
                {
                    player.position = new Vec3(cursorBlockPos.X + 0.5f, cursorBlockPos.Y, cursorBlockPos.Z + 0.5f);
                    OnPlayersChanged();
                    UpdateViewPlayers();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Target of a drag from the roster; an ID the tracker does not know is ignored.
        /// </summary>
        private void OnRosterDrop(string playerId)
        {
            Player player;
            if (GetRootController().ActivePlayers.IdToPlayer.TryGetValue(playerId, out player))
            {
                Teleport(player);
            }
        }
    }
}
