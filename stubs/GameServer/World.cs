// Part of the stand-in for the game (see Game.cs): the small world whose state the commands
// read and change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class GamePlayer
    {
        public string Name;
        public string Id;
        public string Color;   // hex AARRGGBB, as the game writes it
        public float X, Y, Z;
        public float YRot;
        public int Dimension;
        public bool Muted, MayFly, WorldBuilder;
        public int SpawnX, SpawnY, SpawnZ;
    }

    public class World
    {
        public const int SeaLevel = 62;
        static readonly string[] sColors = { "ffff5555", "ff55ff55", "ff5555ff", "ffffff55", "ffff55ff", "ff55ffff" };

        public List<GamePlayer> Players { get; } = new List<GamePlayer>();
        public int MaxPlayers { get; set; } = 30;
        public Dictionary<string, bool> Rules { get; } = new Dictionary<string, bool>
        {
            ["pvp"] = true, ["falldamage"] = true, ["drowningdamage"] = true, ["firedamage"] = true,
            ["immutableworld"] = false, ["clearweather"] = false, ["allowdestructiveobjects"] = true,
            ["doweathercycle"] = true, ["allowmobs"] = true, ["globalmute"] = false,
        };
        public bool Paused { get; set; }
        public bool Immutable { get { return Rules["immutableworld"]; } set { Rules["immutableworld"] = value; } }
        public int Time { get; set; } = 1000;
        public string Weather { get; set; } = "clear";
        public List<KeyValuePair<string, int>> FixedInventory { get; } = new List<KeyValuePair<string, int>>();
        public int FixedInventorySlots { get; set; }
        /// <summary>Blocks built on top of the ground, by column.</summary>
        public Dictionary<(int, int), int> Built { get; } = new Dictionary<(int, int), int>();

        public GamePlayer Host { get { return Players.FirstOrDefault(); } }

        public GamePlayer Find(string name)
        {
            return Players.FirstOrDefault(p => p.Name == name);
        }

        public GamePlayer Join(string name)
        {
            int n = Players.Count;
            var player = new GamePlayer
            {
                Name = name,
                Id = Guid.NewGuid().ToString(),
                Color = sColors[n % sColors.Length],
                X = 8 + 5 * n, Z = 8 + 3 * n,
            };
            player.Y = SurfaceHeight((int)player.X, (int)player.Z) + 1;
            player.SpawnX = (int)player.X; player.SpawnY = (int)player.Y; player.SpawnZ = (int)player.Z;
            Players.Add(player);
            return player;
        }

        /// <summary>The ground's top block in a column, computed from its coordinates.</summary>
        public int SurfaceHeight(int x, int z)
        {
            Built.TryGetValue((x, z), out int built);
            return SeaLevel - 2 + Mod(x * 3 + z * 5, 7) + built;
        }

        /// <summary>The colour of the block on top of a column, computed from its coordinates.</summary>
        public int ColumnColor(int x, int z, int top)
        {
            if (top < SeaLevel)
                return 0x3355cc;   // water
            return ((Mod(x, 16) * 16) << 16) | ((Mod(z, 16) * 16) << 8) | (top & 0xff);
        }

        /// <summary>The chunks within one chunk of a player are loaded.</summary>
        public HashSet<(int, int)> LoadedChunks()
        {
            var chunks = new HashSet<(int, int)>();
            foreach (var p in Players.Where(p => p.Dimension == 0))
            {
                int cx = (int)Math.Floor(p.X / 16), cz = (int)Math.Floor(p.Z / 16);
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                        chunks.Add((cx + dx, cz + dz));
            }
            return chunks;
        }

        /// <summary>
        /// A chunk as getchunkdata writes it: one value a column, the height in the top byte and
        /// the colour below, base64 for a value's first cell, its index after that, "*n" for n
        /// repeats more.
        /// </summary>
        public string ChunkData(int chunkX, int chunkZ, int height)
        {
            var tokens = new List<string>();
            var firstIndex = new Dictionary<uint, int>();
            uint? runValue = null;
            int runLength = 0;
            for (int i = 0; i <= 256; i++)
            {
                uint value = 0;
                if (i < 256)
                {
                    int x = chunkX * 16 + i % 16, z = chunkZ * 16 + i / 16;
                    int top = Math.Min(SurfaceHeight(x, z), height);
                    value = ((uint)(top & 0xff) << 24) | (uint)(ColumnColor(x, z, top) & 0xffffff);
                }
                if (runValue == value && i < 256)
                {
                    runLength++;
                    continue;
                }
                if (runValue.HasValue)
                    tokens.Add(Token(runValue.Value, i - runLength, firstIndex) + (runLength > 1 ? "*" + (runLength - 1) : ""));
                runValue = value;
                runLength = 1;
            }
            return string.Join(",", tokens);
        }

        static string Token(uint value, int index, Dictionary<uint, int> firstIndex)
        {
            if (firstIndex.TryGetValue(value, out int first))
                return first.ToString();
            firstIndex[value] = index;
            return Convert.ToBase64String(BitConverter.GetBytes(value)).Substring(0, 6);
        }

        static int Mod(int a, int m)
        {
            return ((a % m) + m) % m;
        }
    }
}
