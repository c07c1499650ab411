using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace CompanionApp
{
    /// This class takes the chunk data that is sent to it, and recolors it into an "Image", a two dimensional array where each cell represents its color.
    public class MapModel : IModel
    {
        #region Fields/Properties

        #region Fields
        /// <summary>
        /// Chunks to draw debug chunks onscreen, for testing networking requests
        /// </summary>
        private bool DebugDrawChunks = false;

        /// <summary>
        /// List of players currently rendered by the map.
        /// </summary>
        public Dictionary<string, PlayerData> PlayerDataDic { get; private set; } = new Dictionary<string, PlayerData>();

        /// <summary>
        /// List of players removed from the world
        /// When the model is updated it pulls from this list
        /// </summary>
        public List<string> RemovedPlayers { get; private set; } = new List<string>();

        /// <summary>
        /// List of players added to the world
        /// When the model is updated it pulls from this list
        /// </summary>
        public List<string> AddedPlayers { get; private set; } = new List<string>();


        // Result container of the block color and positions data.

        /// <summary>
        /// Height blocks per chunk
        /// </summary>
        public int MapHeight { get; set; } = 16;
        /// <summary>
        /// Width blocks per chunk
        /// </summary>
        public int MapWidth { get; set; } = 16;

        public int ImageWidth { get; set; } = 500;
        public int ImageHeight { get; set; } = 500;

        public int LastLowestX { get; set; }
        public int LastLowestZ { get; set; }

        public int LowestX { get; set; }
        public int LowestZ { get; set; }
        public int HighestX { get; set; } = GridColumns;
        public int HighestZ { get; set; } = GridRows;

        public static int GridColumns { get; set; }
        public static int GridRows { get; set; }
        public int AddGridColumns { get; set; }
        public int AddGridRows { get; set; }

        public Vec3 CursorBlockPos { get; set; }


        // Player requests must no longer be block on map data requests
        private int mPendingRequests;

        /// <summary>
        /// Starting height level; AddRequest and the lookups all key map data by this value.
        /// </summary>
        private int mCurrentHeight = 255;


        private HashSet<RequestPos> mRequestQue = new HashSet<RequestPos>();
        private Queue<ChunkData> mDirtyChunks = new Queue<ChunkData>();

        /// <summary>
        /// Keyed first by height level, then by chunk position; each height keeps its own set of
        /// chunks.
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<WorldPos, ChunkData>> mMapData = new ConcurrentDictionary<int, Dictionary<WorldPos, ChunkData>>();
        public List<List<ChunkData>> ChunkList { get; set; }

        private List<RequestPos> mSortedRequests = new List<RequestPos>();
        DateTime mLastSort = DateTime.Now;
        private List<RequestPos> mBGSortedRequests = null;
        private bool mSortingRequests = false;
        private List<Vec3> mBGPlayerPositions = new List<Vec3>();

        #endregion

        #region Structs/Classes
        /// <summary>
        /// Player data dictionary of rendered players -- this is drawn on the map as a player dot
        /// </summary>
        public class PlayerData
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public Vec3 Pos { get; set; }
            public float Rotation { get; set; }
            public string Color { get; set; }
            public MCDimension Dimension { get; set; }

            public PlayerData(Player player)
            {
                ID = player.ID;
                Name = player.Name;
                Pos = player.position;
                Rotation = player.YRot;
                Color = player.Color;
                Dimension = player.Dimension;
            }
        }

        /// <summary>
        /// Position of a chunk in the world
        /// </summary>
        public struct WorldPos
        {
            public int X { get; set; }
            public int Z { get; set; }


            public WorldPos WorldToLocalInChunkPos
            {
                // Masking keeps the local position in 0..15 even for negative coordinates, e.g.
                // world X -17 gives local 15.
                get { return new WorldPos(X & 0xF, Z & 0xF); }
            }

            public WorldPos WorldToChunkPos
            {
                // Arithmetic shift rounds toward negative infinity, so world X -17 lands in chunk
                // -2, not -1.
                get { return new WorldPos(X >> 4, Z >> 4); }
            }

            public WorldPos ChunkToWorldPos
            {
                // Gives the block coordinate of the chunk's lowest corner, e.g. chunk -2 starts at
                // block -32.
                get { return new WorldPos(X << 4, Z << 4); }
            }

            public int LocalInChunkToIndex
            {
                // Row-major index into a 16 by 16 chunk, 0..255, e.g. local 3/2 gives 35.
                get { return X + Z * 16; }
            }

            public WorldPos(int x, int z)
            {
                X = x;
                Z = z;
            }

            public WorldPos(float x, float z)
            {
                // Flooring, not truncating, keeps -0.5 in block -1 so it matches the shift in
                // WorldToChunkPos.
                X = (int)Math.Floor(x);
                Z = (int)Math.Floor(z);
            }

            public override string ToString()
            {
                return String.Format("{0}/{1}", X, Z);
            }
        }

        /// <summary>
        /// Container of mour map image data - color and block aux data
        /// </summary>
        public class ChunkData
        {
            public ChunkState State { get; set; }
            public WorldPos Pos { get; set; }

            // Image Data
            public ColorVal[] Pixels { get; set; }
            // The height this data belongs to.

            public int Height { get; set; }

            // The final piece of information we need.
            public int[] BlockId { get; set; }
            public int[] BlockAux { get; set; }
            public int[] BlockHeights { get; set; }

            public string Dimension { get; set; }

            // to be used for draw order
            public double DistanceToNearestPlayer { get; set; }

            // if a chunk is only partially loaded (debug chunk) that should safely be removed in the future
            public bool WasLoaded { get; set; }

            /// <summary>
            /// Order of a chunk through a request: Empty when added, Queued when picked, Sent when
            /// written into a request, then Loaded on a response or error, or Unloaded when the
            /// game drops it.
            /// </summary>
            public enum ChunkState
            {
                Empty = 0,
                Queued,
                Sent,
                Unloaded,
                Loaded,
            }
        }

        public class RequestPos
        {
            public WorldPos Pos;
            public bool IsChunkChange;
            public RequestPos(WorldPos pos, bool isChunkChange)
            {
                Pos = pos;
                IsChunkChange = isChunkChange;
            }
        }

        /// <summary>
        /// Compare the world pos of the chunk, so we don't double-request chunks that we have queued already
        /// </summary>
        private class RequestPosComparer : IEqualityComparer<RequestPos>
        {
            bool IEqualityComparer<RequestPos>.Equals(RequestPos x, RequestPos y)
            {
                return x.Pos.Equals(y.Pos);
            }
            int IEqualityComparer<RequestPos>.GetHashCode(RequestPos obj)
            {
                return obj.Pos.GetHashCode();
            }
        }


        #endregion
        #endregion

        #region Queries and commands

        public void UpdatePlayerdata(List<Player> added, List<Player> removed, Dictionary<string, Player> players)
        {
            // update player data
            foreach (Player player in added)
                AddedPlayers.Add(player.ID);

            foreach (Player player in removed)
                RemovedPlayers.Add(player.ID);

            lock (PlayerDataDic)
            {
                // The whole player table is rebuilt from the given players on every call; only the
                // added and removed ID lists accumulate, until ResetDirtyPlayerState clears them.
                PlayerDataDic.Clear();
                foreach (Player player in players.Values)
                {
                    PlayerDataDic.Add(player.ID, new PlayerData(player));
                }
            }
        }

        public void ResetDirtyPlayerState()
        {
            AddedPlayers.Clear();
            RemovedPlayers.Clear();
        }

        /// <summary>
        /// Returns the currently selected height.
        /// </summary>
        /// <returns></returns>
        public int GetCurrentHeight()
        {
            return mCurrentHeight;
        }
        public bool SetCurrentHeight(int height)
        {
            // Returns false and changes nothing when the height is the same.
            if (height == mCurrentHeight)
                return false;
            // Drops the pending dirty chunks of the old height, then requeues everything already
            // stored for the new height so it is drawn without new requests.
            ClearMap();
            mCurrentHeight = height;
            if (mMapData.ContainsKey(mCurrentHeight))
            {
                foreach (var kvp in mMapData[height])
                {
                    mDirtyChunks.Enqueue(kvp.Value);
                }
            }
            return true;
        }

        public bool GetGridExtentsIsDirty()
        {
            // Only a shift of the lowest corner counts as moved; growth at the high side shows up
            // through AddGridColumns and AddGridRows instead.
            return LowestX != LastLowestX || LowestZ != LastLowestZ;
        }

        public void ResetGridExtentsIsDirty()
        {
            LastLowestX = LowestX;
            LastLowestZ = LowestZ;
        }

        /// <summary>
        /// Reads the dirty flag and clears it in one call, so a second call returns false until the
        /// lowest corner moves again.
        /// </summary>
        public bool GetResetGridExtentsIsDirty()
        {
            bool dirty = GetGridExtentsIsDirty();
            ResetGridExtentsIsDirty();
            return dirty;
        }

        public bool GetGridSizeIsDirty()
        {
            // Only growth counts; a negative difference is not reported as dirty.
            return AddGridColumns > 0 || AddGridRows > 0;
        }

        public void ResetGridSizeIsDirty()
        {
            AddGridColumns = 0;
            AddGridRows = 0;
        }

        public void UpdateGridSize()
        {
            // GridColumns and GridRows are static, so this size is shared by every MapModel.
            GridColumns += AddGridColumns;
            GridRows += AddGridRows;

            ResetGridSizeIsDirty();
        }

        public int getLastLowestWorldZ()
        {
            return LastLowestZ;
        }

        public int getLastLowestWorldX()
        {
            return LastLowestX;
        }

        public int getLowestWorldX()
        {
            return LowestX;
        }

        public int getLowestWorldZ()
        {
            return LowestZ;
        }

        /// <summary>
        /// Gets a list of our chunks that require updating.
        /// </summary>
        /// <param name="max">Allows to set a maximum number of chunks to return.</param>
        public List<ChunkData> GetDirtyChunks(int max)
        {
            Profiler.Singleton().SetStat("Model Dirty Chunks", mDirtyChunks.Count.ToString());
            List<ChunkData> updatedChunks = new List<ChunkData>(max);
            // Returns at most max chunks in the order they became dirty; the rest stay queued for
            // the next call.
            for (int i = 0; i < max && mDirtyChunks.Count != 0; i++)
            {
                updatedChunks.Add(mDirtyChunks.Dequeue());
            }
            return updatedChunks;
        }

        public int GetYForBlock(WorldPos block)
        {
            WorldPos chunkPos = block.WorldToChunkPos;
            if (mMapData.ContainsKey(mCurrentHeight) && mMapData[mCurrentHeight].ContainsKey(chunkPos))
            {
                ChunkData data = mMapData[mCurrentHeight][chunkPos];
                // Returns 0 both when the chunk is unknown at the current height and when it holds
                // no height data.
                return data.BlockHeights != null ? data.BlockHeights[block.WorldToLocalInChunkPos.LocalInChunkToIndex] : 0;
            }
            return 0;
        }

        public bool BlockExists(WorldPos block)
        {
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            ChunkData data;
            // True only for chunks that have really loaded at least once; debug chunks and failed
            // requests do not count.
            return mMapData.TryGetValue(mCurrentHeight, out chunkPosDic) && chunkPosDic.TryGetValue(block.WorldToChunkPos, out data) && data.WasLoaded;
        }

        public int[] getColorsAsInts(ChunkData chunk)
        {
            // The result is sized from MapWidth * MapHeight, 256 with the default 16 by 16.
            int[] ints = new int[MapWidth * MapHeight];
            int i = 0;
            foreach (var color in chunk.Pixels)
                ints[i++] = Utilities.GetIntForColor(color);
            return ints;
        }

        public int unqueuedRequests()
        {
            lock (mRequestQue)
            {
                // Can be zero or negative when more sends are reserved than requests are queued.
                return mRequestQue.Count - mPendingRequests;
            }
        }

        /// <summary>
        /// Tries to get the next request position and writes it into the given chunk request.
        /// </summary>
        /// <param name="request"></param>
        /// <returns>true is a request was found and false if not.</returns>
        public bool ShouldSendRequest(MCMessage request)
        {
            lock (mRequestQue)
            {
                // Balances the increment in QueueNextRequest, so unqueuedRequests counts only
                // requests not yet taken for sending.
                mPendingRequests--;
            }
            var chunkRequest = request as ChunkRequest;
            RequestPos requestPos;
            if(!popNextRequestPos(out requestPos))
                return false;

            // Assumes popNextRequestPos found the position at the current height; it only picks
            // positions it has just looked up there.
            var chunk = mMapData[mCurrentHeight][requestPos.Pos];
            if (chunk.State == ChunkData.ChunkState.Queued)
            {
                // Sent state triggers the network loop to request
                chunk.State = ChunkData.ChunkState.Sent;
                // The request carries chunk coordinates, not block coordinates.
                chunkRequest.chunkX = requestPos.Pos.X;
                chunkRequest.chunkZ = requestPos.Pos.Z;
                // The height may have changed since the request was queued.
                chunkRequest.height = mCurrentHeight;
                if (DebugDrawChunks)
                    AddDebugChunk(requestPos.Pos, chunk.State);
                return true;
            }
            else if(!chunk.WasLoaded)
            {
                if (DebugDrawChunks)
                    AddDebugChunk(requestPos.Pos, chunk.State);
                return false;
            }
            return false;
        }

        public bool QueueNextRequest()
        {
            using (new ProfileBlock("Queue Next Request"))
            {
                // True only when every queued request is a chunk change, or when the queue is
                // empty; a single plain load request makes it false.
                bool shouldResend = true;
                lock (mRequestQue)
                {
                    foreach (var req in mRequestQue)
                    {
                        if (!req.IsChunkChange)
                        {
                            shouldResend = false;
                            break;
                        }
                    }
                    // Each call reserves one request slot, which ShouldSendRequest later releases.
                    mPendingRequests++;
                }
                return shouldResend;
            }
        }

        private List<RequestPos> GetSortedRequests()
        {
            // Takes over a finished background sort only once the task has cleared
            // mSortingRequests, so the list is never swapped while it is still being written.
            if (!mSortingRequests && mBGSortedRequests != null)
            {
                mSortedRequests = mBGSortedRequests;
                mBGSortedRequests = null;
                mLastSort = DateTime.Now;
            }

            // Requests are re-sorted on a background task at most once a second.
            var now = DateTime.Now;
            // A new sort starts when none is running and either nothing is sorted yet or the last
            // swap is over a second old; the queue and player positions are copied under their
            // locks so the task works on snapshots.
            if (!mSortingRequests && (mSortedRequests.Count == 0 || (now - mLastSort).TotalSeconds > 1))
            {
                RequestPos[] bgRequests;
                lock (mRequestQue)
                {
                    bgRequests = new RequestPos[mRequestQue.Count];
                    mRequestQue.CopyTo(bgRequests);
                }
                mSortingRequests = true;
                mBGPlayerPositions.Clear();
                lock (PlayerDataDic)
                {
                    foreach (var item in PlayerDataDic)
                    {
                        mBGPlayerPositions.Add(item.Value.Pos);
                    }
                }
                Task.Run(() =>
                {
                    using (new ProfileBlock("Sort MapModel requests"))
                    {
                        mBGSortedRequests = bgRequests
                            .OrderBy(rp =>
                            {
                                double dist = double.MaxValue;
                                foreach (var player in mBGPlayerPositions)
                                    dist = Math.Min(dist, getDistanceSq(rp.Pos.ChunkToWorldPos, player));
                                // Change requests get 100 added to the squared distance, so a load
                                // request about ten blocks nearer or less still goes first.
                                if (rp.IsChunkChange)
                                    return dist + 100;
                                return dist;
                            }).ToList();
                        mSortingRequests = false;
                    }
                });
            }

            // Get the closest first so we draw closest to the user
            lock (mRequestQue)
            {
                // With no sorted list yet, the unsorted queue is used as is so that a request can
                // go out before the first background sort finishes.
                if (mSortedRequests.Count == 0 && mRequestQue.Count != 0)
                {
                    // I think this code path will only be hit on the first run
                    // we want to display at least the central chunk if we can
                    // we need to cache the request queue because we wont
                    // calculate the order on the next run
                    foreach (var item in mRequestQue)
                    {
                        mSortedRequests.Add(item);
                    }
                }
            }
            return mSortedRequests;
        }


        /// <summary>
        /// outputs a chunk request to the thread that grabs data and sends requests
        /// </summary>
        private bool popNextRequestPos(out RequestPos request)
        {
            request = new RequestPos(new WorldPos(), false);
            lock (mRequestQue)
            {
                if (mRequestQue.Count == 0)
                    return false;
            }
            var chunkSortedRequests = GetSortedRequests();
            if (chunkSortedRequests.Count == 0)
            {
                return false;
            }
            // Only chunks in the Empty or Loaded state are handed out; any other state means the
            // chunk is already queued, sent or unloaded, and no state means it was queued at
            // another height, so the entry is dropped from the queue and the next sorted one is
            // tried.
            request = chunkSortedRequests.First();
            var requestState = ChunkAtCurrentHeight(request.Pos)?.State;
            int skippedRequests = 1;
            while (requestState != ChunkData.ChunkState.Loaded && requestState != ChunkData.ChunkState.Empty)
            {
                lock (mRequestQue)
                {
                    mRequestQue.Remove(request); // ignore these now, we know we already have them
                }
                if (chunkSortedRequests.Count <= skippedRequests)
                    return false;
                request = chunkSortedRequests[skippedRequests++];
                requestState = ChunkAtCurrentHeight(request.Pos)?.State;
            }
            // Removes the skipped entries and the chosen one together, since skippedRequests
            // counts the chosen entry as well.
            chunkSortedRequests.RemoveRange(0, skippedRequests); // remove chunks we already know about
            if (DebugDrawChunks)
                AddDebugChunk(request.Pos, ChunkData.ChunkState.Queued);
            lock (mRequestQue)
            {
                mRequestQue.Remove(request);
            }
            // Marking the chunk Queued is what ShouldSendRequest checks before turning it into a
            // request.
            mMapData[mCurrentHeight][request.Pos].State = ChunkData.ChunkState.Queued;
            return true;
        }

        private ChunkData ChunkAtCurrentHeight(WorldPos pos)
        {
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            ChunkData data;
            return mMapData.TryGetValue(mCurrentHeight, out chunkPosDic) && chunkPosDic.TryGetValue(pos, out data) ? data : null;
        }

        /// <summary>
        /// Just a way to visualize which chunks were and weren't sent whenever a request event happens
        /// </summary>
        private void ChunkStateToColor(ChunkData.ChunkState s, out byte r, out byte g, out byte b)
        {
            switch (s)
            {
                case ChunkData.ChunkState.Empty:
                    r = 0xFF;
                    g = 0xFF;
                    b = 0xFF;
                    break;
                case ChunkData.ChunkState.Loaded:
                    r = 0x80;
                    g = 0x80;
                    b = 0x80;
                    break;
                case ChunkData.ChunkState.Queued:
                    r = 0xFF;
                    g = 0x00;
                    b = 0x00;
                    break;
                case ChunkData.ChunkState.Sent:
                    r = 0x00;
                    g = 0xFF;
                    b = 0x00;
                    break;
                case ChunkData.ChunkState.Unloaded:
                    r = 0x00;
                    g = 0x00;
                    b = 0xFF;
                    break;
                default:
                    r = 0xFF;
                    g = 0xFF;
                    b = 0x00;
                    break;
            }
        }

        private void AddDebugChunk(WorldPos pos, ChunkData.ChunkState s)
        {
            byte r, g, b;
            ChunkStateToColor(s, out r, out g, out b);
            AddDebugChunk(pos, r, g, b);
        }
        private void AddDebugChunk(WorldPos pos, byte r, byte g, byte b)
        {
            ChunkResponse c = new ChunkResponse();
            c.Pixels = new int[256];
            c.Heights = new int[256];
            for (int i = 0; i < 256; i++)
                c.Pixels[i] = Utilities.GetIntForColor(ColorVal.FromArgb(255, r, g, b));
            // Debug chunks are always filed under height 255 in the Overworld.
            ChunkRequest cr = new ChunkRequest(pos.X, pos.Z, 255, MCDimension.Overworld);
            CompanionApp.Get().Platform.CallOnMainThread(() => { AddChunk(c, cr, true); });
        }

        public void TryAddLoadRequest(WorldPos pos)
        {
            if (!IsRedundantLoad(pos))
                AddRequest(new RequestPos(pos, false));
        }

        private bool IsRedundantLoad(WorldPos pos)
        {
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            ChunkData data;
            if (mMapData.TryGetValue(mCurrentHeight, out chunkPosDic) && chunkPosDic.TryGetValue(pos, out data))
            {
                // A load is redundant once the chunk has ever loaded, or while it is in any state
                // other than Loaded. So a known position is asked for again only when it is Loaded
                // without ever having loaded, which is the state a failed request leaves behind.
                return data.WasLoaded != false || data.State != ChunkData.ChunkState.Loaded;
            }
            return false;
        }
        public void TryAddChangeRequest(WorldPos pos)
        {
            if(!IsRedundantChange(pos))
                AddRequest(new RequestPos(pos, true));
        }

        private bool IsRedundantChange(WorldPos pos)
        {
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            ChunkData data;
            // A change is skipped when the current height has no data at all, or when the chunk is
            // known and not Loaded; an unknown position at a known height is still requested.
            return !mMapData.TryGetValue(mCurrentHeight, out chunkPosDic) || (chunkPosDic.TryGetValue(pos, out data) && data.State != ChunkData.ChunkState.Loaded);
        }

        /// <summary>
        /// Marks the chunk of a failed request as loaded so it can be requested again
        /// </summary>
        public void OnMessageChunkError(MCMessage request)
        {
            var chunkRequest = request as ChunkRequest;
            if (chunkRequest != null)
            {
                var pos = new WorldPos(chunkRequest.chunkX, chunkRequest.chunkZ);
                // Uses the height the request was made for, not the current height. Setting Loaded
                // lets popNextRequestPos pick this chunk again, while WasLoaded stays false so
                // IsRedundantLoad allows a new load request.
                mMapData[chunkRequest.height][pos].State = ChunkData.ChunkState.Loaded;
                if (DebugDrawChunks)
                    AddDebugChunk(pos, ChunkData.ChunkState.Loaded);
            }
        }

        private void AddRequest(RequestPos request)
        {
            lock (mRequestQue)
            {
                mRequestQue.Add(request);
            }
            if (!mMapData.ContainsKey(mCurrentHeight))
            {
                mMapData[mCurrentHeight] = new Dictionary<WorldPos, ChunkData>();
            }
            // Always replaces any stored chunk with a fresh one in the Empty state, dropping
            // earlier pixels and WasLoaded for that position.
            mMapData[mCurrentHeight][request.Pos] = new ChunkData();
            if (DebugDrawChunks)
                AddDebugChunk(request.Pos, mMapData[mCurrentHeight][request.Pos].State);
        }

        /// <summary>
        /// Adds a chunk to our "map", and recolors it to an image.
        /// </summary>
        public void AddChunk(ChunkResponse response, ChunkRequest request, bool debugChunk = false)
        {
            // Must run on the main thread; debug chunks reach this through CallOnMainThread for
            // that reason.
            CompanionApp.Get().Platform.AssertMainThread();
            UpdateGridExtents(request);

            ChunkData chunk;
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            var pos = new WorldPos(request.chunkX, request.chunkZ);
            // A response is only stored if its height and position were requested first; anything
            // else is dropped with a warning.
            if (!mMapData.TryGetValue(request.height, out chunkPosDic) || !chunkPosDic.TryGetValue(pos, out chunk))
            {
                CompanionApp.Get().Platform.Warning("Error: getting a response for invalid chunk");
                return;
            }
            FillChunkData(response, request, chunk);
            // Inform the RecolorMap function to re-render the chunks.
            if (!debugChunk)
            {
                chunk.State = ChunkData.ChunkState.Loaded;
                chunk.WasLoaded = true;
            }

            // The same chunk can be queued as dirty more than once if several responses arrive
            // before the drawing code drains the queue.
            mDirtyChunks.Enqueue(chunk);
        }

        public void RemoveChunk(ChunkUnloaded chunk)
        {
            var pos = new WorldPos(chunk.ChunkX, chunk.ChunkZ);
            Dictionary<WorldPos, ChunkData> chunkPosDic;
            ChunkData data;
            // Only looks at the current height; chunks stored for other heights keep their state.
            if (mMapData.TryGetValue(mCurrentHeight, out chunkPosDic) && chunkPosDic.TryGetValue(pos, out data))
            {
                data.State = ChunkData.ChunkState.Unloaded;
            }
        }

        void UpdateDirtyChunks()
        {
            foreach (var chunk in mDirtyChunks)
            {
            }
        }

        public void ClearMap()
        {
            mDirtyChunks.Clear();
        }

        #region hack
        public double getDistanceSq(WorldPos chunkPos, Vec3 playerPos)
        {
            double dx = playerPos.X - chunkPos.X;
            double dz = playerPos.Z - chunkPos.Z;
            return dx * dx + dz * dz;
        }

        public ColorVal getPixelColorFor(int i, int[] Map)
        {
            // Indices past one chunk's worth of pixels get a nearly transparent black instead of a
            // lookup.
            if (i >= MapWidth * MapHeight)
            {
                return ColorVal.FromArgb(1, 0, 0, 0);
            }
            return Utilities.getPixelColorFor(Map[i]);
        }
        #endregion
        #endregion

        #region Private Methods

        private void UpdateGridExtents(ChunkRequest request)
        {
            LowestX = Math.Min(LowestX, request.chunkX);
            LowestZ = Math.Min(LowestZ, request.chunkZ);
            HighestX = Math.Max(HighestX, request.chunkX);
            HighestZ = Math.Max(HighestZ, request.chunkZ);

            // Size in chunks including both ends; e.g. extents 0..9 that take in chunk -2 become
            // -2..9, 12 wide, so with 10 columns AddGridColumns becomes 2.
            int newWidth = HighestX - LowestX + 1;
            AddGridColumns = newWidth - GridColumns;
            int newLength = HighestZ - LowestZ + 1;
            AddGridRows = newLength - GridRows;
        }

        private void ResizeDataContainer(ChunkResponse response, ChunkRequest request)
        {
            // Makes sure the height and position exist, so a response that arrives after the
            // extents changed still has a chunk to land in.
            if (!mMapData.ContainsKey(request.height))
            {
                mMapData[request.height] = new Dictionary<WorldPos, ChunkData>();
            }
            WorldPos pos = new WorldPos(request.chunkX, request.chunkZ);
            /* the problem here is that requests are asynchronous and can return in different order than the request
             * the positions in LowestX and HighestX CAN change between forming a request and receiving that request, which results in a null reference exception when they are larger then when the request was made and it tries to map them with an old offset
             */
            if (!mMapData[request.height].ContainsKey(pos))
            {
                mMapData[request.height][pos] = new ChunkData();
            }
        }

        /// <summary>
        /// Recolors the block information into an mapData representation and sets all the necessary values.
        /// </summary>
        private void FillChunkData(ChunkResponse response, ChunkRequest request, ChunkData chunk)
        {
            chunk.Pos = new WorldPos(request.chunkX, request.chunkZ);
            chunk.BlockId = response.BlockIds;
            chunk.BlockAux = response.Auxs;
            chunk.BlockHeights = response.Heights;
            // The pixel array takes the length of the response, which can differ from MapWidth *
            // MapHeight; entries beyond that get the fallback colour from getPixelColorFor.
            chunk.Pixels = new ColorVal[response.Pixels.Count()];
            for (int i = 0; i < response.Pixels.Count(); i++)
            {
                /* abstracted into getPixelColorFor so this code is re-usable to filter and color blocks on the aux and block id 
                * also will be used to add a height shadow
                */
                ColorVal pixelColor = getPixelColorFor(i, response.Pixels);
                chunk.Pixels[i] = pixelColor;
            }
            chunk.Height = request.height;
            chunk.Dimension = request.dimension;
            // Reset to the largest value so any real distance sorts ahead of it.
            chunk.DistanceToNearestPlayer = double.MaxValue;
        }

        #endregion
    }
}
