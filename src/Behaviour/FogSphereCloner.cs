using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// The camcorder sees the fog sphere as it is now: its quad takes the live sphere's material
/// properties every frame.
/// </summary>
public class FogSphereCloner : MonoBehaviour
{
    public Renderer rend = null!;
    public FogSphere toClone = null!;

    private void LateUpdate()
    {
        rend.material.CopyPropertiesFromMaterial(toClone.GetComponent<Renderer>().sharedMaterial);
    }
}
