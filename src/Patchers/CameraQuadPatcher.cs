using HarmonyLib;

namespace PeakThingsCameraMaterialPatch.Patchers;

/// <summary>
/// An overlay whose quad did not exist when a camcorder started is copied onto the camcorder prefab
/// once one of the game's quads starts. Each Initialize method does nothing once its overlay is there.
/// </summary>
[HarmonyPatch(typeof(CameraQuad), "Start")]
public class CameraQuadPatcher
{
    [HarmonyPostfix]
    private static void Postfix()
    {
        Plugin.InitializeFogQuad();
        Plugin.InitializeFogSphere();
        Plugin.InitializeWindStorm();
        Plugin.InitializeRainStorm();
        Plugin.InitializeAntiFX();
    }
}
