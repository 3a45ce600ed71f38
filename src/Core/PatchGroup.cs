using System;
using HarmonyLib;

namespace PeldeBex.Core
{
    /// <summary>
    /// Harmony patch classes applied together under one Harmony id. A group patches all of its
    /// classes or none, so that one broken class cannot leave half a feature running.
    /// </summary>
    internal sealed class PatchGroup
    {
        public readonly string Name;
        public readonly bool Applied;

        private PatchGroup(string name, bool applied)
        {
            Name = name;
            Applied = applied;
        }

        public static PatchGroup Apply(ModInfo mod, string groupName, Type[] patchClasses)
        {
            var harmony = new Harmony(mod.HarmonyId(groupName));
            try
            {
                foreach (Type patchClass in patchClasses)
                {
                    harmony.CreateClassProcessor(patchClass).Patch();
                }
                return new PatchGroup(groupName, true);
            }
            catch (Exception ex)
            {
                Log.Error("Could not patch " + groupName + ": " + ex.Message);
                // Undoes the classes of this group that did patch. Other groups have their own ids.
                try { harmony.UnpatchAll(harmony.Id); }
                catch (Exception undo) { Log.Error("Could not undo the patches of " + groupName + ": " + undo.Message); }
                return new PatchGroup(groupName, false);
            }
        }
    }
}
