/*
 * Tracks servers by hostname in two dictionaries: plain discovered servers, and saved servers with
 * their last reported status. The saved list is loaded from ExternalServersFile in the constructor
 * and written back on every add or remove. Discovery reports go to whichever dictionary holds the
 * hostname, and the methods here keep each hostname in at most one of them. A ServerPair tells the
 * caller which one was touched.
 */
using System.Collections.Generic;

namespace CompanionApp
{
    public class ServerListModel : IModel
    {
        public class ExternalServerStatus
        {
            public bool Active { get; set; }

            public string AppVersion { get; set; } = "";

            public int Players { get; set; }

            public int MaxPlayers { get; set; }

            public ExternalServersFile.ExternalServer Server { get; set; }

            public string NetworkName { get; set; } = "";

            public ExternalServerStatus(ExternalServersFile.ExternalServer server)
            {
                Server = server;
            }

            /// <summary>
            /// Marks the entry and copies the finder's version, player counts and name; ServerLost
            /// resets all of these except NetworkName.
            /// </summary>
            public void Update(ServerFinder.Server updated, bool active)
            {
                Active = active;
                AppVersion = updated.AppVersion;
                Players = updated.Players;
                MaxPlayers = updated.MaxPlayers;
                NetworkName = updated.Name;
            }
        }

        /// <summary>
        /// Each model method sets only one of the two properties, so callers test Server first and
        /// then ExternalServer.
        /// </summary>
        public class ServerPair
        {
            public ServerFinder.Server Server { get; set; }
            public ExternalServerStatus ExternalServer { get; set; }

            public ServerPair(ExternalServerStatus external)
            {
                ExternalServer = external;
            }

            public ServerPair(ServerFinder.Server server)
            {
                Server = server;
            }

            public ServerPair()
            {

            }
        }

        public Dictionary<string, ServerFinder.Server> HostnameToServer { get; private set; } = new Dictionary<string, ServerFinder.Server>();
        public Dictionary<string, ExternalServerStatus> HostnameToExternalServer { get; private set; } = new Dictionary<string, ExternalServerStatus>();
        /// <summary>
        /// Initialized before the constructor body runs, so Load can be called there.
        /// </summary>
        public ExternalServersFile Externals { get; set; } = new ExternalServersFile(CompanionApp.Appdata);

        public ServerListModel()
        {
            Externals.Load();
            foreach(var server in Externals.IpToServer.Values)
            {
                HostnameToExternalServer[server.Hostname] = new ExternalServerStatus(server);
            }
        }

        /// <summary>
        /// Returns null and changes nothing when the hostname is already saved; the controller
        /// treats that as a duplicate.
        /// </summary>
        public ExternalServerStatus AddExternalServer(ExternalServersFile.ExternalServer newServer)
        {
            if (HostnameToExternalServer.ContainsKey(newServer.Hostname))
            {
                return null;
            }
            
            ExternalServerStatus status = new ExternalServerStatus(newServer);
            // A found server that is saved moves to the saved list, keeping what it reported.
            ServerFinder.Server found;
            if (HostnameToServer.TryGetValue(newServer.Hostname, out found))
            {
                HostnameToServer.Remove(newServer.Hostname);
                status.Update(found, true);
            }
            HostnameToExternalServer[newServer.Hostname] = status;
            Externals.AddServer(newServer);

            Externals.Save();
            return status;
        }

        /// <summary>
        /// Returns null and skips the save when the hostname is not saved.
        /// </summary>
        public ExternalServerStatus RemoveExternalServer(ExternalServersFile.ExternalServer removeServer)
        {
            ExternalServerStatus status = null;
            if (HostnameToExternalServer.TryGetValue(removeServer.Hostname, out status))
            {
                HostnameToExternalServer.Remove(removeServer.Hostname);
                Externals.RemoveServer(removeServer);

                Externals.Save();
            }
            return status;
        }

        /// <summary>
        /// An unsaved hostname is stored or overwritten, so finding a server again replaces its
        /// entry instead of adding another.
        /// </summary>
        public ServerPair ServerFound(ServerFinder.Server found)
        {

            ExternalServerStatus status = null;
            ServerPair pair = new ServerPair();
            if (HostnameToExternalServer.TryGetValue(found.Hostname, out status))
            {
                status.Update(found, true);
                //update
                pair.ExternalServer = status;
            }
            else
            {
                HostnameToServer[found.Hostname] = found;
                pair.Server = found;
            }
            return pair;
        }

        public ServerPair ServerUpdate(ServerFinder.Server updated)
        {
            ExternalServerStatus status = null;
            ServerPair pair = new ServerPair();
            if (HostnameToExternalServer.TryGetValue(updated.Hostname, out status))
            {
                status.Update(updated, true);
                pair.ExternalServer = status;
            }
            else
            {
                HostnameToServer[updated.Hostname] = updated;
                pair.Server = updated;
            }
            return pair;
        }

        /// <summary>
        /// A saved server stays listed but inactive, with its version and counts cleared. An
        /// unsaved one is dropped, and the lost object itself is returned so the view can remove
        /// it.
        /// </summary>
        public ServerPair ServerLost(ServerFinder.Server lost)
        {
            ExternalServerStatus status = null;
            ServerPair pair = new ServerPair();
            if (HostnameToExternalServer.TryGetValue(lost.Hostname, out status))
            {
                status.Active = false;
                status.AppVersion = "";
                status.Players = 0;
                status.MaxPlayers = 0;
                pair.ExternalServer = status;
            }
            else
            {
                HostnameToServer.Remove(lost.Hostname);
                pair.Server = lost;
            }
            return pair;
        }
    }
}
