using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// Makes a camcorder bulb glow while the Light on this object is on.
/// </summary>
public class CameraBlipsController : MonoBehaviour
{
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    public Renderer RendererToLightUp = null!;
    public float intensityAdjustments;

    protected virtual Light LightToCheck => GetComponent<Light>();

    private void LateUpdate()
    {
        Material mat = RendererToLightUp.material;
        if (LightToCheck.enabled)
        {
            // The bulb glows in its own colour, boosted more for darker colours.
            mat.SetColor(EmissionColor, mat.GetColor(BaseColor) * intensityAdjustments);
            mat.EnableKeyword("_EMISSION");
        }
        else
        {
            mat.DisableKeyword("_EMISSION");
        }
    }
}
