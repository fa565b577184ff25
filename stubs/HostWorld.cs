// Stand-in for the host: the part that BepInEx and the game play around the plugin, reduced to what
// the plugin needs. example/ and tests/ drive it: start the game, load plugins and levels, step frames.
using BepInEx;
using Peak;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class HostWorld
{
    private static GameObject _manager;

    // The game's own shaders, which Shader.Find finds by name, its renderer data asset, and
    // BepInEx's manager object.
    public static void StartGame()
    {
        foreach (var shader in new[] { "Universal Render Pipeline/Lit", "UI/Default", "Screen_Scanline", "GD/ScreenFog", "GD/SphereFog", "NickPost/Anti" })
        {
            new Shader(shader);
        }

        new UniversalRendererData { name = "PipelineRenderer", opaqueLayerMask = 1, transparentLayerMask = 1, prepassLayerMask = 1 };
        _manager = new GameObject("BepInEx_Manager");
    }

    // As BepInEx does, each plugin is a component of its manager object.
    public static T LoadPlugin<T>() where T : BaseUnityPlugin => _manager.AddComponent<T>();

    // The player's camera and the game's screen overlays. Its WindChillZone is not the rain storm.
    public static void LoadLevel()
    {
        var player = new GameObject("MainCamera");
        player.AddComponent<Camera>().useOcclusionCulling = false;
        var data = player.AddComponent<UniversalAdditionalCameraData>();
        data.volumeLayerMask = 1 << 7;
        data.volumeStack = new VolumeStack();
        data.requiresColorOption = data.requiresDepthOption = CameraOverrideOption.On;
        data.requiresColorTexture = data.requiresDepthTexture = true;
        player.AddComponent<MainCamera>();

        Quad("FogQuad", null, 0.3f, "GD/ScreenFog").AddComponent<FogShaderParams>();
        var orbFog = new GameObject("OrbFogHandler");
        orbFog.AddComponent<OrbFogHandler>().sphere = Quad("FogSphere", orbFog, 0.4f, "GD/SphereFog").AddComponent<FogSphere>();
        Quad("WindQuad", new GameObject("RootsWind").AddComponent<RootsWind>().gameObject, 0.5f, "Universal Render Pipeline/Lit");
        Zone("WindZone");
        var gui = new GameObject("GUIManager").AddComponent<GUIManager>();
        var antiSVFX = Quad("AntiSVFX", gui.gameObject, 0.6f, "NickPost/Anti");
        antiSVFX.SetActive(false);
        gui.antiSVFX = antiSVFX.AddComponent<ScreenVFX>();
        gui.antiSVFX.renderer = antiSVFX.GetComponent<Renderer>();
        SceneManager.Loaded();
    }

    // A later level whose WindChillZone is the rain storm.
    public static void LoadRainStorm()
    {
        Zone("RainStorm");
        SceneManager.Loaded();
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) MonoBehaviour.RunFrame();
    }

    private static void Zone(string name) =>
        Quad(name + "Quad", new GameObject(name).AddComponent<WindChillZone>().gameObject, 0.7f, "Universal Render Pipeline/Lit");

    private static GameObject Quad(string name, GameObject parent, float distance, string shader)
    {
        var quad = Mesh<MeshRenderer>(name, parent, new Material(Shader.Find(shader)) { name = name });
        quad.AddComponent<CameraQuad>().distance = distance;
        return quad;
    }

    internal static GameObject Prefab(string name) => new GameObject(name) { isAsset = true };

    internal static GameObject Node(string name, GameObject parent)
    {
        var node = new GameObject(name);
        if (parent != null) node.transform.SetParent(parent.transform, false);
        return node;
    }

    internal static GameObject Mesh<T>(string name, GameObject parent, params Material[] materials) where T : Renderer
    {
        var node = Node(name, parent);
        node.AddComponent<T>().shared.AddRange(materials);
        return node;
    }

    // White, red, the blue that the TV recolours and a grey, as Images and then texts.
    internal static void Ui(GameObject parent, Material material)
    {
        var ui = Node("UI", parent);
        foreach (var color in new[] { Color.white, Color.red, new Color(0, 0.1493f, 1, 1), new Color(0.5f, 0.5f, 0.5f, 1) })
        {
            var image = Node("Image", ui).AddComponent<Image>();
            image.color = color;
            image.material = material;
        }

        Node("Text", ui).AddComponent<TextMeshProUGUI>().color = Color.white;
        Node("Text", ui).AddComponent<TextMeshProUGUI>().color = Color.red;
    }
}
