/*
 * Installs or updates the game with steamcmd, optionally adding uMod and its compiler, then writes
 * the Server settings to serverconfig.xml and launches the dedicated server from the install
 * folder. A background thread follows the server's output, passes each line to ConsoleOutput and
 * keeps Users in step with connect and disconnect lines. When the process ends, that thread clears
 * the players and the telnet connection and may call Start again. Commands go over a telnet
 * connection that WriteLine opens on first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    /// <summary>
    /// Id holds the pltfmid or steamid value, and SessionID holds the entity id, which is what a
    /// disconnect line names.
    /// </summary>
    public class SevenDaysUser
    {
        public string Id;
        public string Name;
        public string SessionID;
    }

    /// <summary>
    /// Updates, starts and stops the 7 Days to Die dedicated server and talks to it.
    /// </summary>
    public class SevenDaysApp : IApplicationWrapper
    {
        /// <summary>
        /// For "entityid=171, name=Alice, pltfmid=Steam_1, crossid=..." the groups are 171, Alice
        /// and Steam_1.
        /// </summary>
        private static readonly Regex PlayerConnected = new Regex(@"INF Player connected, entityid=(\d+), name=(.*?), (?:pltfmid|steamid)=([^,]+)");
        private static readonly Regex PlayerDisconnected = new Regex(@"INF Player disconnected: EntityID=(\d+)");

        private readonly SevenDaysConfig config;
        /// <summary>
        /// Stop sets this and Start clears it, so ReadLog can tell a requested exit from a failure.
        /// </summary>
        private bool stopping;
        private TcpClient telnet;
        private StreamWriter telnetWriter;

        /// <summary>
        /// Connected players, filled from the server's log.
        /// </summary>
        public List<SevenDaysUser> Users = new List<SevenDaysUser>();

        /// <summary>
        /// ReadLog compares its own process with this, so an older server's exit neither clears
        /// Users nor restarts.
        /// </summary>
        public Process ServerProcess;

        /// <summary>
        /// Each line the server and steamcmd write, for the host's console.
        /// </summary>
        public event Action<string> ConsoleOutput;

        public SevenDaysApp(SevenDaysConfig config)
        {
            this.config = config;
        }

        private string InstallPath => Path.GetFullPath(config.Server.SteamCMDPath);

        private string TelnetPassword => string.IsNullOrEmpty(config.Server.CustomTelnetPassword) ? config.Server.TelnetPassword : config.Server.CustomTelnetPassword;

        public void Update()
        {
            var beta = config.Updates.UseExperimentalBeta ? " -beta latest_experimental" : "";
            // Output is read to the end before WaitForExit, so a full pipe cannot stall steamcmd.
            using (var steamcmd = Process.Start(new ProcessStartInfo("steamcmd", $"+force_install_dir \"{InstallPath}\" +login anonymous +app_update 294420{beta} validate +quit") { RedirectStandardOutput = true }))
            {
                string line;
                while ((line = steamcmd.StandardOutput.ReadLine()) != null)
                    ConsoleOutput?.Invoke(line);
                steamcmd.WaitForExit();
            }
            if (!config.Updates.InstallUMod)
                return;
            using var http = new HttpClient();
            using (var umod = new ZipArchive(http.GetStreamAsync(config.Updates.UModDownloadURL).Result))
                umod.ExtractToDirectory(InstallPath, true);
            // A URL ending in ".../files/Compiler.x86_x64" is saved as Compiler.x86_x64, and the
            // file then gets execute bits on top of its existing mode.
            var compiler = Path.Combine(InstallPath, new Uri(config.Updates.UModCompilerURL).Segments.Last());
            File.WriteAllBytes(compiler, http.GetByteArrayAsync(config.Updates.UModCompilerURL).Result);
            File.SetUnixFileMode(compiler, File.GetUnixFileMode(compiler) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        }

        public void Start()
        {
            stopping = false;
            var server = config.Server;
            // There is one property per public field of config.Server, and TelnetPassword gets the
            // effective password.
            new XDocument(new XElement("ServerSettings", server.GetType().GetFields().Select(f => new XElement("property",
                new XAttribute("name", f.Name),
                new XAttribute("value", f.Name == nameof(server.TelnetPassword) ? TelnetPassword : ConfigValue(f.GetValue(server)))))))
                .Save(Path.Combine(InstallPath, "serverconfig.xml"));
            // "-logfile -" sends the log to standard output, which ReadLog parses.
            var process = Process.Start(new ProcessStartInfo(Path.Combine(InstallPath, "7DaysToDieServer.x86_64"), "-logfile - -quit -batchmode -nographics -dedicated -configfile=serverconfig.xml")
            {
                WorkingDirectory = InstallPath,
                RedirectStandardOutput = true
            });
            ServerProcess = process;
            new Thread(() => ReadLog(process)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Bools become lower-case words and enums become numbers, unless the enum type carries
        /// WriteAsString, in which case they are written by name. Other values are formatted in the
        /// invariant culture.
        /// </summary>
        private static string ConfigValue(object value) => value switch
        {
            bool b => b ? "true" : "false",
            Enum e when !e.GetType().IsDefined(typeof(WriteAsStringAttribute), false) => Convert.ToInt64(e).ToString(),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        private void ReadLog(Process process)
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                if (config.Server.SuppressGarbage && (line.Trim() == "" || line.StartsWith("(Filename:")))
                    continue;
                ConsoleOutput?.Invoke(line);
                var connected = PlayerConnected.Match(line);
                var disconnected = PlayerDisconnected.Match(line);
                // Users is replaced rather than changed in place, so a caller still enumerating
                // the old list sees it unchanged.
                if (connected.Success)
                    Users = Users.Append(new SevenDaysUser { SessionID = connected.Groups[1].Value, Name = connected.Groups[2].Value, Id = connected.Groups[3].Value }).ToList();
                else if (disconnected.Success)
                    Users = Users.Where(u => u.SessionID != disconnected.Groups[1].Value).ToList();
            }
            process.WaitForExit();
            if (process == ServerProcess)
                Users = new List<SevenDaysUser>();
            telnet?.Close();
            telnet = null;
            // This restarts only if the process is still the current one, Stop was not called and
            // RestartOnFailure is on.
            if (process == ServerProcess && !stopping && config.Server.RestartOnFailure)
                Start();
        }

        /// <summary>
        /// Sends a console command to the server over telnet.
        /// </summary>
        public void WriteLine(string line)
        {
            if (telnet == null)
            {
                // If nothing listens on the port, the constructor throws and telnet stays null, so
                // the next call tries again.
                telnet = new TcpClient("127.0.0.1", config.Server.TelnetPort);
                telnetWriter = new StreamWriter(telnet.GetStream()) { AutoFlush = true };
                // Replies such as the password prompt are drained in the background, without being
                // awaited.
                telnet.GetStream().CopyToAsync(Stream.Null);
                if (!string.IsNullOrEmpty(TelnetPassword))
                    telnetWriter.WriteLine(TelnetPassword);
            }
            telnetWriter.WriteLine(line);
        }

        public void Stop()
        {
            // This is set before shutdown is sent, so ReadLog sees the exit as requested. Stop
            // does not wait for the exit.
            stopping = true;
            WriteLine("shutdown");
        }
    }
}
