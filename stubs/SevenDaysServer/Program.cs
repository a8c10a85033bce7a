// Stand-in for the 7 Days to Die dedicated server: reads -configfile=, logs to standard output as the game does,
// takes players on 127.0.0.1:ServerPort (a player sends one line "<platform id> <name>") and console commands
// (kick, ban, shutdown) over telnet on 127.0.0.1:TelnetPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace SevenDaysServer
{
    public static class Program
    {
        private class Player
        {
            public int EntityId;
            public string PlatformId;
            public string Name;
            public TcpClient Client;
        }

        private static readonly List<Player> Players = new List<Player>();
        /// <summary>
        /// Bans last only while this process runs, whereas the game keeps its ban list in
        /// serveradmin.xml across restarts.
        /// </summary>
        private static readonly HashSet<string> Banned = new HashSet<string>();
        private static readonly DateTime Started = DateTime.Now;
        private static int nextEntityId = 171;

        private static void Log(string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-ddTHH:mm:ss} {(DateTime.Now - Started).TotalSeconds:F3} INF {message}");
        }

        public static void Main(string[] args)
        {
            var configFile = args.First(a => a.StartsWith("-configfile=")).Substring("-configfile=".Length);
            var settings = XDocument.Load(configFile).Root.Elements("property")
                .ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
            foreach (var setting in settings)
                Log($"GamePref.{setting.Key} = {setting.Value}");
            Console.WriteLine("(Filename: ./Runtime/Export/Debug/Debug.bindings.h Line: 35)");
            Console.WriteLine();
            var players = new TcpListener(IPAddress.Loopback, int.Parse(settings["ServerPort"]));
            var telnet = new TcpListener(IPAddress.Loopback, int.Parse(settings["TelnetPort"]));
            players.Start();
            telnet.Start();
            Log($"Started Telnet on {settings["TelnetPort"]}");
            new Thread(() => Accept(players, Join)).Start();
            Accept(telnet, client => Telnet(client, settings["TelnetPassword"]));
        }

        private static void Accept(TcpListener listener, Action<TcpClient> handle)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => handle(client)) { IsBackground = true }.Start();
            }
        }

        private static void Join(TcpClient client)
        {
            using var reader = new StreamReader(client.GetStream());
            var words = reader.ReadLine()?.Split(' ', 2);
            Player player = null;
            lock (Players)
                if (words?.Length == 2 && !Banned.Contains(words[0]))
                    Players.Add(player = new Player { EntityId = nextEntityId++, PlatformId = words[0], Name = words[1], Client = client });
            if (player == null)
            {
                client.Close();
                return;
            }
            Log($"Player connected, entityid={player.EntityId}, name={player.Name}, pltfmid={player.PlatformId}, crossid=EOS_{player.EntityId}, steamOwner={player.PlatformId}, ip=127.0.0.1");
            try
            {
                while (reader.ReadLine() != null)
                {
                }
            }
            catch (IOException)
            {
            }
            lock (Players)
                Players.Remove(player);
            Log($"Player disconnected: EntityID={player.EntityId}, PltfmId='{player.PlatformId}', CrossId='EOS_{player.EntityId}', OwnerID='{player.PlatformId}', PlayerName='{player.Name}'");
            client.Close();
        }

        private static void Telnet(TcpClient client, string password)
        {
            using var reader = new StreamReader(client.GetStream());
            using var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            if (!string.IsNullOrEmpty(password))
            {
                writer.WriteLine("Please enter password:");
                if (reader.ReadLine() != password)
                {
                    writer.WriteLine("Password incorrect.");
                    client.Close();
                    return;
                }
            }
            writer.WriteLine("Logon successful.");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Log($"Executing command '{line}' by Telnet from {client.Client.RemoteEndPoint}");
                var words = line.Split(' ', 2);
                // The stub exits at once with code 0, while the game saves and takes a while to
                // shut down.
                if (words[0] == "shutdown")
                    Environment.Exit(0);
                Player player;
                lock (Players)
                {
                    // The rest of the line must equal an id or name as a whole, so a trailing
                    // reason, which the game's kick accepts, finds no player here.
                    player = Players.FirstOrDefault(p => words.Length == 2 && new[] { p.EntityId.ToString(), p.PlatformId, p.Name }.Contains(words[1]));
                    if (words[0] == "ban" && player != null)
                        Banned.Add(player.PlatformId);
                }
                if (words[0] != "kick" && words[0] != "ban" || player == null)
                {
                    writer.WriteLine($"*** ERROR: '{line}' is not a command or names no player");
                    continue;
                }
                player.Client.Client.Shutdown(SocketShutdown.Both);
            }
        }
    }
}
