// Start of the stand-in for the game (see Game.cs). Arguments:
//   --port N          UDP port (19132)          --name NAME     world name in the pong
//   --refuse          refuse connect requests    --protocol HEX  companion protocol (01020000)
//   --not-edu         not an education host      --not-host      the connected player is no host
//   --tenant T        tenant id (tenant-1)       --no-clientinfo geteduclientinfo fails
//   --players A,B     players in the world at start
// Then each console line is a game action: join NAME, leave NAME, chat NAME TEXT,
// build X Z BLOCKS, end, cheats on|off, op on|off, connect IP:PORT (the game's /connect), drop.
using System;
using System.Globalization;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new GameOptions();
            string players = "Teacher,Alex,Sam";
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": options.Port = int.Parse(args[++i]); break;
                    case "--name": options.Name = args[++i]; break;
                    case "--refuse": options.Refuse = true; break;
                    case "--protocol": options.Protocol = uint.Parse(args[++i], NumberStyles.HexNumber); break;
                    case "--not-edu": options.Edu = false; break;
                    case "--not-host": options.Host = false; break;
                    case "--tenant": options.Tenant = args[++i]; break;
                    case "--no-clientinfo": options.ClientInfoFails = true; break;
                    case "--players": players = args[++i]; break;
                    default: Console.Error.WriteLine("unknown argument: " + args[i]); return;
                }
            }

            using (var game = new Game(options))
            {
                foreach (var name in players.Split(',', StringSplitOptions.RemoveEmptyEntries))
                    game.Join(name);
                Console.WriteLine("game '" + options.Name + "' on UDP port " + options.Port);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try { game.RunConsoleLine(line); }
                    catch (Exception e) { Console.WriteLine(e.Message); }
                }
                // Without a console (started in the background) the game runs until it is stopped.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
