/*
 * Holds a per-player copy of the root controller's active players, keyed by the same IDs, for the
 * chat box. Each ChatPlayer copies only the ID, the name and the color.
 */
using System.Collections.Generic;

namespace CompanionApp
{
    public class ChatBoxModel : IModel
    {
        public class ChatPlayer
        {
            public ChatPlayer(Player player)
            {
                ID = player.ID;
                Name = player.Name;
                Color = player.Color;
            }

            public string ID;
            public string Name;
            public string Color;
        }

        public ChatBoxModel(DashboardRootController rootController)
        {
            RootController = rootController;
        }

        public void UpdateFromController()
        {
            // The dictionary is cleared before it is refilled, so players who have left drop out
            // and each update is a fresh snapshot.
            IdToPlayer.Clear();
            foreach (var pair in RootController.ActivePlayers.IdToPlayer)
            {
                IdToPlayer[pair.Key] = new ChatPlayer(pair.Value);
            }
        }

        public DashboardRootController RootController { get; private set; }
        public Dictionary<string, ChatPlayer> IdToPlayer { get; private set; } = new Dictionary<string, ChatPlayer>();
    }
}
