// Stand-in for the game's networking and shared world state (ZNet, ZRpc, ZRoutedRpc, ZDO,
// ZPackage), which only the game's own assembly holds. Networking is in-process with no sockets:
// a peer's ZRpc records what this machine sends to that peer, and the host delivers what the peer
// sends with Receive; ZRoutedRpc likewise takes calls from other machines through HandleRoutedRPC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Deterministic string hashes, the same in every process.</summary>
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261u;
        foreach (char c in str)
        {
            hash ^= c;
            hash *= 16777619u;
        }
        return unchecked((int)hash);
    }
}

/// <summary>A message body, written and read through bytes.</summary>
public sealed class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }

    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(byte data) { m_writer.Write(data); }
    public void Write(int data) { m_writer.Write(data); }
    public void Write(long data) { m_writer.Write(data); }
    public void Write(string data) { m_writer.Write(data); }
    public byte ReadByte() { return m_reader.ReadByte(); }
    public int ReadInt() { return m_reader.ReadInt32(); }
    public long ReadLong() { return m_reader.ReadInt64(); }
    public string ReadString() { return m_reader.ReadString(); }
    public byte[] GetArray() { return m_stream.ToArray(); }
}

/// <summary>Names the other end of a connection.</summary>
public interface ISocket
{
    string GetHostName();
}

/// <summary>An in-process connection end: only a name, nothing goes over a wire.</summary>
public sealed class LoopbackSocket : ISocket
{
    private readonly string m_hostName;
    public LoopbackSocket(string hostName) { m_hostName = hostName; }
    public string GetHostName() { return m_hostName; }
}

/// <summary>Calls between this machine and one peer.</summary>
public sealed class ZRpc
{
    /// <summary>One call this machine sent to the peer.</summary>
    public sealed class Call
    {
        public string Method;
        public object[] Parameters;
    }

    private readonly Dictionary<string, Action<ZRpc, object[]>> m_functions = new Dictionary<string, Action<ZRpc, object[]>>();
    /// <summary>What this machine sent to the peer, oldest first.</summary>
    public readonly List<Call> m_sent = new List<Call>();

    public void Register<T>(string name, Action<ZRpc, T> f)
    {
        m_functions[name] = (rpc, parameters) => f(rpc, (T)parameters[0]);
    }

    public void Invoke(string method, params object[] parameters)
    {
        m_sent.Add(new Call { Method = method, Parameters = Copy(parameters) });
    }

    /// <summary>The peer's call arrives: runs the handler registered under that name, if any.</summary>
    public void Receive(string method, params object[] parameters)
    {
        Action<ZRpc, object[]> f;
        if (m_functions.TryGetValue(method, out f)) f(this, Copy(parameters));
    }

    /// <summary>Packages go through bytes, so the reader starts at the beginning as on the wire.</summary>
    internal static object[] Copy(object[] parameters)
    {
        var copy = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            var pkg = parameters[i] as ZPackage;
            copy[i] = pkg != null ? new ZPackage(pkg.GetArray()) : parameters[i];
        }
        return copy;
    }
}

/// <summary>Another machine connected to this one.</summary>
public sealed class ZNetPeer
{
    public readonly ISocket m_socket;
    public readonly ZRpc m_rpc;
    public long m_uid;
    public string m_playerName = "";
    public ZDOID m_characterID = ZDOID.None;

    public ZNetPeer(ISocket socket)
    {
        m_socket = socket;
        m_rpc = new ZRpc();
    }
}

/// <summary>The connection manager: this machine's peers and whether it is the server.</summary>
public sealed class ZNet : MonoBehaviour
{
    public enum ConnectionStatus
    {
        None = 0,
        Connecting = 1,
        Connected = 2,
        ErrorVersion = 3,
        ErrorDisconnected = 4,
    }

    public struct PlayerInfo
    {
        public string m_name;
        public ZDOID m_characterID;
    }

    public static ZNet instance;
    private static bool m_isServer = true;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private readonly List<PlayerInfo> m_players = new List<PlayerInfo>();

    /// <summary>Set before the world starts: host a world (single player or a server), or join one.</summary>
    public static void SetServer(bool server) { m_isServer = server; }

    private void Awake()
    {
        instance = this;
        new ZDOMan();
        new ZRoutedRpc(m_isServer).SetUID(ZDOMan.GetSessionID());
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
        ZRoutedRpc.instance = null;
        ZDOMan.instance = null;
    }

    public bool IsServer() { return m_isServer; }
    public List<ZNetPeer> GetPeers() { return m_peers; }
    public List<PlayerInfo> GetPlayerList() { return m_players; }

    public ZNetPeer GetPeer(long uid)
    {
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_uid == uid) return peer;
        }
        return null;
    }

    public ZNetPeer GetPeer(ZRpc rpc)
    {
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_rpc == rpc) return peer;
        }
        return null;
    }

    /// <summary>A connection is made, to a client on a server, or to the server on a client.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        m_peers.Add(peer);
        peer.m_rpc.Register<ZPackage>("PeerInfo", RPC_PeerInfo);
        peer.m_rpc.Register<int>("Error", RPC_Error);
    }

    /// <summary>The peer says who it is: a client's uid and player name. The server accepts it here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = GetPeer(rpc);
        if (peer == null) return;
        peer.m_uid = pkg.ReadLong();
        peer.m_playerName = pkg.ReadString();
        if (m_isServer) m_players.Add(new PlayerInfo { m_name = peer.m_playerName, m_characterID = peer.m_characterID });
    }

    /// <summary>The server refused this client.</summary>
    private void RPC_Error(ZRpc rpc, int error)
    {
        ZNetPeer peer = GetPeer(rpc);
        if (peer != null) Disconnect(peer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Disconnect(ZNetPeer peer)
    {
        m_peers.Remove(peer);
        m_players.RemoveAll(p => p.m_name == peer.m_playerName && p.m_characterID == peer.m_characterID);
    }

    /// <summary>Leaves the world: every connection is closed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        foreach (ZNetPeer peer in new List<ZNetPeer>(m_peers)) Disconnect(peer);
    }
}

/// <summary>Calls addressed to a machine by its uid, or to everybody.</summary>
public sealed class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    public long m_id;
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    public ZRoutedRpc(bool server) { instance = this; }

    public void SetUID(long uid) { m_id = uid; }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name] = (sender, parameters) => f(sender, (T)parameters[0]);
    }

    /// <summary>A call to everybody also runs on this machine, as in the game.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (targetPeerID == Everybody || targetPeerID == m_id) HandleRoutedRPC(m_id, methodName, parameters);
    }

    /// <summary>A routed call from a sender arrives on this machine.</summary>
    public void HandleRoutedRPC(long senderPeerID, string methodName, params object[] parameters)
    {
        Action<long, object[]> f;
        if (m_functions.TryGetValue(methodName, out f)) f(senderPeerID, ZRpc.Copy(parameters));
    }
}

/// <summary>The id of a shared object: the uid of the machine that made it and a number.</summary>
public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID { get; private set; }
    public uint ID { get; private set; }

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() { return UserID == 0L && ID == 0u; }
    public bool Equals(ZDOID other) { return UserID == other.UserID && ID == other.ID; }
    public override bool Equals(object other) { return other is ZDOID && Equals((ZDOID)other); }
    public override int GetHashCode() { return UserID.GetHashCode() ^ ID.GetHashCode(); }
    public static bool operator ==(ZDOID a, ZDOID b) { return a.Equals(b); }
    public static bool operator !=(ZDOID a, ZDOID b) { return !a.Equals(b); }
}

/// <summary>The hashes of the game's own ZDO names.</summary>
public static class ZDOVars
{
    public static readonly int s_playerName = "playerName".GetStableHashCode();
    public static readonly int s_playerID = "playerID".GetStableHashCode();
}

/// <summary>
/// A shared object's values, which every machine sees. A value set by name is stored under the
/// name's stable hash, so the string and hash forms read the same value.
/// </summary>
public sealed class ZDO
{
    public ZDOID m_uid;
    private long m_owner;
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();

    public void SetOwner(long uid) { m_owner = uid; }
    public bool IsOwner() { return m_owner == ZDOMan.GetSessionID(); }

    public void Set(string name, float value) { Set(name.GetStableHashCode(), value); }
    public void Set(int hash, float value) { m_floats[hash] = value; }
    public void Set(string name, int value) { Set(name.GetStableHashCode(), value); }
    public void Set(int hash, int value) { m_ints[hash] = value; }
    public void Set(int hash, long value) { m_longs[hash] = value; }
    public void Set(string name, string value) { Set(name.GetStableHashCode(), value); }
    public void Set(int hash, string value) { m_strings[hash] = value; }

    public float GetFloat(string name, float defaultValue = 0f) { return GetFloat(name.GetStableHashCode(), defaultValue); }
    public float GetFloat(int hash, float defaultValue = 0f) { return Get(m_floats, hash, defaultValue); }
    public int GetInt(string name, int defaultValue = 0) { return GetInt(name.GetStableHashCode(), defaultValue); }
    public int GetInt(int hash, int defaultValue = 0) { return Get(m_ints, hash, defaultValue); }
    public long GetLong(int hash, long defaultValue = 0L) { return Get(m_longs, hash, defaultValue); }
    public string GetString(string name, string defaultValue = "") { return GetString(name.GetStableHashCode(), defaultValue); }
    public string GetString(int hash, string defaultValue = "") { return Get(m_strings, hash, defaultValue); }

    private static T Get<T>(Dictionary<int, T> values, int hash, T defaultValue)
    {
        T value;
        return values.TryGetValue(hash, out value) ? value : defaultValue;
    }
}

/// <summary>This machine's shared objects, and the session id that marks what it owns.</summary>
public sealed class ZDOMan
{
    public static ZDOMan instance;
    private static long s_sessionID;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1u;

    public ZDOMan()
    {
        instance = this;
        s_sessionID = new System.Random().NextInt64(1L, long.MaxValue);
    }

    public static long GetSessionID() { return s_sessionID; }

    /// <summary>A new object, owned by this machine.</summary>
    public ZDO CreateNewZDO()
    {
        var zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++) };
        zdo.SetOwner(s_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        ZDO zdo;
        return m_objectsByID.TryGetValue(id, out zdo) ? zdo : null;
    }
}

/// <summary>Ties a game object to its shared ZDO.</summary>
public sealed class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    public bool IsValid() { return m_zdo != null; }
    public bool IsOwner() { return m_zdo != null && m_zdo.IsOwner(); }
    public ZDO GetZDO() { return m_zdo; }
}
