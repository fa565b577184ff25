// Stand-in for the game PEAK, which can't be had here: the items, the player's camera and the screen
// overlays (CameraQuads) that the plugin reads, with the game's singletons and extensions.
using System.Collections.Generic;
using UnityEngine;

public class Item : MonoBehaviour
{
    public Renderer mainRenderer;
    public Renderer[] addtlRenderers = new Renderer[0];
    public bool isHeld;
}

// A sound asset; with no audio here, it keeps where it was played.
public class SoundEffect : Object
{
    public readonly List<Vector3> playedAt = new List<Vector3>();

    public void Play(Vector3 position) => playedAt.Add(position);
}

public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    public Camera cam;

    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
    }
}

public class CameraQuad : MonoBehaviour
{
    public float distance;

    // The game sets its overlay up here; Patchers.CameraQuadPatcher runs after it.
    private void Start() { }
}

public class FogShaderParams : MonoBehaviour { }

public class FogSphere : MonoBehaviour { }

public class OrbFogHandler : Zorro.Core.Singleton<OrbFogHandler>
{
    public FogSphere sphere;
}

public class RootsWind : MonoBehaviour
{
    public static RootsWind instance;

    private void Awake() => instance = this;
}

public class WindChillZone : MonoBehaviour
{
    public static WindChillZone instance;

    private void Awake() => instance = this;
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance;
    public Peak.ScreenVFX antiSVFX;

    private void Awake() => instance = this;
}

namespace Peak
{
    public class ScreenVFX : MonoBehaviour
    {
        public Renderer renderer;
    }
}

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        private void Awake() => Instance = (T)this;
    }
}

namespace pworld.Scripts.Extensions
{
    public static class ExtColor
    {
        public static Vector4 PToVec4(this Color color) => color;
    }

    public static class ExtGameObject
    {
        public static void SetLayerRecursivly(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (var child in gameObject.transform.children) child.gameObject.SetLayerRecursivly(layer);
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component =>
            gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }
}
