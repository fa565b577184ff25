using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;

namespace PeakThingsCameraMaterialPatch.Patchers;

/// <summary>
/// Every camcorder that starts takes the player camera's settings and the game's screen overlays.
/// </summary>
[HarmonyPatch(typeof(VideoCamera), "Start")]
public class CameraPatcher
{
    [HarmonyPostfix]
    private static void Postfix(VideoCamera __instance)
    {
        Plugin.SetupCamera(__instance);
    }
}
