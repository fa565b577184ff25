using UnityEngine;

namespace PeakThingsCameraMaterialPatch.Behaviour;

/// <summary>
/// A camcorder that lies unheld blips its find-me light and plays its find-me sound every
/// bleepInterval, from dontBeepUntil on, so that it can be found.
/// </summary>
public class BlipperController : MonoBehaviour
{
    private const float BlipLength = 0.1f;

    public Light findMeLight = null!;
    public SoundEffect findCameraSounds = null!;
    public float bleepInterval;
    public float dontBeepUntil;
    public Item item = null!;

    private float _lastBleep = float.NegativeInfinity;

    private void Update()
    {
        if (item.isHeld || Time.time < dontBeepUntil)
        {
            findMeLight.enabled = false;
            return;
        }

        if (Time.time >= _lastBleep + bleepInterval)
        {
            _lastBleep = Time.time;
            findCameraSounds.Play(item.transform.position);
        }

        findMeLight.enabled = Time.time < _lastBleep + BlipLength;
    }
}
