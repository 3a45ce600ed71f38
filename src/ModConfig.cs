/*
 * Binds the mod's settings: three local entries straight on the BepInEx ConfigFile, and six shared
 * entries through SyncedConfig, each shared float limited by an AcceptableValueRange built from
 * HeadMath constants. Other code reads the floats through the four getters at the bottom, which
 * pass each raw value through a HeadMath clamp function.
 */
using BepInEx.Configuration;
using PeldeBex.Core;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Config binding. The synced entries in [Head] and [Roast] are shared, so every accepted client
    /// runs with the same numbers. [General] and ShowMine are local.
    /// </summary>
    internal sealed class ModConfig
    {
        public ConfigEntry<bool> Enabled;
        public ConfigEntry<bool> DebugLogging;
        public ConfigEntry<bool> ShowMine;

        public SyncedEntry<bool> HeadEnabled;
        public SyncedEntry<float> GrowthPerDeath;
        public SyncedEntry<float> MaxScale;
        public SyncedEntry<float> ShrinkPerMinute;
        public SyncedEntry<float> BossKillRelief;
        public SyncedEntry<bool> RoastEnabled;

        public ModConfig(ConfigFile file, SyncedConfig synced)
        {
            // Plugin.Start reads this once and returns before any patching when it is false, which
            // is why a change needs a restart.
            Enabled = file.Bind("General", "Enabled", true, "Master switch. When false the mod applies no patches and registers no RPCs. Needs a restart. A server with the mod on refuses clients that have it off.");
            DebugLogging = file.Bind("General", "DebugLogging", false, "Write detailed lines to the BepInEx log.");
            // Bound on the local file although its section is [Head], so it sits beside the synced
            // head entries yet stays per machine.
            ShowMine = file.Bind("Head", "ShowMine", true, "Show your own head scaled. Set to false if a giant head blocks your view. Everyone else still sees it, and you still see theirs. Local: not synced.");

            // Same key as General.Enabled but a different section and a synced binding, so the two
            // are separate settings.
            HeadEnabled = synced.Bind("Head", "Enabled", true, "Deaths grow heads. When false every head is normal size.");
            GrowthPerDeath = synced.Bind("Head", "GrowthPerDeath", HeadMath.DefaultGrowthPerDeath, "How much the head scale goes up with each death. 0.2 is 20 percent.",
                new AcceptableValueRange<float>(0f, HeadMath.MaxGrowthPerDeath));
            // The range starts at HeadMath.NormalScale, so a cap smaller than a normal head is
            // outside the accepted values.
            MaxScale = synced.Bind("Head", "MaxScale", HeadMath.DefaultMaxScale, "The biggest a head can get. 3 is 300 percent.",
                new AcceptableValueRange<float>(HeadMath.NormalScale, HeadMath.HardMaxScale));
            ShrinkPerMinute = synced.Bind("Head", "ShrinkPerMinute", HeadMath.DefaultShrinkPerMinute, "How much the head scale goes down for each minute you stay alive, never below normal size.",
                new AcceptableValueRange<float>(0f, HeadMath.MaxShrinkPerMinute));
            BossKillRelief = synced.Bind("Head", "BossKillRelief", HeadMath.DefaultBossKillRelief, "How much the head scale goes down for each boss killed in a group you were part of.",
                new AcceptableValueRange<float>(0f, HeadMath.MaxBossKillRelief));
            RoastEnabled = synced.Bind("Roast", "Enabled", true, "Show a roast on everyone's screen when a player dies. Needs Head.Enabled.");
        }

        /// <summary>
        /// Code that needs the numbers reads these getters rather than the entries' Value, so
        /// growth, cap, drain and relief used in play pass through HeadMath's clamps.
        /// </summary>
        public float Growth { get { return HeadMath.ClampGrowth(GrowthPerDeath.Value); } }
        public float Max { get { return HeadMath.ClampMax(MaxScale.Value); } }
        public float Shrink { get { return HeadMath.ClampShrink(ShrinkPerMinute.Value); } }
        public float Relief { get { return HeadMath.ClampRelief(BossKillRelief.Value); } }
    }
}
