/*
 * Runs after the game builds a player's hover text and appends whatever line
 * BigHeadsControl.HoverLine gives for that player.
 */
using HarmonyLib;

namespace PeldeBex.BigHeads.Patches
{
    /// <summary>The head line under another player's hover text.</summary>
    internal static class HoverPatches
    {
        [HarmonyPatch(typeof(Player), "GetHoverText")]
        internal static class HoverLine
        {
            private static void Postfix(Player __instance, ref string __result)
            {
                string line = BigHeadsControl.HoverLine(__instance);
                if (line == null) return;
                // An empty result takes the line alone, so no leading newline appears. A null line
                // has already returned, leaving the game's text as it was.
                __result = string.IsNullOrEmpty(__result) ? line : __result + "\n" + line;
            }
        }
    }
}
