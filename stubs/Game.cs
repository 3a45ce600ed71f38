// Stand-in for the game itself (its characters, world session, HUD, localization and console),
// which only the game's own assembly holds. It keeps the members the plug-in calls or patches and
// the game's own actions the host needs: entering and leaving a world, a player spawning, dying
// and respawning, and a boss dying. Methods that a Harmony patch targets are not inlined.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>One hit: its kind, and who dealt it.</summary>
public sealed class HitData
{
    public enum HitType
    {
        Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke,
        EdgeOfWorld, Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult,
        CinderFire, AshlandsOcean, AshlandsLava, Incinerator, DrawBridge
    }

    public HitType m_hitType;
    private Character m_attacker;

    public void SetAttacker(Character attacker) { m_attacker = attacker; }
    public Character GetAttacker() { return m_attacker; }
}

/// <summary>What a character wears; the helmet attach point.</summary>
public sealed class VisEquipment : MonoBehaviour
{
    public Transform m_helmet;
}

/// <summary>Anything that lives and dies: creatures, bosses and players.</summary>
public class Character : MonoBehaviour
{
    public string m_name = "";
    public bool m_boss;
    public string m_defeatSetGlobalKey = "";
    public Transform m_head;
    public Transform m_eye;
    public Animator m_animator;
    public ZNetView m_nview;
    public HitData m_lastHit;
    private float m_health = 100f;

    protected virtual void Awake() { m_nview = gameObject.GetComponent<ZNetView>(); }

    public bool IsDead() { return m_health <= 0f; }

    /// <summary>A deadly hit: the character dies of it.</summary>
    public void Damage(HitData hit)
    {
        if (IsDead()) return;
        m_lastHit = hit;
        m_health = 0f;
        OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDeath() { }

    public virtual void Message(MessageHud.MessageType type, string msg) { }
}

public class Humanoid : Character
{
    public VisEquipment m_visEquipment;
}

public sealed class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    /// <summary>Every player loaded on this machine.</summary>
    public static List<Player> GetAllPlayers() { return s_players; }

    public long GetPlayerID() { return m_nview.GetZDO().GetLong(ZDOVars.s_playerID, 0L); }
    public string GetPlayerName() { return m_nview.GetZDO().GetString(ZDOVars.s_playerName, "..."); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() { return GetPlayerName(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDeath() { }

    public override void Message(MessageHud.MessageType type, string msg)
    {
        if (m_localPlayer == this && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    /// <summary>
    /// Stands in for the player prefab: a body whose head bone holds the helmet attach point, and
    /// whose eye point is not under the head.
    /// </summary>
    public static Player CreateBody(ZDO zdo, Vector3 position)
    {
        var root = new GameObject("Player(Clone)");
        root.transform.position = position;
        root.AddComponent<ZNetView>().m_zdo = zdo;
        Transform visual = new GameObject("Visual").transform;
        visual.parent = root.transform;
        Transform head = new GameObject("Head").transform;
        head.parent = visual;
        Transform helmet = new GameObject("Helmet_attach").transform;
        helmet.parent = head;
        Transform eye = new GameObject("EyePos").transform;
        eye.parent = root.transform;
        var animator = visual.gameObject.AddComponent<Animator>();
        animator.SetBone(HumanBodyBones.Head, head);
        var vis = root.AddComponent<VisEquipment>();
        vis.m_helmet = helmet;
        var player = root.AddComponent<Player>();
        player.m_head = head;
        player.m_eye = eye;
        player.m_animator = animator;
        player.m_visEquipment = vis;
        return player;
    }
}

/// <summary>A character's save: its name, id and custom data.</summary>
public sealed class PlayerProfile
{
    private readonly string m_playerName;
    private readonly long m_playerID;
    private readonly Dictionary<string, string> m_customData = new Dictionary<string, string>();

    public PlayerProfile(string playerName, long playerID)
    {
        m_playerName = playerName;
        m_playerID = playerID;
    }

    public string GetName() { return m_playerName; }
    public long GetPlayerID() { return m_playerID; }

    public void SavePlayerData(Player player) { Copy(player.m_customData, m_customData); }
    public void LoadPlayerData(Player player) { Copy(m_customData, player.m_customData); }

    private static void Copy(Dictionary<string, string> from, Dictionary<string, string> to)
    {
        to.Clear();
        foreach (KeyValuePair<string, string> pair in from) to[pair.Key] = pair.Value;
    }
}

/// <summary>The world session on this machine: spawning, respawning and leaving.</summary>
public sealed class Game : MonoBehaviour
{
    public static Game instance;
    private PlayerProfile m_playerProfile;

    private void Awake() { instance = this; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void SetPlayerProfile(PlayerProfile profile) { m_playerProfile = profile; }

    /// <summary>The local player's body appears, with the character's saved data.</summary>
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        ZDO zdo = ZDOMan.instance.CreateNewZDO();
        zdo.Set(ZDOVars.s_playerName, m_playerProfile.GetName());
        zdo.Set(ZDOVars.s_playerID, m_playerProfile.GetPlayerID());
        Player player = Player.CreateBody(zdo, spawnPoint);
        m_playerProfile.LoadPlayerData(player);
        Player.m_localPlayer = player;
        return player;
    }

    /// <summary>A new body for the same character, where the old one was.</summary>
    public void RequestRespawn(float delay)
    {
        Player old = Player.m_localPlayer;
        Vector3 point = old != null ? old.transform.position : new Vector3(0f, 0f, 0f);
        if (old != null)
        {
            SavePlayerProfile(false);
            Destroy(old.gameObject);
        }
        SpawnPlayer(point);
    }

    public void SavePlayerProfile(bool setLogoutPoint)
    {
        if (Player.m_localPlayer != null) m_playerProfile.SavePlayerData(Player.m_localPlayer);
    }

    /// <summary>Saves the character, closes the connections and unloads the world.</summary>
    public void Logout()
    {
        SavePlayerProfile(true);
        ZNet net = ZNet.instance;
        if (net != null) net.Shutdown();
        foreach (Player player in new List<Player>(Player.GetAllPlayers())) Destroy(player.gameObject);
        if (net != null) Destroy(net.gameObject);
        Destroy(gameObject);
    }
}

/// <summary>The on-screen messages; each one is printed as "[Center] text".</summary>
public sealed class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public static MessageHud instance;

    private void Awake() { instance = this; }

    public void ShowMessage(MessageType type, string text)
    {
        Console.WriteLine("[" + type + "] " + text);
    }
}

/// <summary>Turns $tokens into words. An unknown token comes back bracketed, as in the game.</summary>
public sealed class Localization
{
    private static readonly Dictionary<string, string> s_words = new Dictionary<string, string>
    {
        { "enemy_greyling", "Greyling" }, { "enemy_neck", "Neck" }, { "enemy_troll", "Troll" },
        { "enemy_boar", "Boar" }, { "enemy_eikthyr", "Eikthyr" }, { "enemy_skeleton", "Skeleton" },
    };

    public static Localization instance { get; } = new Localization();

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text[0] != '$') return text;
        string key = text.Substring(1);
        string word;
        return s_words.TryGetValue(key, out word) ? word : "[" + key + "]";
    }
}

/// <summary>The in-game console: its commands, and the lines it shows, printed as "[Console] text".</summary>
public class Terminal : MonoBehaviour
{
    public delegate object ConsoleEventFailable(ConsoleEventArgs args);

    public sealed class ConsoleEventArgs
    {
        public string[] Args;
        public string FullLine;
        public Terminal Context;

        public int Length { get { return Args.Length; } }
        public string this[int i] { get { return Args[i]; } }
    }

    public sealed class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        private readonly ConsoleEventFailable m_action;

        public ConsoleCommand(string command, string description, ConsoleEventFailable action)
        {
            Command = command;
            Description = description;
            m_action = action;
            commands[command.ToLowerInvariant()] = this;
        }

        public object RunAction(ConsoleEventArgs args) { return m_action(args); }
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
    private static bool m_terminalInitialized;

    protected virtual void Awake() { InitTerminal(); }

    /// <summary>Sets up the console's commands, once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
    }

    public void AddString(string text) { Console.WriteLine("[Console] " + text); }

    /// <summary>Runs a typed line. A command that answers with a string has that string shown.</summary>
    public void TryRunCommand(string text)
    {
        string[] words = text.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        ConsoleCommand command;
        if (words.Length == 0) return;
        if (!commands.TryGetValue(words[0].ToLowerInvariant(), out command))
        {
            AddString("Unknown command: " + words[0]);
            return;
        }
        object result = command.RunAction(new ConsoleEventArgs { Args = words, FullLine = text, Context = this });
        var error = result as string;
        if (error != null) AddString(error);
    }
}
