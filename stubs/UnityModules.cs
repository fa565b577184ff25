// Stand-in for Unity's UI, TextMeshPro, scene management and Universal Render Pipeline modules,
// which can't be had here: the fields the plugin reads and writes, and the level-load event.
using System;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Each raise here passes an empty Scene and LoadSceneMode.Additive, whatever was loaded;
        /// Unity's SceneManager passes the real scene and the mode it was loaded with.
        /// </summary>
        internal static void Loaded() => sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Additive);
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeStack { }
}

namespace UnityEngine.Rendering.Universal
{
    public enum CameraOverrideOption { Off, On, UsePipelineSettings }

    public class UniversalRendererData : ScriptableObject
    {
        public LayerMask opaqueLayerMask, transparentLayerMask, prepassLayerMask;
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public Transform volumeTrigger;
        public LayerMask volumeLayerMask = 1;
        public VolumeStack volumeStack;
        public CameraOverrideOption requiresColorOption = CameraOverrideOption.UsePipelineSettings;
        public CameraOverrideOption requiresDepthOption = CameraOverrideOption.UsePipelineSettings;
        public bool requiresColorTexture, requiresDepthTexture;
    }
}
