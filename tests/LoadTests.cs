/*
 * Boots the plugin fresh in each test with a chosen batch mode and optional config text. Each test
 * then checks the load message, which patch groups were applied and what the config file holds.
 * Patched counts a method as patched only while some owner still holds a patch on it.
 */
using System.IO;
using HarmonyLib;
using Xunit;

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>Loading with each kind of config and machine.</summary>
    public class LoadTests
    {
        /// <summary>
        /// Lets each test choose headless mode and the config file text before loading, and exposes
        /// the captured output and the config file text.
        /// </summary>
        private sealed class Booted : HostTest
        {
            public Booted(bool batchMode, string cfg) : base(batchMode, cfg) { }
            public string Output { get { return Out.ToString(); } }
            public string Cfg { get { return File.ReadAllText(Host.Plugin.Config.ConfigFilePath); } }
        }

        /// <summary>Unpatching leaves a method listed, with no owners.</summary>
        private static bool Patched(System.Reflection.MethodBase method)
        {
            // GetPatchInfo gives null for a method never patched, so both null and no owners read
            // as not patched.
            HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
            return info != null && info.Owners.Count > 0;
        }

        [Fact]
        public void LoadBindsTheConfigAndAppliesEveryGroup()
        {
            using (var booted = new Booted(false, null))
            {
                Assert.Contains("PeldeBex Big Heads 1.0.0 loaded. Deaths grow heads, roasts on.", booted.Output);
                Assert.True(Plugin.Handshake.Applied && Plugin.Network.Applied && Plugin.Death.Applied && Plugin.Hover.Applied && Plugin.Command.Applied);
                Assert.True(booted.Cfg.Contains("[General]") && booted.Cfg.Contains("[Head]") && booted.Cfg.Contains("[Roast]"));
            }
        }

        [Fact]
        public void AValueEditedInTheFileIsRead()
        {
            using (var booted = new Booted(false, "[Head]\nGrowthPerDeath = 0.5\nMaxScale = 99\n"))
            {
                Assert.Equal(0.5f, Plugin.Cfg.Growth);
                // MaxScale 99 is clamped to 6, while GrowthPerDeath 0.5 lies inside its range and
                // is read as written.
                Assert.Equal(6f, Plugin.Cfg.Max); // kept inside its range
            }
        }

        [Fact]
        public void DisabledPatchesNothing()
        {
            using (var booted = new Booted(false, "[General]\nEnabled = false\n"))
            {
                Assert.Contains("Disabled in config. No patches, no RPCs.", booted.Output);
                // No method in the process may still have a patch owner.
                Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), Patched);
            }
        }

        [Fact]
        public void BatchModeRunsOnlyTheHandshake()
        {
            using (var booted = new Booted(true, null))
            {
                Assert.Contains("loaded (headless: handshake and config sync only).", booted.Output);
                // Headless mode keeps the connection handshake patched but leaves the hover patch
                // off.
                Assert.True(Patched(typeof(ZNet).GetMethod("OnNewConnection")));
                Assert.False(Patched(typeof(Player).GetMethod("GetHoverText")));
            }
        }
    }
}
