using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SevenDaysModule.Tests
{
    /// <summary>
    /// The module run through PluginMain against the steamcmd and game-server stand-ins in stubs/.
    /// </summary>
    public class SevenDaysAppTests : IDisposable
    {
        private readonly PluginMain plugin;
        /// <summary>
        /// The app keeps this object and reads it on each call, so later changes such as new ports
        /// take effect at the next Start.
        /// </summary>
        private readonly SevenDaysConfig config = new SevenDaysConfig();
        /// <summary>
        /// The queue is concurrent because the reader thread enqueues while the test thread reads.
        /// </summary>
        private readonly ConcurrentQueue<string> console = new ConcurrentQueue<string>();

        public SevenDaysAppTests()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.slnx")))
                root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "steamcmd") + ":" + Environment.GetEnvironmentVariable("PATH"));
            config.Server.SteamCMDPath = Directory.CreateTempSubdirectory().FullName;
            config.Server.ServerPort = FreePort();
            config.Server.TelnetPort = FreePort();
            plugin = new PluginMain(config);
            plugin.App.ConsoleOutput += console.Enqueue;
        }

        public void Dispose()
        {
            config.Server.RestartOnFailure = false;
            plugin.App.ServerProcess?.Kill();
            Directory.Delete(config.Server.SteamCMDPath, true);
        }

        /// <summary>
        /// Binding port 0 lets the system pick a free port, which is then released for the server
        /// to take.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }

        private void UpdateAndStart()
        {
            plugin.App.Update();
            plugin.App.Start();
            WaitFor(() => console.Any(l => l.Contains("Started Telnet")));
        }

        private TcpClient Join(string line)
        {
            var player = new TcpClient("127.0.0.1", config.Server.ServerPort);
            // The writer is not disposed, so the connection stays open and the player stays joined
            // until the returned client is disposed.
            new StreamWriter(player.GetStream()) { AutoFlush = true }.WriteLine(line);
            return player;
        }

        [Fact]
        public void UpdateInstallsExperimentalWithUModThenStartWritesServerConfig()
        {
            var zip = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed, which is when
            // the zip's directory is written.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (var entry = new StreamWriter(archive.CreateEntry("Managed/UMod.dll").Open()))
                    entry.Write("umod");
            var http = new HttpListener();
            var url = $"http://127.0.0.1:{FreePort()}/";
            http.Prefixes.Add(url);
            http.Start();
            new Thread(() =>
            {
                // The server answers exactly two requests, matching Update's two downloads:
                // /download gets the zip, and any other path gets the compiler bytes.
                for (var served = 0; served < 2; served++)
                {
                    var context = http.GetContext();
                    var body = context.Request.Url.AbsolutePath == "/download" ? zip.ToArray() : new byte[] { 1, 2, 3 };
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            config.Updates.UseExperimentalBeta = true;
            config.Updates.InstallUMod = true;
            config.Updates.UModDownloadURL = url + "download";
            config.Updates.UModCompilerURL = url + "files/Compiler.x86_x64";
            config.Server.ServerName = "Test Host";
            config.Server.GameDifficulty = SevenDaysConfig.ServerConfig.GameDifficultySetting.Hard;
            config.Server.Region = SevenDaysConfig.ServerConfig.ServerRegion.Europe;
            config.Server.BuildCreate = true;
            config.Server.LandClaimDecayMode = SevenDaysConfig.ServerConfig.LandDecay.Exponential;
            config.Server.CustomTelnetPassword = "s3cret";

            UpdateAndStart();
            http.Stop();

            var install = config.Server.SteamCMDPath;
            Assert.Contains(console, l => l.Contains("branch latest_experimental"));
            Assert.Equal("umod", File.ReadAllText(Path.Combine(install, "Managed", "UMod.dll")));
            Assert.True(File.GetUnixFileMode(Path.Combine(install, "Compiler.x86_x64")).HasFlag(UnixFileMode.UserExecute));
            var properties = XDocument.Load(Path.Combine(install, "serverconfig.xml")).Root.Elements("property")
                .ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value"));
            Assert.Equal("Test Host", properties["ServerName"]);
            // All enums come out as numbers except Region, which is written by name, following
            // ConfigValue's WriteAsString check.
            Assert.Equal("3", properties["GameDifficulty"]);
            Assert.Equal("Europe", properties["Region"]);
            Assert.Equal("true", properties["BuildCreate"]);
            Assert.Equal("1", properties["LandClaimDecayMode"]);
            Assert.Equal("s3cret", properties["TelnetPassword"]);
            Assert.Contains(console, l => l.EndsWith("INF GamePref.ServerName = Test Host"));
            Assert.False(plugin.App.ServerProcess.HasExited);
        }

        [Fact]
        public void PlayersAreListedKickedAndBanned()
        {
            UpdateAndStart();
            using var alice = Join("Steam_1 Alice");
            WaitFor(() => plugin.App.Users.Any());
            var user = plugin.App.Users.Single();
            Assert.Equal(("Steam_1", "Alice", "171"), (user.Id, user.Name, user.SessionID));

            plugin.WebMethods.KickUserByID("Steam_unknown");
            plugin.WebMethods.KickUserByID("Steam_1");
            WaitFor(() => !plugin.App.Users.Any());
            Assert.Single(console, l => l.Contains("Executing command"));

            using var again = Join("Steam_1 Alice");
            WaitFor(() => plugin.App.Users.Any());
            plugin.WebMethods.BanUserByID("Steam_1");
            WaitFor(() => !plugin.App.Users.Any());
            using var banned = Join("Steam_1 Alice");
            banned.ReceiveTimeout = 5000;
            Assert.Equal(0, banned.GetStream().Read(new byte[1]));
            Assert.Empty(plugin.App.Users);
        }

        [Fact]
        public void GarbageIsSuppressedAndOnlyAnUnexpectedExitRestarts()
        {
            UpdateAndStart();
            Assert.DoesNotContain(console, l => l.Trim() == "" || l.StartsWith("(Filename:"));

            var first = plugin.App.ServerProcess;
            // This is sent directly rather than through Stop, so stopping stays false and the exit
            // counts as a failure that restarts the server.
            plugin.App.WriteLine("shutdown");
            WaitFor(() => plugin.App.ServerProcess != first && console.Count(l => l.Contains("Started Telnet")) == 2);

            var second = plugin.App.ServerProcess;
            plugin.App.Stop();
            WaitFor(() => second.HasExited);
            Thread.Sleep(1000);
            Assert.Same(second, plugin.App.ServerProcess);

            // Stop, then Start while the old server is still shutting down (held by SIGSTOP; the stand-in exits at once).
            plugin.App.Start();
            WaitFor(() => console.Count(l => l.Contains("Started Telnet")) == 3);
            var third = plugin.App.ServerProcess;
            // SIGSTOP freezes the third server so it cannot act on Stop's shutdown while it still
            // holds its ports, which is why the fourth server gets new ones.
            Process.Start("kill", "-STOP " + third.Id).WaitForExit();
            plugin.App.Stop();
            config.Server.ServerPort = FreePort();
            config.Server.TelnetPort = FreePort();
            plugin.App.Start();
            WaitFor(() => console.Count(l => l.Contains("Started Telnet")) == 4);
            var fourth = plugin.App.ServerProcess;
            using var bob = Join("Steam_2 Bob");
            WaitFor(() => plugin.App.Users.Any());
            // The third server now exits after Start has cleared stopping again, so only the
            // ServerProcess check keeps that exit from restarting the server or emptying Users.
            Process.Start("kill", "-CONT " + third.Id).WaitForExit();
            WaitFor(() => third.HasExited);
            Thread.Sleep(1000);
            Assert.Same(fourth, plugin.App.ServerProcess);
            Assert.Single(plugin.App.Users);
        }
    }
}
