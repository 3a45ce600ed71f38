/*
 * Collects the RPC name, the four ZDO keys and the four patch group labels in one place, and lists
 * their full mod-qualified forms through ModInfo.
 */
using System.Collections.Generic;
using PeldeBex.Core;

namespace PeldeBex.BigHeads
{
    /// <summary>
    /// Wire and save names, one place.
    /// </summary>
    internal static class Names
    {
        public const string RoastRpc = "Roast";

        public const string ScaleKey = "HeadScale";
        public const string DeathsKey = "HeadDeaths";
        public const string SavedScaleKey = "Saved.HeadScale";
        public const string SavedDeathsKey = "Saved.HeadDeaths";

        /// <summary>
        /// These labels are passed to PatchGroup.Apply in Plugin.Start and turned into Harmony ids
        /// by All.
        /// </summary>
        public const string NetworkGroup = "head size sharing";
        public const string DeathGroup = "head growth";
        public const string HoverGroup = "the hover line";
        public const string CommandGroup = "the bigheads command";

        public const int Protocol = 1;

        /// <summary>
        /// Yields nine names, each widened by ModInfo's RpcName, ZdoKey or HarmonyId, in the order
        /// the constants are declared.
        /// </summary>
        public static IEnumerable<string> All(ModInfo mod)
        {
            yield return mod.RpcName(RoastRpc);
            yield return mod.ZdoKey(ScaleKey);
            yield return mod.ZdoKey(DeathsKey);
            yield return mod.ZdoKey(SavedScaleKey);
            yield return mod.ZdoKey(SavedDeathsKey);
            yield return mod.HarmonyId(NetworkGroup);
            yield return mod.HarmonyId(DeathGroup);
            yield return mod.HarmonyId(HoverGroup);
            yield return mod.HarmonyId(CommandGroup);
        }
    }
}
