/*
 * Holds a copy of the dashboard tracker's players for the roster view: all current players by ID,
 * plus lists of the ones just added and removed. Each entry is wrapped as a RosterPlayer carrying
 * ID, name, color and abilities.
 */
using System.Collections.Generic;
using static CompanionApp.MCAPI;

namespace CompanionApp
{
    public class PlayerRosterModel : IModel
    {
        // Lightweight representation of a player
        public class RosterPlayer
        {
            public string ID;
            public string Name;
            public string Color;
            public PlayerAbilities Abilities;

            public RosterPlayer(Player player)
            {
                ID = player.ID;
                Name = player.Name;
                Color = player.Color;
                Abilities = player.Abilities;
            }
        }

        public DashboardRootController RootController { get; private set; }
        public Dictionary<string, RosterPlayer> IdToPlayer { get; private set; } = new Dictionary<string, RosterPlayer>();
        public List<RosterPlayer> AddedPlayers { get; private set; } = new List<RosterPlayer>();
        public List<RosterPlayer> RemovedPlayers { get; private set; } = new List<RosterPlayer>();

        public PlayerRosterModel(DashboardRootController root)
        {
            RootController = root;
        }

        /// <summary>
        /// All three collections are rebuilt from scratch on each call, so they match the tracker
        /// at that moment and keep nothing from an earlier call. The dictionary reuses the
        /// tracker's keys.
        /// </summary>
        public void UpdateFromController()
        {
            IdToPlayer.Clear();
            AddedPlayers.Clear();
            RemovedPlayers.Clear();

            foreach (var player in RootController.ActivePlayers.AddedPlayers)
            {
                AddedPlayers.Add(new RosterPlayer(player));
            }

            foreach (var player in RootController.ActivePlayers.RemovedPlayers)
            {
                RemovedPlayers.Add(new RosterPlayer(player));
            }

            foreach (var entry in RootController.ActivePlayers.IdToPlayer)
            {
                IdToPlayer[entry.Key] = new RosterPlayer(entry.Value);
            }
        }
    }
}
