/*
 * Keeps a roster of the players in the connected game, keyed by ID, with a name-to-ID index, and
 * fills in the gaps of incoming player records from it. Each subscribed event or response first
 * clears AddedPlayers and RemovedPlayers, and then runs its own handler, so the history lists only
 * ever hold the changes from the latest message. Startup chains requests: the constructor sends a
 * PlayersRequest, PlayerRes rebuilds the roster and sends a PlayerQueryRequest, and PlayerQueryRes
 * fills transforms, picks a host and fires OnPlayersInitialized. A host change re-arms that
 * callback from its cache and queries again.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;

namespace CompanionApp
{
    public class ActivePlayersTracker
    {
        /// <summary>
        /// Owns the tracked Player objects, which the fill methods copy state from and
        /// UpdateStoredTransform writes into.
        /// </summary>
        public Dictionary<string, Player> IdToPlayer { get; private set; } = new Dictionary<string, Player>();
        /// <summary>
        /// Cleared before each handler runs, then filled by Leave, or by PlayerRes with the old
        /// roster entries missing from the new list.
        /// </summary>
        public List<Player> RemovedPlayers { get; private set; } = new List<Player>();
        /// <summary>
        /// Filled by Join, or by PlayerRes with the response entries that were not already in the
        /// roster.
        /// </summary>
        public List<Player> AddedPlayers { get; private set; } = new List<Player>();
        /// <summary>
        /// Kept in step by AddPlayer and RemovePlayer, and also filled lazily by the name scan in
        /// FillPlayerId.
        /// </summary>
        private Dictionary<string, string> mPlayerNameToId = new Dictionary<string, string>();
        public Player HostPlayer
        {
            get 
            {
                // Null when no host ID is set, or when the host ID is not, or no longer, in the
                // roster.
                if (mHostId != null && IdToPlayer.TryGetValue(mHostId, out Player player))
                {
                    return player;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// May be set from the constructor before that player is tracked, in which case HostPlayer
        /// stays null until it appears.
        /// </summary>
        string mHostId;

        /// <summary>
        /// Invoked once a host is tracked, then moved into OnPlayersInitializedCache and cleared;
        /// DesignateNewHost copies it back so the next query response can fire it again.
        /// </summary>
        public Action OnPlayersInitialized;
        Action OnPlayersInitializedCache;

        public ActivePlayersTracker(MCAPISubscriber subscriber, string hostId)
        {
            mHostId = hostId;
            OnPlayersInitializedCache = null;

            subscriber.Subscribe(MCAPI.TelemetryType.PlayerTravelled);
            subscriber.Subscribe(MCAPI.TelemetryType.ChunkChange);
            subscriber.Subscribe(MCAPI.TelemetryType.ChunkLoad);
            subscriber.Subscribe(MCAPI.TelemetryType.PlayerJoin);
            subscriber.Subscribe(MCAPI.TelemetryType.PlayerLeave);
            subscriber.Subscribe(MCAPI.TelemetryType.PlayerMessage);

            // Delegates run in the order they were added, so these history-clearing handlers run
            // before the specific handlers added below, and those handlers then record only the
            // current message's changes.
            subscriber.OnPlayersResponse += ClearPlayerHistory;
            subscriber.OnPlayerQueryResponse += ClearPlayerHistory;
            subscriber.OnPlayerTravelled += ClearPlayerHistory;
            subscriber.OnPlayerJoin += ClearPlayerHistory;
            subscriber.OnPlayerLeave += ClearPlayerHistory;
            subscriber.OnPlayerMessage += ClearPlayerHistory;
            subscriber.OnGetSpawnResponse += ClearPlayerHistory;
            subscriber.OnGetAbilityResponse += ClearPlayerHistory;

            subscriber.OnPlayersResponse += PlayerRes;
            subscriber.OnPlayerQueryResponse += PlayerQueryRes;
            subscriber.OnPlayerTravelled += PlayerTravel;
            subscriber.OnPlayerJoin += Join;
            subscriber.OnPlayerLeave += Leave;
            subscriber.OnPlayerMessage += Message;
            subscriber.OnGetSpawnResponse += GetSpawnRes;
            subscriber.OnGetAbilityResponse += GetAbilityRes;

            // Starts the chain: PlayerRes sends the PlayerQueryRequest, whose response picks the
            // host.
            MCMessage.Send(new PlayersRequest(), MCRequestPriority.High);
        }

        /// <summary>
        /// Looks up the roster entry by the record's ID and copies its Name and then its state; a
        /// record with an unknown ID is only logged and left as it is.
        /// </summary>
        private void FillPlayerName(Player player)
        {
            if (IdToPlayer.TryGetValue(player.ID, out Player tracked))
            {
                player.Name = tracked.Name;
                FillPlayerStateData(player);
            }
            else
            {
                CompanionApp.Get().Platform.DebugLog("Failed to fill in player by id");
            }
        }

        /// <summary>
        /// Tries the name index first, then scans the roster for the first entry with an equal
        /// Name, caching that pair so the next lookup by the same name uses the index.
        /// </summary>
        private void FillPlayerId(Player player)
        {
            if (mPlayerNameToId.TryGetValue(player.Name, out string ID))
            {
                player.ID = ID;
                FillPlayerStateData(player);
            }
            else
            {
                foreach(var idToNameAssoc in IdToPlayer)
                {
                    if (idToNameAssoc.Value.Name == player.Name)
                    {
                        player.ID = idToNameAssoc.Key;
                        mPlayerNameToId[idToNameAssoc.Value.Name] = idToNameAssoc.Value.ID;
                        FillPlayerStateData(player);
                        return;
                    }
                }
                CompanionApp.Get().Platform.DebugLog("Failed to fill in player by name");
            }
        }

        /// <summary>
        /// Copies position, YRot, Color and Dimension from the roster entry with the same ID onto
        /// the given record.
        /// </summary>
        private void FillPlayerStateData(Player toFill)
        {
            if (IdToPlayer.TryGetValue(toFill.ID, out Player teleData))
            {
                toFill.position = teleData.position;
                toFill.YRot = teleData.YRot;
                toFill.Color = teleData.Color;
                toFill.Dimension = teleData.Dimension;
            }
            else
            {
                CompanionApp.Get().Platform.DebugLog("Failed to fill player state data");
            }
        }

        private void AddPlayer(Player player, bool updateHistory)
        {
            // A duplicate ID or name overwrites the earlier entry instead of adding a second one.
            IdToPlayer[player.ID] = player;
            mPlayerNameToId[player.Name] = player.ID;
            if (updateHistory)
            {
                AddedPlayers.Add(player);
            }
        }

        private void RemovePlayer(Player player, bool updateHistory)
        {
            Player cachedPlayer = null;
            // The removal uses the cached entry's Name and ID, not the incoming record's, so a
            // record without a name still clears the index.
            IdToPlayer.TryGetValue(player.ID, out cachedPlayer);
            if (cachedPlayer == null)
            {
                CompanionApp.Get().Platform.Warning("Tried to remove a player that wasn't in the game");
                return;
            }
            mPlayerNameToId.Remove(cachedPlayer.Name);
            IdToPlayer.Remove(cachedPlayer.ID);
            if (updateHistory)
            {
                RemovedPlayers.Add(cachedPlayer);
            }
        }

        private void ClearPlayers()
        {
            // The history lists are left untouched.
            IdToPlayer.Clear();
            mPlayerNameToId.Clear();
        }

        private void ClearPlayerHistory()
        {
            AddedPlayers.Clear();
            RemovedPlayers.Clear();
        }

        // Responses clear the player history
        private void ClearPlayerHistory(MCMessage unused, MCMessage req)
        {
            ClearPlayerHistory();
        }

        // Events clear the player history
        private void ClearPlayerHistory(MCMessage unused)
        {
            ClearPlayerHistory();
        }

        private void UpdateStoredTransform(Player player)
        {
            // Updates only position, YRot and Dimension in place; Name and Color in the roster are
            // kept.
            if (IdToPlayer.TryGetValue(player.ID, out Player cachedPlayerData))
            {
                cachedPlayerData.position = player.position;
                cachedPlayerData.YRot = player.YRot;
                cachedPlayerData.Dimension = player.Dimension;
            }
            else
            {
                CompanionApp.Get().Platform.DebugLog("Failed to find player to store transform in");
            }
        }

        private void PlayerRes(PlayersResponse res, PlayersRequest req)
        {
            // Copies state from the old roster onto the new records before ClearPlayers, so known
            // players keep their position and color through the rebuild.
            foreach (Player onlineRecord in res.Players)
            {
                FillPlayerStateData(onlineRecord);
            }

            var resPlayerSet = new HashSet<string>();
            foreach (Player responsePlayer in res.Players)
            {
                resPlayerSet.Add(responsePlayer.ID);
            }
            // if we already had a player list, then we must find the difference between lists to track for leaves
            // if not, this is our first time running
            RemovedPlayers.Clear();
            // Example: old roster {A, B} and response {B, C} give RemovedPlayers [A], AddedPlayers
            // [C], and a new roster {B, C}.
            foreach (Player logPlayer in IdToPlayer.Values)
            {
                if (!resPlayerSet.Contains(logPlayer.ID))
                {
                    RemovedPlayers.Add(logPlayer);
                }
            }

            AddedPlayers.Clear();
            foreach (Player nameAndUuid in res.Players)
            {
                if (!IdToPlayer.ContainsKey(nameAndUuid.ID))
                {
                    AddedPlayers.Add(nameAndUuid);
                }
            }

            ClearPlayers();
            foreach (Player player in res.Players)
            {
                // Passes false because the diff above has already filled the history lists.
                AddPlayer(player, updateHistory: false);
            }

            MCMessage.Send(new PlayerQueryRequest(), MCRequestPriority.High);
        }

        private void DesignateNewHost(string hostId)
        {
            // Setting null only clears the host; it re-arms nothing and sends no request.
            mHostId = hostId;
            if (hostId != null)
            {
                if (OnPlayersInitializedCache != null)
                {
                    OnPlayersInitialized = OnPlayersInitializedCache;
                }

                // Asks for the Overworld's loaded chunks and a fresh player query, whose response
                // fires the re-armed OnPlayersInitialized.
                MCMessage.Send(new LoadedChunksRequest(MCDimension.Overworld), MCRequestPriority.High);
                MCMessage.Send(new PlayerQueryRequest(), MCRequestPriority.High);
            }
        }

        private void PlayerQueryRes(PlayerQueryResponse res, PlayerQueryRequest req)
        {
            foreach (Player player in res.Players)
            {
                // The transform is stored first, and FillPlayerName then copies the stored state
                // back onto the response record.
                UpdateStoredTransform(player);
                FillPlayerName(player);
            }

            if (HostPlayer == null && res.Players.Length > 0)
            {
                // With no host, the first player in the response becomes host, and HostPlayer then
                // resolves below if that player is in the roster.
                DesignateNewHost(res.Players.First().ID);
            }

            if (HostPlayer != null)
            {
                // The callback is moved to the cache and cleared, so a later response with nothing
                // newly assigned invokes nothing and stores null in the cache.
                OnPlayersInitialized?.Invoke();
                OnPlayersInitializedCache = OnPlayersInitialized;
                OnPlayersInitialized = null;
            }
        }

        /// <summary>
        /// Travel events can carry an ID that differs from the roster key; when the name is
        /// indexed, the ID is swapped for the tracked one.
        /// </summary>
        private void ConvertPlayerIdToUuidWorkAround(Player player)
        {
            // A traveller whose name is not yet indexed keeps the ID the event carries.
            if (mPlayerNameToId.TryGetValue(player.Name, out string uuidIfFoundSoFar))
            {
                player.ID = uuidIfFoundSoFar;
            }
        }

        private void PlayerTravel(PlayerTravelled message)
        {
            // The ID has to be converted before the other two calls, because both of them look the
            // player up by ID.
            ConvertPlayerIdToUuidWorkAround(message.Player);
            UpdateStoredTransform(message.Player);
            FillPlayerName(message.Player);
        }

        private void Join(PlayerJoin joined)
        {
            // Recorded in AddedPlayers, and becomes host if none is tracked.
            AddPlayer(joined.JoinedPlayer, updateHistory: true);

            if (HostPlayer == null)
            {
                DesignateNewHost(joined.JoinedPlayer.ID);
            }
        }

        private void Leave(PlayerLeave left)
        {
            // The name is filled in before the removal, while the roster entry still exists.
            FillPlayerName(left.LeftPlayer);
            RemovePlayer(left.LeftPlayer, updateHistory: true);

            // Host designation
            if (mHostId == null || !IdToPlayer.TryGetValue(mHostId, out Player player))
            {
                if (IdToPlayer.Count == 0)
                {
                    // An empty roster leaves no host.
                    DesignateNewHost(null);
                }
                else
                {
                    // If we lost our host but have other players, grab the first remaining one
                    DesignateNewHost(IdToPlayer.First().Key);
                }
            }
        }

        private void Message(PlayerMessage message)
        {
            // Messages identify players by name, so the IDs are resolved through the name index or
            // a roster scan; To is null when a message has no addressee.
            FillPlayerId(message.From);
            if (message.To != null)
            {
                FillPlayerId(message.To);
            }
        }

        private void GetSpawnRes(GetSpawnResponse res, GetSpawnRequest req)
        {
            foreach (Player player in res.Players)
            {
                // Each player in the spawn response is given its name and state from the roster by
                // ID.
                FillPlayerName(player);
            }
        }

        private void GetAbilityRes(GetAbilityResponse res, GetAbilityRequest req)
        {
            // When the requested name maps to a tracked player, the abilities are copied into the
            // roster entry and res.Player points at it; otherwise res.Player is left unset.
            if (mPlayerNameToId.TryGetValue(req.PlayerName, out string uuid))
            {
                if (IdToPlayer.TryGetValue(uuid, out Player player))
                {
                    player.Abilities.CopyFrom(res.Abilities);
                    res.Player = player;
                }
            }
        }
    }
}
