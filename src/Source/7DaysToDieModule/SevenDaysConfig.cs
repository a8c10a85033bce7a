/*
 * Declares the settings for a game server module as public fields on nested section objects, each
 * with a default value. The root store builds its two sections, server settings and update
 * settings, in field initializers. Attributes on the fields give the web labels, descriptions,
 * unit suffixes, provisioning names, selection sources and encrypted storage flags; fields without
 * a WebSetting attribute carry only their defaults. Nested enums define the choice lists. Where no
 * number is given, a member's number follows declaration order, so reordering members changes the
 * number of every member after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    public class SevenDaysConfig : SettingStore
    {
        /// <summary>
        /// Both sections are created here, so Server and Updates are never null after construction,
        /// and settings are read as paths such as config.Server.ServerPort.
        /// </summary>
        public ServerConfig Server = new ServerConfig();
        /// <summary>
        /// The two bool flags in this section have no initializers, so both experimental updates
        /// and automatic UMod install start as false.
        /// </summary>
        public UpdatesConfig Updates = new UpdatesConfig();

        /// <summary>
        /// Update steamcmd module config
        /// </summary>
        public class UpdatesConfig : SettingSectionStore
        {
            /// <summary>
            /// Use experimental steamcmd release stream
            /// </summary>
            [WebSetting("Use experimental release stream", "Uses the experimental release stream when updating the server via steamcmd", useCommonConfigNode: false)]
            public bool UseExperimentalBeta;

            /// <summary>
            /// Install umod on setting after update
            /// </summary>
            [WebSetting("Install UMod", "Auto-installs UMod when the server is updated", false)]
            public bool InstallUMod;

            /// <summary>
            /// UMod page to install 7 days
            /// </summary>
            public string UModDownloadURL = "https://umod.org/games/7-days-to-die/download";

            /// <summary>
            /// UMod download URL for compiler dlls
            /// </summary>
            public string UModCompilerURL = @"https://umod-01.nyc3.digitaloceanspaces.com/Compiler.x86_x64";
        }

        /// <summary>
        /// Server settings
        /// </summary>
        public class ServerConfig : SettingSectionStore
        {
            /// <summary>
            /// Ignores both parameters and returns the GameWorlds member names in declaration
            /// order, giving "Navezgane" then "RWG". GameWorld refers to this method through
            /// nameof, so renaming it keeps that link intact. A member added to GameWorlds becomes
            /// a new choice with no other change.
            /// </summary>
            public static IEnumerable<string> WorldTypesSelectionSource(object context, IApplicationWrapper app)
            {
                return Enum.GetNames(typeof(GameWorlds));
            }

            // Internal
            /// <summary>
            /// Relative path to write paths for steam downloads.
            /// </summary>
            public string SteamCMDPath = "./7d2d/";

            /// <summary>
            /// Suppress garbage logging
            /// </summary>
            [WebSetting("Suppress Garbage", "Removes unnecessary data from the main log.")]
            public bool SuppressGarbage = true;

            // Server
            [ProvisionSetting("IP Binding", "IPAddress")]
            [WebSetting("Server IP Binding", "IP you want the server to listen on.")]
            [StringSelectionSource(typeof(SelectionSources), nameof(SelectionSources.IPSelectionSource), showValueImmediatelyOnClick: false, storeIndex: false)]
            public string ServerIP = "0.0.0.0";

            /// <summary>
            /// The 26900 given to ProvisionSetting is the same as the field's initializer, so
            /// change both together when changing the default. RelatedSetting uses nameof, so a
            /// rename of ServerIP is followed here.
            /// </summary>
            [ProvisionSetting("Game Port", "TCPUDPPort", 26900)]
            [WebSetting("Server Port", "Port you want the server to listen on.", postFix: "UDP", moduleProvisionSettingName: "TCPUDPPort", showValueImmediatelyOnClick: false)]
            [RelatedSetting(nameof(ServerIP))]
            [ReservedPortRange(range: 5)]
            public int ServerPort = 26900;

            /// <summary>
            /// The default FriendsOnly is member 1, between Unlisted (0) and Public (2).
            /// </summary>
            [WebSetting("Server Is Visibility", "Should this server register to master server")]
            public ServerVisibilityModes ServerVisibility = ServerVisibilityModes.FriendsOnly;

            [WebSetting("Server Name", "Whatever you want the name to be.")]
            public string ServerName = "My Game Host";

            /// <summary>
            /// Both password fields share the same StoreEncrypted attribute with change events not
            /// sent to the target, so they are stored alike.
            /// </summary>
            [WebSetting("Server Password", "Password to gain entry to the server", moduleProvisionSettingName: "Password", showValueImmediatelyOnClick: false)]
            [StoreEncrypted(sendChangeEventsToTarget: false)]
            public string ServerPassword = "";

            /// <summary>
            /// The "rcon" random value specifier and the RandomPassword provisioning name set this
            /// field apart from ServerPassword, which is provisioned as Password.
            /// </summary>
            [WebSetting("Custom Telnet Password", "Custom telnet password if needed to connect external services", randomValueSpecifier: "rcon", showValueImmediatelyOnClick: false, moduleProvisionSettingName: "RandomPassword")]
            [StoreEncrypted(sendChangeEventsToTarget: false)]
            public string CustomTelnetPassword = "";

            /// <summary>
            /// The default of 8 equals the player count that the setting's own description calls
            /// the most supported.
            /// </summary>
            [WebSetting("Maximum Players", "Maximum Concurrent Players (8 is the most supported by TFP.)", postFix: "players")]
            public int ServerMaxPlayerCount = 8;

            [WebSetting("Server Description", "Whatever you want the description to be.")]
            public string ServerDescription = "A 7 Days to Die server - Powered by AMP";

            [WebSetting("Website URL", "Website URL for the server")]
            public string ServerWebsiteURL = "http://gamepanel.example/AMP";

            /// <summary>
            /// Stored as a string rather than as the enum. Its initializer yields "Navezgane",
            /// which is one of the names that WorldTypesSelectionSource returns, so the default is
            /// always in the choice list.
            /// </summary>
            [WebSetting("Game World", "Navezgane, RWG, or your own value", moduleProvisionSettingName: "Combo")]
            [StringSelectionSource(typeof(SevenDaysConfig.ServerConfig), nameof(WorldTypesSelectionSource), showValueImmediatelyOnClick: false, storeIndex: false)]
            public string GameWorld = GameWorlds.Navezgane.ToString();

            [WebSetting("World Generation Seed", "")]
            public string WorldGenSeed = "PoweredByAMP";


            [WebSetting("World Generation Size", "")]
            public int WorldGenSize = 6144;

            [WebSetting("Party shared kill range", "The distance you must be within to receive party shared kill xp and quest party kill objective credit.", postFix: "units")]
            public int PartySharedKillRange = 100;

            [WebSetting("Game Name", "Whatever you want the game name to be - also controls the random generation seed.")]
            public string GameName = "My Game";

            /// <summary>
            /// Has no attribute and no initializer, so it keeps default(GameModeSetting), which is
            /// GameModeSurvival, the enum's only member.
            /// </summary>
            public GameModeSetting GameMode;

            /// <summary>
            /// Normal is member 2 of GameDifficultySetting, after Easiest (0) and Easier (1).
            /// </summary>
            [WebSetting("Game Difficulty", "")]
            public GameDifficultySetting GameDifficulty = GameDifficultySetting.Normal;

            /// <summary>
            /// The four speed settings share ZombiesRunSetting. Their defaults are Walk (0) by day,
            /// Run (2) at night, and Sprint (3) for ferals and blood moons.
            /// </summary>
            [WebSetting("Zombie movement speed", "How fast zombies move during the day")]
            public ZombiesRunSetting ZombieMove = ZombiesRunSetting.Walk;
            /// <summary>
            /// Quick ref for night move
            /// </summary>
            [WebSetting("Zombie night movement speed", "How fast zombies move during the night")]
            public ZombiesRunSetting ZombieMoveNight = ZombiesRunSetting.Run;
            /// <summary>
            /// Quick ref for feral move
            /// </summary>
            [WebSetting("Feral Zombie movement speed", "How fast feral zombies move")]
            public ZombiesRunSetting ZombieFeralMove = ZombiesRunSetting.Sprint;

            [WebSetting("Zombie blood moon speed", "How fast zombies move during a blood moon")]
            public ZombiesRunSetting ZombieBMMove = ZombiesRunSetting.Sprint;

            /// <summary>
            /// With 60 real minutes per 24-hour in-game day, each in-game hour lasts 2.5 real
            /// minutes. DayLightLength 18 therefore gives 45 real minutes of light and 15 of dark.
            /// </summary>
            [WebSetting("Day Night Length", "real time minutes per in game day: 60 minutes", postFix: "minutes")]
            public int DayNightLength = 60;

            [WebSetting("Day Light Length", "in game hours the sun shines per day: 18 hours day light per day", postFix: "in-game hours")]
            public int DayLightLength = 18;

            /// <summary>
            /// StrangersOnly is member 2 of PlayerKillingModeSetting.
            /// </summary>
            [WebSetting("Player Killing Mode", "Can friendly players damage each other (PvP)")]
            public PlayerKillingModeSetting PlayerKillingMode = PlayerKillingModeSetting.StrangersOnly;

            [WebSetting("Build Create", "Cheat mode on/off")]
            public bool BuildCreate = false;

            [WebSetting("Persistent Player Profiles", "If disabled a player can join with any selected profile. If true they will join with the last profile they joined with")]
            public bool PersistentPlayerProfiles = true;

            [WebSetting("Player Safe Zone Level", "If a player is less or equal this level he will create a safe zone (no enemies) when spawned")]
            public int PlayerSafeZoneLevel = 5;

            [WebSetting("Player Safe Zone Hours", "Hours in world time this safe zone exists", postFix: "hours")]
            public int PlayerSafeZoneHours = 5;

            /// <summary>
            /// Along with ControlPanelPort and ControlPanelPassword, this has no WebSetting
            /// attribute and so keeps the default written here.
            /// </summary>
            public bool ControlPanelEnabled = false;

            /// <summary>
            /// Has no initializer, so it starts at Nothing, which is member 0.
            /// </summary>
            [WebSetting("Drop On Quit", "What players should drop when they quit the game")]
            public DropOnQuitSetting DropOnQuit;

            /// <summary>
            /// The "0 = Normal, 1 = Feral" in the description matches the declaration order of
            /// EnemyDifficultySetting, so reordering that enum would make this text wrong.
            /// </summary>
            [WebSetting("Enemy Difficulty", "0 = Normal, 1 = Feral")]
            public EnemyDifficultySetting EnemyDifficulty = EnemyDifficultySetting.Normal;

            /// <summary>
            /// Linear is implicitly 0, matching the explicit 1 and 2 that follow it in LandDecay.
            /// </summary>
            [WebSetting("Land Claim Decay Mode", "Controls how offline players land claims decay.")]
            public LandDecay LandClaimDecayMode = LandDecay.Linear;

            [WebSetting("Air Drop Marker", "Sets if a marker is added to map/compass for air drops.")]
            public bool AirDropMarker = false;

            /// <summary>
            /// Works with BloodMoonFrequency. With range 0 and frequency 7, blood moons fall on
            /// exactly every 7th day.
            /// </summary>
            [WebSetting("Blood Moon Range", "How many days can the actual blood moon day randomly deviate from the above setting. Setting this to 0 makes blood moons happen exactly each Nth day as specified by the Blood Moon Frequency", postFix: "days")]
            public int BloodMoonRange = 0;

            [WebSetting("Server Admin Slots", "", postFix: "slots")]
            public int ServerAdminSlots = 0;

            [WebSetting("Server Admin Slots Permission", "")]
            public int ServerAdminSlotsPermission = 0;

            [WebSetting("Server Reserved Slots", "", postFix: "slots")]
            public int ServerReservedSlots = 0;

            [WebSetting("Enable Dynamic Imposters", "Dynamic Imposters increases the range at which changes (bases, POIs, etc) are visible from.")]
            public bool DynamicMeshEnabled;

            /// <summary>
            /// Has no initializer, so it starts at Off (0).
            /// </summary>
            [WebSetting("Zombie Feral Sense", "When zombies have Feral Sense enabled.")]
            public ZombieFeralSenseSetting ZombieFeralSense;

            /// <summary>
            /// Has no initializer, so it starts at NorthAmericaEast, the first member of
            /// ServerRegion.
            /// </summary>
            [WebSetting("Server Region", "Where in the world the server is located")]
            public ServerRegion Region;

            /// <summary>
            /// The provisioning default 27000 matches the initializer and is given as a TCP port,
            /// while the game port is provisioned as TCP and UDP.
            /// </summary>
            [ProvisionSetting("RCON Port", "TCPPort", 27000)]
            [WebSetting("Telnet Port", "Port of the telnet server", postFix: "TCP")]
            public int TelnetPort = 27000;

            public int ControlPanelPort = 8080;

            /// <summary>
            /// As with the telnet port, the 8082 given to ProvisionSetting repeats the initializer.
            /// </summary>
            [ProvisionSetting("Map Web Service Port", "TCPPort", 8082)]
            [WebSetting("Map Web Service Port", "Which port should be used for the map viewer service", postFix: "TCP")]
            public int WebServicePort = 8082;
            public string ControlPanelPassword = "";

            /// <summary>
            /// TelnetEnabled, TelnetPassword, the two failed-login limits, AdminFileName and
            /// TerminalWindowEnabled have no WebSetting attribute, so only their defaults here
            /// apply.
            /// </summary>
            public bool TelnetEnabled = true;

            public string TelnetPassword = "CHANGEME";

            public int TelnetFailedLoginsBlocktime = 10;
            public int TelnetFailedLoginLimit = 10;

            public string AdminFileName = "serveradmin.xml";

            public bool TerminalWindowEnabled = true;

            [WebSetting("Restart on failure", "Automatically restart the server if it stops unexpectedly")]
            public bool RestartOnFailure = true;

            /// <summary>
            /// The default differs from DropOnQuit. A player who dies drops Everything (1), while
            /// one who quits drops Nothing (0).
            /// </summary>
            [WebSetting("Drop On Death", "What players should drop when they die")]
            public DropOnDeathSetting DropOnDeath = DropOnDeathSetting.Everything;

            [WebSetting("Bedroll Deadzone Size", "Size of bedroll deadzone, no zombies will spawn inside this area.", postFix: "units", useCommonConfigNode: true)]
            public int BedrollDeadZoneSize = 15;

            [WebSetting("Bedroll Expiry Time", "Number of days a bedroll stays active after owner was last online", postFix: "stays", useCommonConfigNode: true)]
            public int BedrollExpiryTime = 45;

            [WebSetting("EnemySpawnMode", "Whether or not enemies can spawn")]
            public bool EnemySpawnMode = true;

            [WebSetting("Loot Abundance", "Percentage in whole numbers", postFix: "%")]
            public int LootAbundance = 100;

            [WebSetting("Loot Respawn Days", "Days in whole numbers", postFix: "days")]
            public int LootRespawnDays = 30;

            /// <summary>
            /// The description requires an odd number, and the default 7 is odd. Nothing in this
            /// class checks that an entered value is odd.
            /// </summary>
            [WebSetting("Land Claim Size", "Size in blocks that is protected by a keystone (Must be an odd number)")]
            public int LandClaimSize = 7;

            [WebSetting("Land Claim Dead Zone", "Keystones must be this many blocks apart (unless you are friends with the other player)")]
            public int LandClaimDeadZone = 30;

            [WebSetting("Land Claim Expiry Time", "The number of days a player can be offline before their claims expire and are no longer protected", postFix: "days")]
            public int LandClaimExpiryTime = 3;

            /// <summary>
            /// In both durability modifiers, 0 means infinite hardness according to the
            /// descriptions, not zero protection, so 0 is a special value and not the low end of a
            /// scale.
            /// </summary>
            [WebSetting("Land Claim Online Durability Modifier", "How much protected claim area block hardness is increased when a player is online. 0 means infinite (no damage will ever be taken)", postFix: "x")]
            public int LandClaimOnlineDurabilityModifier = 4;

            [WebSetting("Land Claim Offline Durability Modifier", "How much protected claim area block hardness is increased when a player is offline. 0 means infinite (no damage will ever be taken)", postFix: "x")]
            public int LandClaimOfflineDurabilityModifier = 4;

            [WebSetting("Air Drop Frequency", "How often airdrop occur in game-hours", postFix: "hours")]
            public int AirDropFrequency = 72;

            /// <summary>
            /// The default of 60 sits under the figure of about 80 that the description warns
            /// about.
            /// </summary>
            [WebSetting("Max Spawned Zombies", "Making this number too large (more than about 80) may cause servers to run at poor framerates which will effect lag and play quality for clients.", postFix: "zombies")]
            public int MaxSpawnedZombies = 60;

            [WebSetting("Max Spawned Animals", "If your server has a large number of players you can increase this limit to add more wildlife", postFix: "animals")]
            public int MaxSpawnedAnimals = 50;

            /// <summary>
            /// The default of 12 is the top of the 6 to 12 range given in the description.
            /// </summary>
            [WebSetting("Maxmimum allowed view distance", "Max viewdistance a client may request (6 - 12). High impact on memory usage and performance.", postFix: "sectors", useCommonConfigNode: true)]
            public int ServerMaxAllowedViewDistance = 12;

            [WebSetting("Blood Moon Frequency", "What frequency (in days) should a blood moon take place", postFix: "days")]
            public int BloodMoonFrequency = 7;

            /// <summary>
            /// -1 is a special value that hides the red day number. The default 8 is an in-game
            /// hour.
            /// </summary>
            [WebSetting("Blood Moon Warning", "The Hour number that the red day number begins on a blood moon day. Setting this to -1 makes the red never show")]
            public int BloodMoonWarning = 8;

            [WebSetting("Blood Moon Enemy Count", "", postFix: "enemies")]
            public int BloodMoonEnemyCount = 8;

            [WebSetting("Land Claim Count", "Maximum allowed land claims per player", postFix: "claims")]
            public int LandClaimCount = 1;

            [WebSetting("Block Damage by Players", "How much damage players to blocks as a percentage", postFix: "%")]
            public int BlockDamagePlayer = 100;

            [WebSetting("Block Damage by AIs", "How much damage AIs to blocks as a percentage", postFix: "%")]
            public int BlockDamageAI = 100;

            [WebSetting("Blood Moon Block Damage by AIs", "How much damage AIs to blocks as a percentage during blood moons", postFix: "%")]
            public int BlockDamageAIBM = 100;

            [WebSetting("XP Multiplier", "XP gain multiplier as a percentage", postFix: "%")]
            public int XPMultiplier = 100;


            [WebSetting("Anticheat Enabled", "Enables/Disables EasyAntiCheat")]
            public bool EACEnabled = true;


            [WebSetting("Server Reserved Slots Permission", "")]
            public int ServerReservedSlotsPermission = 100;

            /// <summary>
            /// The Textarea control type asks for a multi-line input for this text.
            /// </summary>
            [WebSetting("Server Server Confirmation Text", "", controlType: "Textarea")]
            public string ServerLoginConfirmationText = "Powered by AMP";


            /// <summary>
            /// A relative path, like SteamCMDPath, and not exposed as a web setting.
            /// </summary>
            public string SaveGameFolder = "./saves";

            /// <summary>
            /// The default of 512 KiB/s is below the cap of about 1300 KiB/s given in the
            /// description, which is applied even if a higher value is set.
            /// </summary>
            [WebSetting("Max World Transfer Speed (KiB/s)", "Maximum (!) speed in kiB/s the world is transferred at to a client on first connect if it does not have the world yet. Maximum is about 1300 kiB/s, even if you set a higher value.", postFix: "KiB/sec", useCommonConfigNode: false)]
            public int ServerMaxWorldTransferSpeedKiBs = 512;

            [WebSetting("Disabled Network Protocols", "Which networking protocols should be disabled. Dedicated servers without a NAT should disable SteamNetworking", useCommonConfigNode: false)]
            public string ServerDisabledNetworkProtocols = "";


            [WebSetting("Claimed Land Only", "Only use Dynamic Imposters in player Land Claimed areas")]
            public bool DynamicMeshLandClaimOnly = true;

            [WebSetting("Land Claim Chunk Radius", "Dynamic Mesh Land Claim Base chunk radius size", postFix: "chunks")]
            public int DynamicMeshLandClaimBuffer = 3;

            [WebSetting("Concurrently processed imposters", "How many items can be processed concurrently, higher values use more RAM", postFix: "imposters")]
            public int DynamicMeshMaxItemCache = 3;

            [WebSetting("Twitch Server Permission", "Required permission level to use twitch integration on the server")]
            public int TwitchServerPermission = 90;

            [WebSetting("Twitch Blood Moon Allowed", "If the server allows twitch actions during a blood moon. This could cause server lag with extra zombies being spawned during blood moon.")]
            public bool TwitchBloodMoonAllowed = true;

            [WebSetting("Server Language", "The primary spoken language of the server, should be the English name of the language,  e.g. not 'Deutsch' but 'German'. This is a filter name only and DOES NOT SET the language for players.")]
            public string Language = "English";

            // Enums
            [WriteAsString]
            public enum GameModeSetting
            {
                /// <summary>
                /// The only member, so GameMode can hold no other value.
                /// </summary>
                GameModeSurvival
            }

            /// <summary>
            /// Numbers run Walk 0, Jog 1, Run 2, Sprint 3, Nightmare 4.
            /// </summary>
            public enum ZombiesRunSetting
            {
                Walk,
                Jog,
                Run,
                Sprint,
                Nightmare
            }


            /// <summary>
            /// EnumDisplayName gives FriendsOnly the label "Friends Only". The other two members
            /// have no display name attribute.
            /// </summary>
            public enum ServerVisibilityModes
            {
                Unlisted,
                [EnumDisplayName("Friends Only")]
                FriendsOnly,
                Public
            }

            public enum PlayerKillingModeSetting
            {
                NoKilling,
                AlliesOnly,
                StrangersOnly,
                Everyone
            }

            /// <summary>
            /// Shares its first four names and their numbers (0 to 3) with DropOnDeathSetting. Only
            /// DropOnDeathSetting has DeleteAll.
            /// </summary>
            public enum DropOnQuitSetting
            {
                Nothing,
                Everything,
                [EnumDisplayName("Toolbelt Only")]
                ToolbeltOnly,
                [EnumDisplayName("Backpack Only")]
                BackpackOnly
            }
            /// <summary>
            /// Normal is 0 and Feral is 1, the values that EnemyDifficulty's description quotes.
            /// </summary>
            public enum EnemyDifficultySetting
            {
                /// <summary>
                /// Default
                /// </summary>
                Normal,
                /// <summary>
                /// Harder
                /// </summary>
                Feral
            }
           

            /// <summary>
            /// Six levels numbered 0 (Easiest) to 5 (Hardest).
            /// </summary>
            public enum GameDifficultySetting
            {
                Easiest,
                Easier,
                Normal,
                Hard,
                Harder,
                Hardest
            }

            /// <summary>
            /// Its names are the game world choices through WorldTypesSelectionSource, so renaming
            /// a member changes the string stored in GameWorld.
            /// </summary>
            [WriteAsString]
            public enum GameWorlds
            {
                Navezgane,
                RWG
            }


            /// <summary>
            /// Has no explicit values, so the first member, NorthAmericaEast, is the value of an
            /// unset Region.
            /// </summary>
            [WriteAsString]
            public enum ServerRegion
            {
                NorthAmericaEast,
                NorthAmericaWest,
                CentralAmerica,
                SouthAmerica,
                Europe,
                Russia,
                Asia,
                MiddleEast,
                Africa,
                Oceania
            }

            /// <summary>
            /// The explicit values match what declaration order would give anyway, so the three
            /// members are 0, 1 and 2.
            /// </summary>
            public enum LandDecay
            {
                Linear,
                Exponential = 1,
                FullProtection = 2
            }

            public enum ZombieFeralSenseSetting
            {
                Off,
                Day,
                Night,
                All,
            }

            /// <summary>
            /// Every value is explicit, 0 to 4, so reordering the members keeps their numbers.
            /// </summary>
            public enum DropOnDeathSetting
            {
                Nothing = 0,
                Everything = 1,
                [EnumDisplayName("Toolbelt Only")]
                ToolbeltOnly = 2,
                [EnumDisplayName("Backpack Only")]
                BackpackOnly = 3,
                [EnumDisplayName("Delete All")]
                DeleteAll = 4,
            }
        }


    }
}
