using HarmonyLib;

namespace PeldeBex.BigHeads.Patches
{
    /// <summary>The roast RPC, registered for each world.</summary>
    internal static class NetworkPatches
    {
        /// <summary>Game.Start runs once a world is entered, after ZNet made ZRoutedRpc.instance.</summary>
        [HarmonyPatch(typeof(Game), "Start")]
        internal static class RegisterRpcs
        {
            private static void Postfix()
            {
                if (ZRoutedRpc.instance != null) BigHeadsControl.RegisterRpcs();
            }
        }
    }
}
