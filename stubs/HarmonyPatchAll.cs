// Stand-in for the one Harmony member that the loader's own Harmony build has and the served
// Lib.Harmony lacks: PatchAll for a single patch class.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAll
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
