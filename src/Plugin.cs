/*
 * Starts the mod in steps and then drives it from Unity's frame hooks. Awake builds the mod
 * identity, the synced config, the local config and logging; Start checks the master switch,
 * patches the version handshake, and only on a machine with graphics sets up BigHeadsControl and
 * the four feature patch groups. Active is set only when Start reaches one of its two success
 * points, and every frame hook checks it, so a disabled or failed start leaves the mod idle.
 */
using BepInEx;
using PeldeBex.BigHeads.Patches;
using PeldeBex.Core;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// The same id, name and version strings are passed again to ModInfo in Awake.
    /// </summary>
    [BepInPlugin("com.garletor.peldebex.bigheads", "PeldeBex Big Heads", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        internal static ModInfo Mod;
        internal static ModConfig Cfg;
        internal static SyncedConfig Synced;

        internal static PatchGroup Handshake;
        internal static PatchGroup Network;
        internal static PatchGroup Death;
        internal static PatchGroup Hover;
        internal static PatchGroup Command;

        /// <summary>True once the mod has finished starting up.</summary>
        internal static bool Active { get; private set; }

        private bool _headless;

        private void Awake()
        {
            Mod = new ModInfo("com.garletor.peldebex.bigheads", "PeldeBex Big Heads", "1.0.0");
            Synced = new SyncedConfig(Mod, Config);
            // Synced is built first because ModConfig binds its shared entries through it.
            Cfg = new ModConfig(Config, Synced);
            // The debug switch is handed over as a delegate, so the current value can be read
            // later instead of the value at startup.
            Log.Init(Logger, () => Cfg.DebugLogging.Value);
        }

        private void Start()
        {
            // Returning here leaves Active false, so every frame hook below does nothing.
            if (!Cfg.Enabled.Value)
            {
                Log.Info("Disabled in config. No patches, no RPCs.");
                return;
            }

            // The handshake is the one feature that runs on a dedicated server too.
            VersionHandshake.Init(Mod, Synced);
            Handshake = PatchGroup.Apply(Mod, "Handshake", VersionHandshake.PatchClasses);
            // A failed handshake patch also returns before Active is set, so none of the feature
            // groups are applied.
            if (!Handshake.Applied)
            {
                Log.Error("The version handshake could not be patched. Big Heads stays off, because it is not safe without it.");
                return;
            }

            // A batch-mode process or one with a Null graphics device counts as headless; it keeps
            // the handshake and config sync and skips everything visual.
            _headless = UnityEngine.Application.isBatchMode
                || UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null;
            if (_headless)
            {
                Active = true;
                Log.Info(Mod.Name + " " + Mod.Version + " loaded (headless: handshake and config sync only).");
                return;
            }

            BigHeadsControl.Init(Cfg, Mod);
            // Each group is applied on its own; a failed Death or Network group is only reported
            // in the load line while the rest keep working.
            Network = PatchGroup.Apply(Mod, Names.NetworkGroup, new[] { typeof(NetworkPatches.RegisterRpcs) });
            Death = PatchGroup.Apply(Mod, Names.DeathGroup, DeathPatches.All);
            Hover = PatchGroup.Apply(Mod, Names.HoverGroup, new[] { typeof(HoverPatches.HoverLine) });
            Command = PatchGroup.Apply(Mod, Names.CommandGroup, new[] { typeof(CommandPatches.AddCommand) });

            Active = true;
            Log.Info(Mod.Name + " " + Mod.Version + " loaded. Deaths " + (Death.Applied ? "grow heads" : "are not counted (patch failed)")
                + ", roasts " + (Network.Applied ? "on" : "off (patch failed)") + ".");
        }

        private void Update()
        {
            if (!Active) return;
            // Synced.Tick gets unscaled time, which advances even at time scale zero;
            // BigHeadsControl gets Time.time, which follows the time scale.
            Synced.Tick(UnityEngine.Time.unscaledTime);
            if (!_headless)
            {
                BigHeadsControl.Tick(UnityEngine.Time.time);
            }
        }

        private void LateUpdate()
        {
            if (Active && !_headless)
            {
                // LateUpdate runs after every script's Update and after the frame's animation
                // step.
                HeadApplier.Apply();
            }
        }

        private void OnDisable()
        {
            if (Active && !_headless)
            {
                HeadApplier.RestoreAll();
            }
        }

        private void OnDestroy()
        {
            if (Active && !_headless)
            {
                BigHeadsControl.Shutdown();
            }
        }
    }
}
