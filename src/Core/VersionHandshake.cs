using System;
using System.Collections.Generic;
using HarmonyLib;

namespace PeldeBex.Core
{
    /// <summary>
    /// Server and clients must run the same mod version. A client sends its mod id and version when
    /// it connects; the server refuses a peer that sent none or another version, and answers the
    /// rest with its own version and the synced config. A client turns the session on only after
    /// that answer.
    /// </summary>
    internal static class VersionHandshake
    {
        private static ModInfo _mod;
        private static SyncedConfig _synced;
        private static string _rpcName;
        /// <summary>The version each peer sent, by its connection. A peer missing here sent none.</summary>
        private static readonly Dictionary<ZRpc, string> PeerVersions = new Dictionary<ZRpc, string>();
        private static bool _serverAnswered;

        public static readonly Type[] PatchClasses =
        {
            typeof(NewConnectionPatch), typeof(PeerInfoPatch), typeof(DisconnectPatch), typeof(ShutdownPatch)
        };

        public static void Init(ModInfo mod, SyncedConfig synced)
        {
            _mod = mod;
            _synced = synced;
            _rpcName = mod.RpcName("Handshake");
        }

        /// <summary>
        /// True on a server, a single-player world included. On a client only once the server
        /// answered with the same version, and until the connection ends.
        /// </summary>
        public static bool SessionActive
        {
            get { return ZNet.instance != null && (ZNet.instance.IsServer() || _serverAnswered); }
        }

        private static ZPackage VersionPackage()
        {
            var pkg = new ZPackage();
            pkg.Write(_mod.Id);
            pkg.Write(_mod.Version);
            return pkg;
        }

        /// <summary>A peer's id and version. On a client this is the server's answer.</summary>
        private static void RPC_Handshake(ZRpc rpc, ZPackage pkg)
        {
            string id = pkg.ReadString(), version = pkg.ReadString();
            // Another mod's id counts as no version at all.
            string theirs = id == _mod.Id ? version : null;
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                if (theirs != null) PeerVersions[rpc] = theirs;
                return;
            }
            _serverAnswered = theirs == _mod.Version;
            if (_serverAnswered) Log.Info("The server runs " + _mod.Name + " " + theirs + ". Big heads are on.");
            else Log.Warning("The server runs " + _mod.Name + " " + (theirs ?? "(none)") + ", this machine " + _mod.Version + ". Big heads stay off.");
        }

        [HarmonyPatch(typeof(ZNet), "OnNewConnection")]
        private static class NewConnectionPatch
        {
            private static void Postfix(ZNet __instance, ZNetPeer peer)
            {
                peer.m_rpc.Register<ZPackage>(_rpcName, RPC_Handshake);
                if (__instance.IsServer()) return;
                peer.m_rpc.Register<ZPackage>(_synced.RpcName, (rpc, pkg) => _synced.Receive(pkg));
                peer.m_rpc.Invoke(_rpcName, VersionPackage());
            }
        }

        /// <summary>The server accepts a peer in RPC_PeerInfo; a peer without the same version is refused before that.</summary>
        [HarmonyPatch(typeof(ZNet), "RPC_PeerInfo")]
        private static class PeerInfoPatch
        {
            private static bool Prefix(ZNet __instance, ZRpc rpc)
            {
                if (!__instance.IsServer()) return true;
                string theirs;
                PeerVersions.TryGetValue(rpc, out theirs);
                if (theirs != _mod.Version)
                {
                    ZNetPeer peer = __instance.GetPeer(rpc);
                    string host = peer != null && peer.m_socket != null ? peer.m_socket.GetHostName() : "a peer";
                    Log.Warning("Refused " + host + ": it runs " + _mod.Name + " " + (theirs ?? "(none, or turned off)") + ", the server " + _mod.Version + ".");
                    rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
                    if (peer != null) __instance.Disconnect(peer);
                    return false;
                }
                rpc.Invoke(_rpcName, VersionPackage());
                _synced.AddClient(rpc);
                return true;
            }
        }

        [HarmonyPatch(typeof(ZNet), "Disconnect")]
        private static class DisconnectPatch
        {
            private static void Postfix(ZNet __instance, ZNetPeer peer)
            {
                if (__instance.IsServer())
                {
                    PeerVersions.Remove(peer.m_rpc);
                    _synced.RemoveClient(peer.m_rpc);
                    return;
                }
                // A client's only peer is the server, so its session ends here.
                _serverAnswered = false;
                _synced.ForgetRemote();
            }
        }

        [HarmonyPatch(typeof(ZNet), "Shutdown")]
        private static class ShutdownPatch
        {
            private static void Postfix()
            {
                PeerVersions.Clear();
                _serverAnswered = false;
                _synced.Reset();
            }
        }
    }
}
