using System;
using System.IO;
using HarmonyLib;
using PeldeBex.BigHeads.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>
    /// Boots the plug-in through the example's host, with its own config folder, and captures
    /// what the host prints. Patches are removed afterwards, because each boot applies them anew.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly Host Host;
        protected readonly StringWriter Out = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bigheads-" + Guid.NewGuid().ToString("N"));

        protected HostTest() : this(false, null) { }

        protected HostTest(bool batchMode, string cfg)
        {
            Directory.CreateDirectory(_dir);
            if (cfg != null) File.WriteAllText(Path.Combine(_dir, "com.garletor.peldebex.bigheads.cfg"), cfg);
            Console.SetOut(Out);
            Host = new Host(_dir, batchMode, "Ragnar");
            Host.Start();
        }

        public void Dispose()
        {
            Host.Stop();
            new Harmony("tests").UnpatchAll();
            Console.SetOut(_console);
            Directory.Delete(_dir, true);
        }

        protected static Player Local { get { return Player.m_localPlayer; } }

        protected static string Handshake { get { return Plugin.Mod.RpcName("Handshake"); } }

        protected static ZPackage Pkg(params object[] values)
        {
            var pkg = new ZPackage();
            foreach (object value in values)
            {
                if (value is int) pkg.Write((int)value);
                else if (value is byte) pkg.Write((byte)value);
                else pkg.Write((string)value);
            }
            return pkg;
        }

        /// <summary>A client that sends the given version (none when null), then its peer info.</summary>
        protected ZNetPeer Client(string name, string version)
        {
            ZNetPeer peer = Host.Connect(name);
            if (version != null) peer.m_rpc.Receive(Handshake, Pkg(Plugin.Mod.Id, version));
            Host.SendPeerInfo(peer, name);
            return peer;
        }

        /// <summary>This machine leaves its world and joins a server's instead; returns the server's peer.</summary>
        protected ZNetPeer JoinServer()
        {
            Host.Run("logout");
            ZNet.SetServer(false);
            Host.Run("login");
            return Host.Connect("server");
        }

        internal static void SetLocal(Core.SyncedEntryBase entry, object value) { entry.Local.BoxedValue = value; }
    }
}
