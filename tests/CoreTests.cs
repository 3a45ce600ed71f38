/*
 * Checks the plugin core through the HostTest harness. PatchGroup must undo a group whose patch
 * fails and leave the other groups in place. The version handshake admits only peers on the same
 * version and pushes synced config to them, resending only when a value changes. A client takes
 * the server's version answer and synced values, and reverts them on disconnect. Sent pulls the
 * packages recorded on a peer's RPC, and Values turns a sync package into text that the tests can
 * search.
 */
using System.Collections.Generic;
using HarmonyLib;
using PeldeBex.Core;
using Xunit;

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>Patch groups, the version handshake and the config sync.</summary>
    public class CoreTests : HostTest
    {
        /// <summary>
        /// Appends a marker to the hover text so the "good" group owns a real patch on
        /// GetHoverText.
        /// </summary>
        [HarmonyPatch(typeof(Player), "GetHoverText")]
        private static class HoverProbe
        {
            private static void Postfix(ref string __result) { __result += "!"; }
        }

        /// <summary>Harmony unpatches by patch method, so each group needs its own.</summary>
        [HarmonyPatch(typeof(Player), "GetHoverText")]
        private static class HoverProbe2
        {
            private static void Postfix(ref string __result) { __result += "?"; }
        }

        /// <summary>
        /// Points at a target the test relies on being absent from Player, so any group holding
        /// this class fails to apply.
        /// </summary>
        [HarmonyPatch(typeof(Player), "NoSuchMethod")]
        private static class MissingTarget
        {
            private static void Postfix() { }
        }

        private static List<ZPackage> Sent(ZNetPeer peer, string method)
        {
            // Filters the calls recorded on the peer's RPC by method name and casts each call's
            // first parameter to the package it carried.
            return peer.m_rpc.m_sent.FindAll(c => c.Method == method).ConvertAll(c => (ZPackage)c.Parameters[0]);
        }

        [Fact]
        public void AFailedGroupIsUndoneAndLeavesTheOthersApplied()
        {
            PatchGroup good = PatchGroup.Apply(Plugin.Mod, "good", new[] { typeof(HoverProbe) });
            // HoverProbe2 is a valid patch in the same group as MissingTarget, so the owner checks
            // below show that the group's working patch is taken off again as well.
            PatchGroup bad = PatchGroup.Apply(Plugin.Mod, "bad", new[] { typeof(HoverProbe2), typeof(MissingTarget) });
            Assert.True(good.Applied);
            Assert.False(bad.Applied);
            var owners = Harmony.GetPatchInfo(typeof(Player).GetMethod("GetHoverText")).Owners;
            Assert.Contains(Plugin.Mod.HarmonyId("good"), owners);
            Assert.DoesNotContain(Plugin.Mod.HarmonyId("bad"), owners);
            Assert.Contains("Could not patch bad", Out.ToString());
        }

        [Fact]
        public void ASameVersionClientIsAcceptedAndKeptInSync()
        {
            ZNetPeer bob = Client("Bob", "1.0.0");
            Assert.Contains(bob, ZNet.instance.GetPeers());
            // The first handshake sent back to Bob is read as the mod id, then the version, in
            // that order.
            ZPackage answer = Sent(bob, Handshake)[0];
            Assert.Equal(Plugin.Mod.Id, answer.ReadString());
            Assert.Equal("1.0.0", answer.ReadString());
            Assert.Contains("GrowthPerDeath\n0.2", Values(Sent(bob, Plugin.Synced.RpcName)[0]));

            Host.Run("wait 2");
            Assert.Single(Sent(bob, Plugin.Synced.RpcName)); // nothing changed, nothing sent
            // Changing a local value must produce a second sync package on the next wait, and that
            // package must carry the new value.
            SetLocal(Plugin.Cfg.GrowthPerDeath, 0.7f);
            Host.Run("wait 2");
            Assert.Contains("GrowthPerDeath\n0.7", Values(Sent(bob, Plugin.Synced.RpcName)[1]));
        }

        /// <summary>
        /// A sync package is a count followed by that many string triples. The client test fills
        /// them as section, key and value, so "Head", "GrowthPerDeath", "0.2" becomes
        /// "Head\nGrowthPerDeath\n0.2".
        /// </summary>
        private static string Values(ZPackage pkg)
        {
            var text = new List<string>();
            // n is read once in the initializer, so the loop reads exactly the announced number of
            // triples.
            for (int n = pkg.ReadInt(), i = 0; i < n; i++) text.Add(pkg.ReadString() + "\n" + pkg.ReadString() + "\n" + pkg.ReadString());
            return string.Join("\n", text);
        }

        /// <summary>
        /// A peer that sends no version and one on a different version must both be dropped with
        /// ErrorVersion and receive no config.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("0.9.0")]
        public void APeerWithoutTheSameVersionIsRefused(string version)
        {
            ZNetPeer eve = Client("Eve", version);
            Assert.DoesNotContain(eve, ZNet.instance.GetPeers());
            Assert.Contains(eve.m_rpc.m_sent, c => c.Method == "Error" && (int)c.Parameters[0] == (int)ZNet.ConnectionStatus.ErrorVersion);
            Assert.Empty(Sent(eve, Plugin.Synced.RpcName));
            Assert.Contains("Refused Eve: it runs PeldeBex Big Heads " + (version ?? "(none"), Out.ToString());
        }

        [Fact]
        public void AClientRunsOnTheServersAnswerAndValuesUntilItDisconnects()
        {
            ZNetPeer server = JoinServer();
            Assert.Equal(Handshake, server.m_rpc.m_sent[0].Method);

            // An answer of 2.0.0 must leave the feature off. Only the matching 1.0.0 answer,
            // followed by the values, turns it on.
            server.m_rpc.Receive(Handshake, Pkg(Plugin.Mod.Id, "2.0.0"));
            Assert.False(BigHeadsControl.FeatureOn);
            server.m_rpc.Receive(Handshake, Pkg(Plugin.Mod.Id, "1.0.0"));
            // Three entries are sent: a valid growth, a MaxScale of 9 outside its range, and an
            // unknown key. The bad ones are ignored without blocking the good one.
            server.m_rpc.Receive(Plugin.Synced.RpcName, Pkg(3, "Head", "GrowthPerDeath", "0.5", "Head", "MaxScale", "9", "Head", "Nope", "1"));
            Assert.True(BigHeadsControl.FeatureOn);
            Assert.Equal(0.5f, Plugin.Cfg.GrowthPerDeath.Value);
            Assert.Equal(3f, Plugin.Cfg.MaxScale.Value); // out of range: skipped

            // Disconnecting ends the session and puts the synced growth back to the local 0.2.
            ZNet.instance.Disconnect(server);
            Assert.False(VersionHandshake.SessionActive);
            Assert.Equal(0.2f, Plugin.Cfg.GrowthPerDeath.Value);
        }
    }
}
