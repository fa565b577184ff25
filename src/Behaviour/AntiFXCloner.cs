using Peak;
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// The game sets _MainTex and shows the effect on its own antiSVFX only, so the camcorder's copy takes
/// the live material properties every frame and shows only while the live effect does.
/// </summary>
public class AntiFXCloner : MonoBehaviour
{
    public Renderer rend = null!;
    public ScreenVFX antiSVFX = null!;

    private void LateUpdate()
    {
        rend.material.CopyPropertiesFromMaterial(antiSVFX.renderer.sharedMaterial);
        rend.enabled = antiSVFX.gameObject.activeInHierarchy;
    }
}
