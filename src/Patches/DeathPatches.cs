using System;
using HarmonyLib;
using UnityEngine;

namespace PeldeBex.BigHeads.Patches
{
    /// <summary>Deaths: the local player's own, and bosses killed in a fight the local player took part in.</summary>
    internal static class DeathPatches
    {
        public static readonly Type[] All = { typeof(PlayerDeath), typeof(BossDeath) };

        /// <summary>The bosses in the game's order, by the global key their defeat sets. A boss's number is its place here, from 1.</summary>
        private static readonly string[] BossKeys =
        {
            "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon",
            "defeated_goblinking", "defeated_queen", "defeated_fader"
        };

        /// <summary>How near the boss the local player must be when it dies to count as taking part.</summary>
        private const float BossRange = 100f;

        [HarmonyPatch(typeof(Player), "OnDeath")]
        internal static class PlayerDeath
        {
            private static void Postfix(Player __instance) { BigHeadsControl.OnVanillaDeath(__instance); }
        }

        /// <summary>Character.OnDeath runs for every character but players, whose Player.OnDeath replaces it.</summary>
        [HarmonyPatch(typeof(Character), "OnDeath")]
        internal static class BossDeath
        {
            private static void Postfix(Character __instance)
            {
                Player local = Player.m_localPlayer;
                if (!__instance.m_boss || local == null) return;
                if (Vector3.Distance(local.transform.position, __instance.transform.position) > BossRange) return;
                BigHeadsControl.OnBossKill(Array.IndexOf(BossKeys, __instance.m_defeatSetGlobalKey) + 1);
            }
        }
    }
}
