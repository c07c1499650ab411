/*
 * A roster view that gets player updates as a dictionary plus lists of removed and added players,
 * and is linked to the map and chat sender views.
 */
using System;
using System.Collections.Generic;
using static CompanionApp.PlayerRosterModel;

namespace CompanionApp
{
    public interface IPlayerRosterView : IView
    {
        void UpdatePlayers(Dictionary<string, RosterPlayer> playerData, List<RosterPlayer> removedPlayers, List<RosterPlayer> addedPlayers);

        void Init(IMapView mapView, IChatMessageSenderView chatMessageView);

        void RegisterToggleMute(Action<string> callback);

    }
}
