using Evaisa.PeakThings.MonoBehaviours;
using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// Keeps a copied overlay quad in front of the camcorder's camera, as the game's CameraQuad does for
/// the player's camera.
/// </summary>
public class VideoCameraQuad : MonoBehaviour
{
    public float distance;
    public VideoCamera vcam = null!;
    public Camera cam = null!;

    private void LateUpdate()
    {
        transform.position = cam.transform.position + cam.transform.forward * distance;
        transform.forward = cam.transform.forward;
    }
}
