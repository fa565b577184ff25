using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// Makes the find-me bulb glow while the find-me light is on.
/// </summary>
public class FindMeBlipsController : CameraBlipsController
{
    public Light lightToCheck = null!;

    protected override Light LightToCheck => lightToCheck;
}
