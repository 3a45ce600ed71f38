using System;
using System.Globalization;
using BepInEx;
using UnityEngine;

namespace PeldeBex.BigHeads.Example
{
    /// <summary>
    /// Does the host's part and no more: BepInEx loading the plug-in, Unity calling its messages
    /// frame by frame, and the game's events, one command line at a time. The tests boot the
    /// plug-in through this same class.
    /// </summary>
    public sealed class Host
    {
        public const string Usage = "Commands: die [KILLER [PREFAB]], respawn, wait SECONDS, boss NAME, join NAME, hover NAME, peer NAME, console TEXT, heads, logout, login, quit";
        private const float FrameSeconds = 0.1f;

        private readonly string _configDir;
        private readonly bool _batchMode;
        private readonly PlayerProfile _profile;
        private Terminal _console;

        /// <summary>The loaded plug-in, on the loader's game object.</summary>
        public Plugin Plugin { get; private set; }

        public Host(string configDir, bool batchMode, string playerName)
        {
            _configDir = configDir;
            _batchMode = batchMode;
            _profile = new PlayerProfile(playerName, playerName.GetStableHashCode());
        }

        /// <summary>As BepInEx and Unity start a plug-in: Awake on AddComponent, then Start; then the world is entered.</summary>
        public void Start()
        {
            Paths.ConfigPath = _configDir;
            Application.isBatchMode = _batchMode;
            ZNet.SetServer(true);
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Plugin.SendMessage("Start");
            if (!_batchMode)
            {
                new GameObject("MessageHud").AddComponent<MessageHud>();
                _console = new GameObject("Console").AddComponent<Terminal>();
            }
            Login();
        }

        /// <summary>Enters a world that this machine hosts, with the local player unless it is a dedicated server.</summary>
        public void Login()
        {
            new GameObject("ZNet").AddComponent<ZNet>();
            Game game = new GameObject("Game").AddComponent<Game>();
            game.SetPlayerProfile(_profile);
            game.SendMessage("Start");
            if (!_batchMode) game.SpawnPlayer(new Vector3(0f, 30f, 0f));
            Frame();
        }

        /// <summary>One frame: game time moves on, then Update and LateUpdate run.</summary>
        public void Frame()
        {
            Time.Advance(FrameSeconds);
            Plugin.SendMessage("Update");
            Plugin.SendMessage("LateUpdate");
        }

        /// <summary>Quitting: the world is left, and the plug-in is disabled and destroyed.</summary>
        public void Stop()
        {
            if (Game.instance != null) Game.instance.Logout();
            UnityEngine.Object.Destroy(Plugin.gameObject);
        }

        /// <summary>A peer connects to this machine; on a client that peer is the server.</summary>
        public ZNetPeer Connect(string name)
        {
            var peer = new ZNetPeer(new LoopbackSocket(name));
            ZNet.instance.OnNewConnection(peer);
            return peer;
        }

        /// <summary>The peer says who it is, which is where a server accepts it.</summary>
        public void SendPeerInfo(ZNetPeer peer, string name)
        {
            var pkg = new ZPackage();
            pkg.Write((long)name.GetStableHashCode());
            pkg.Write(name);
            peer.m_rpc.Receive("PeerInfo", pkg);
        }

        /// <summary>Runs one command. Returns false on quit.</summary>
        public bool Run(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            string arg = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            Player local = Player.m_localPlayer;
            switch (command)
            {
                case "": return true;
                case "quit": return false;
                case "die": if (local != null) local.Damage(Hit(arg, rest)); break;
                case "respawn": if (Game.instance != null) Game.instance.RequestRespawn(0f); break;
                case "wait":
                    float seconds;
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) seconds = 0f;
                    for (float t = 0f; t < seconds; t += FrameSeconds) Frame();
                    return true;
                case "boss": if (local != null) Boss(local, arg); break;
                case "join": if (ZDOMan.instance != null) Join(arg, local); break;
                case "hover":
                    Player target = Find(arg);
                    Console.WriteLine(target != null ? "[Hover] " + target.GetHoverText().Replace("\n", " | ") : "[Hover] nobody called " + arg);
                    return true;
                case "peer":
                    if (ZNet.instance == null) break;
                    ZNetPeer peer = Connect(arg);
                    SendPeerInfo(peer, arg);
                    Console.WriteLine("[Net] " + arg + (ZNet.instance.GetPeers().Contains(peer) ? " is connected" : " was disconnected"));
                    break;
                case "console": if (_console != null) _console.TryRunCommand(line.Trim().Substring(command.Length)); break;
                case "heads":
                    foreach (Player p in Player.GetAllPlayers())
                        Console.WriteLine("[Heads] " + p.GetPlayerName() + " " + p.m_head.localScale.x.ToString("0.00", CultureInfo.InvariantCulture));
                    return true;
                case "logout": if (Game.instance != null) Game.instance.Logout(); break;
                case "login": if (Game.instance == null) Login(); break;
                default: Console.WriteLine(Usage); return true;
            }
            Frame();
            return true;
        }

        /// <summary>
        /// What killed the local player: nothing named, a hit type with no attacker (Fall, Drowning...),
        /// a loaded player by name, or else a creature with that m_name (and prefab name).
        /// </summary>
        private static HitData Hit(string killer, string prefab)
        {
            var hit = new HitData();
            HitData.HitType type;
            if (killer.Length == 0) return hit;
            Player player = Find(killer);
            if (Enum.TryParse(killer, true, out type) && !char.IsDigit(killer[0])) hit.m_hitType = type;
            else if (player != null)
            {
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.SetAttacker(player);
            }
            else
            {
                string name = prefab.Length > 0 ? prefab : killer.TrimStart('$');
                var creature = new GameObject(name + "(Clone)").AddComponent<Character>();
                creature.m_name = killer;
                hit.m_hitType = HitData.HitType.EnemyHit;
                hit.SetAttacker(creature);
            }
            return hit;
        }

        /// <summary>A boss dies beside the local player, to the local player's hit.</summary>
        private static void Boss(Player local, string name)
        {
            string key = name.ToLowerInvariant();
            var boss = new GameObject(name + "(Clone)").AddComponent<Character>();
            boss.transform.position = local.transform.position;
            boss.m_name = "$enemy_" + key;
            boss.m_boss = true;
            boss.m_defeatSetGlobalKey = "defeated_" + key;
            var hit = new HitData { m_hitType = HitData.HitType.PlayerHit };
            hit.SetAttacker(local);
            boss.Damage(hit);
            UnityEngine.Object.Destroy(boss.gameObject);
        }

        /// <summary>Another machine's player comes into range: its body and its ZDO, owned by that machine.</summary>
        private static void Join(string name, Player local)
        {
            ZDO zdo = ZDOMan.instance.CreateNewZDO();
            zdo.SetOwner(name.GetStableHashCode());
            zdo.Set(ZDOVars.s_playerName, name);
            zdo.Set(ZDOVars.s_playerID, (long)name.GetStableHashCode());
            Vector3 near = local != null ? local.transform.position : new Vector3(0f, 30f, 0f);
            Player.CreateBody(zdo, new Vector3(near.x + 2f, near.y, near.z));
        }

        private static Player Find(string name)
        {
            foreach (Player p in Player.GetAllPlayers())
            {
                if (string.Equals(p.GetPlayerName(), name, StringComparison.OrdinalIgnoreCase)) return p;
            }
            return null;
        }
    }
}
