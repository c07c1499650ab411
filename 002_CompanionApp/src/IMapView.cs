/*
 * The map view receives chunk and player updates and reports height and coordinate changes, roster
 * drops and teleport-all requests through registered callbacks.
 */
using System;
using System.Collections.Generic;
using static CompanionApp.MapModel;

namespace CompanionApp
{
    public interface IMapView : IView
    {
        void RegisterOnHeightChanged(Action<int> onHeightchanged);
        void RegisterOnCoordinatesChanged(Action<Vec3> callback);
        void RegisterOnNoCoordinates(Action callback);
        void UpdateMap(List<ChunkData> dirtyChunks);
        /// <summary>
        /// Player data arrives as the full dictionary keyed by string, plus string lists of the
        /// removed and added players.
        /// </summary>
        void UpdatePlayers(Dictionary<string, PlayerData> playerData, List<String> removedPlayers, List<String> addedPlayers);
        void ResetMap();
        void RegisterOnRosterDrop(Action<String> onRosterDrop);
        void SetModel(IModel model);
        void Initialize();
        void Uninit();
        void RegisterTeleportAllCallback(Action teleportAll);
        void PanToPlayer(String playerID);
    }
}
