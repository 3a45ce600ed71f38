using HarmonyLib;

namespace PeldeBex.BigHeads.Patches
{
    /// <summary>The bigheads console command.</summary>
    internal static class CommandPatches
    {
        /// <summary>Terminal.InitTerminal sets up the game's console commands; ours joins them.</summary>
        [HarmonyPatch(typeof(Terminal), "InitTerminal")]
        internal static class AddCommand
        {
            private static void Postfix() { BigHeadsControl.RegisterCommand(); }
        }
    }
}
