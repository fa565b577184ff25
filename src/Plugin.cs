/*
 * Loads replacement materials from a bundle and swaps them onto the PeakThings camcorder, TV set
 * and tape prefabs, then tunes every item prefab's renderer list and re-creates scene fog and
 * weather overlays so the camcorder's camera renders them. Each scene load adds layers 26 and 28
 * to every URP renderer data and then calls PatchPeakThingsItems. The bundle callback can also
 * call PatchPeakThingsItems, and the static _initialized flag keeps the prefab work to one
 * successful run. SetupCamera copies URP settings from the main camera and clones each overlay
 * once, guarded by its own static flag that nothing here clears.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using Peak;
using PEAKLib.Core;
using PeakThingsCameraMaterialPatch.Behaviour;
using pworld.Scripts.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zorro.Core;
using Object = UnityEngine.Object;

namespace PeakThingsCameraMaterialPatch;

/// <summary>
/// BepInEx will not load this plugin unless both dependencies are present, so PeakThings.Instance
/// and BundleLoader can be used from Awake on.
/// </summary>
[BepInDependency("com.github.PEAKModding.PEAKLib.Core", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("evaisa.PeakThings", BepInDependency.DependencyFlags.HardDependency)]
[BepInPlugin("com.github.BrivoZa.PeakThingsCameraMaterialPatch", "PeakThingsCameraMaterialPatch", "1.2.2")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The Harmony instances use this value, and the BepInPlugin attribute repeats the same
    /// literal, so change both together.
    /// </summary>
    public const string Id = "com.github.BrivoZa.PeakThingsCameraMaterialPatch";

    public static string Name => "PeakThingsCameraMaterialPatch";
    public static string Version => "1.2.2";
    internal static ManualLogSource Log { get; private set; } = null!;


    /// <summary>
    /// Maps a material's cleaned name, as CleanedName returns it for a prefab material, to the
    /// replacement loaded from the bundle. Lookups in the Replace methods depend on these keys
    /// matching exactly. Dictionary.Add throws on a duplicate key, so LoadCameraFixMaterials can
    /// only fill it once.
    /// </summary>
    private static Dictionary<string, Material> _newCameraMaterialList = [];

    /// <summary>
    /// Throws KeyNotFoundException if read before LoadCameraFixMaterials has added "_ScreenMat".
    /// </summary>
    public static Material GetScreenMaterial => _newCameraMaterialList["_ScreenMat"];
    /// <summary>
    /// Template only: each UI Image gets its own Object.Instantiate copy, with the stencil values
    /// of its previous material written into the copy.
    /// </summary>
    public static Material UIMaterial { get; private set; } = null!;

    /// <summary>
    /// Set only on the last line of ReplaceCameraMaterials, so an exception anywhere earlier leaves
    /// it false and the whole patch is retried on the next scene or bundle load.
    /// </summary>
    private static bool _initialized = false;
    /// <summary>
    /// Property IDs are resolved once, so later material calls skip the string lookup.
    /// </summary>
    private static readonly int BaseTexture = Shader.PropertyToID("_BaseTexture");
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int Tint = Shader.PropertyToID("_Tint");
    private static readonly int BaseMap = Shader.PropertyToID("_BaseMap");
    /// <summary>
    /// One flag per overlay. Each Initialize method sets its flag only after the clones exist, so a
    /// failed attempt is retried on the next SetupCamera call.
    /// </summary>
    private static bool _fogQuadInitialized = false;
    private static bool _windStormInitialized = false;
    private static bool _rainStormInitialized = false;
    private static bool _fogSphereInitialized = false;
    private static bool _antiFXInitialized = false;


    /// <summary>
    /// Log is assigned first because the bundle callback and the scene handler both log.
    /// </summary>
    private void Awake()
    {
        Log = Logger;
        // LoadCameraFixMaterials runs when PEAKLib delivers the bundle. That may happen before or
        // after the PeakThings prefabs exist, which is why the callback checks again.
        BundleLoader.LoadBundleWithName(this, "camerafix.peakbundle", LoadCameraFixMaterials);
        new Harmony(Id).PatchAll(typeof(Patchers.CameraPatcher));
        new Harmony(Id).PatchAll(typeof(Patchers.CameraQuadPatcher));
        // The handler stays subscribed for the whole session, so it runs on every scene load,
        // including loads that happen after patching is done.
        SceneManager.sceneLoaded += UpdateLayers;
        Log.LogInfo($"Plugin {Name} is loaded!");
    }

    /// <summary>
    /// The renderer data assets get layers 26 and 28 added to their opaque, transparent and prepass
    /// masks. For example, a mask of 0x000000FF gains 0x10000000 for bit 28 and 0x04000000 for bit
    /// 26, which gives 0x140000FF. The bit tests make no difference to the result, because OR-ing
    /// in a bit that is already set changes nothing.
    /// </summary>
    private void UpdateLayers(Scene scene, LoadSceneMode mode)
    {
        // FindObjectsOfTypeAll also returns loaded assets that are not in the scene, so renderer
        // data assets are reached even though none is a scene object.
        UniversalRendererData[] rendererDatas = Resources.FindObjectsOfTypeAll<UniversalRendererData>();

        foreach (UniversalRendererData rendererData in rendererDatas)
        {
            // Add 28
            if ((rendererData.opaqueLayerMask & (1 << 28)) == 0)
            {
                rendererData.opaqueLayerMask |= (1 << 28);
            }

            if ((rendererData.transparentLayerMask & (1 << 28)) == 0)
            {
                rendererData.transparentLayerMask |= (1 << 28);
            }
            
            if ((rendererData.prepassLayerMask & (1 << 28)) == 0)
            {
                rendererData.prepassLayerMask |= (1 << 28);
            }

            // Add 26
            if ((rendererData.opaqueLayerMask & (1 << 26)) == 0)
            {
                rendererData.opaqueLayerMask |= (1 << 26);
            }

            if ((rendererData.transparentLayerMask & (1 << 26)) == 0)
            {
                rendererData.transparentLayerMask |= (1 << 26);
            }
            
            if ((rendererData.prepassLayerMask & (1 << 26)) == 0)
            {
                rendererData.prepassLayerMask |= (1 << 26);
            }
        }

        // After the first full success this returns right away, because _initialized is true.
        PatchPeakThingsItems();
    }

    /// <summary>
    /// The camcorder prefab is required. TV and tape are patched only if they are present, and a
    /// missing camcorder skips everything without setting _initialized. The camera work runs after
    /// the TV and tape, and it sets _initialized, so the optimizer pass runs at most once per
    /// success.
    /// </summary>
    private void PatchPeakThingsItems()
    {
        if (!_initialized)
        {
            if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var cameraItem) && cameraItem is not null)
            {
                Log.LogInfo("Replacing the prefab's material.");

                if (PeakThings.Instance.prefabs.TryGetValue("TVSet", out var tvSet) && tvSet is not null)
                {
                    Log.LogInfo("Replacing TV materials.");
                    ReplaceTVMaterials(tvSet);
                }

                if (PeakThings.Instance.prefabs.TryGetValue("TapeRecording", out var tapePrefab) && tapePrefab is not null)
                {
                    Log.LogInfo("Replacing tape materials.");
                    ReplaceTapeMaterials(tapePrefab);
                }

                ReplaceCameraMaterials(cameraItem);

                OptimizePeakThingsItems();
                
            }
        }
    }

    /// <summary>
    /// Keys are the names the prefab materials carry once CleanedName has removed the clone and
    /// instance suffixes. Values are bundle assets, and both "Tape" and "Material.001" are loaded
    /// from NewTape.mat. UIMaterial is kept outside the dictionary, so a first run logs a count of
    /// 17.
    /// </summary>
    private void LoadCameraFixMaterials(PeakBundle bundle)
    {
        _newCameraMaterialList.Add("Mat.3", LoadMaterial(bundle, "NewCameraBody.mat"));
        _newCameraMaterialList.Add("Mat.2", LoadMaterial(bundle, "NewCameraFrame.mat"));
        _newCameraMaterialList.Add("Mat.5", LoadMaterial(bundle, "NewCameraRecord.mat"));
        _newCameraMaterialList.Add("Mat", LoadMaterial(bundle, "NewCameraLens.mat"));
        _newCameraMaterialList.Add("Mat.4", LoadMaterial(bundle, "NewCameraFlash.mat"));
        _newCameraMaterialList.Add("FindMeLight", LoadMaterial(bundle, "NewCameraFindMe.mat"));
        _newCameraMaterialList.Add("_ScreenMat", LoadMaterial(bundle, "NewCameraViewfinder.mat"));

        _newCameraMaterialList.Add("TV_Body", LoadMaterial(bundle, "NewTVBody.mat"));
        _newCameraMaterialList.Add("Pillow1", LoadMaterial(bundle, "NewPillow1.mat"));
        _newCameraMaterialList.Add("Pillow2", LoadMaterial(bundle, "NewPillow2.mat"));
        _newCameraMaterialList.Add("Pillow3", LoadMaterial(bundle, "NewPillow3.mat"));
        _newCameraMaterialList.Add("Pillow4", LoadMaterial(bundle, "NewPillow4.mat"));
        _newCameraMaterialList.Add("Box", LoadMaterial(bundle, "NewBox.mat"));

        _newCameraMaterialList.Add("Tape", LoadMaterial(bundle, "NewTape.mat"));
        _newCameraMaterialList.Add("Material.001", LoadMaterial(bundle, "NewTape.mat"));
        _newCameraMaterialList.Add("decal", LoadMaterial(bundle, "NewTapeDecal.mat"));
        _newCameraMaterialList.Add("hamisdecal", LoadMaterial(bundle, "NewTapeHamisDecal.mat"));

        UIMaterial = LoadMaterial(bundle, "NewUI.mat");
        Log.LogInfo($"Loaded {_newCameraMaterialList.Count} materials.");

        // Defensive in case the bundle loaded after the patch
        if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var cameraItem) && cameraItem is not null)
        {
            // The prefabs already exist, so patching happens now instead of waiting for a scene
            // load.
            PatchPeakThingsItems();
        }
        else
        {
            Log.LogInfo("Waiting for the prefab to load...");
            // This handler is never removed. Every later bundle load calls PatchPeakThingsItems
            // again, which does nothing once _initialized is true.
            BundleLoader.OnBundleLoaded += (_) => { PatchPeakThingsItems(); };
        }
    }

    /// <summary>
    /// Strips the suffixes Unity adds to copies, then trims. For example, "TV_Body (Instance)"
    /// becomes "TV_Body " after Replace and "TV_Body" after Trim. Every occurrence is removed, so
    /// "Mat (Instance) (Instance)" also becomes "Mat".
    /// </summary>
    public static string CleanedName(string dirtyString)
    {
        return dirtyString.Replace("(Clone)", "").Replace("(Instanced)", "").Replace("(Instance)", "").Trim();
    }

    private void ReplaceTVMaterials(GameObject tvSet)
    {
        // IMPORTANT WHEN MAKING CHANGES TO THE UI ELEMENTS
        // In Unity, changing  Depth and Stencil values dirties the UI element even though it shouldn't because
        // the material values of the replaced ones are different! To counter this, the expected material is copied over
        foreach (Renderer rend in tvSet.GetComponentsInChildren<Renderer>(true))
        {
            // Reading rend.materials gives this renderer its own material array. Matched slots are
            // overwritten with a fresh copy of the replacement, and unmatched slots keep their
            // current material and log a warning.
            Material[] materials = rend.materials;
            for (int i = 0, l = materials.Length; i < l; i++)
            {
                Material mat = materials[i];
                string materialName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(materialName, out Material replacement))
                {
                    // The TV's own _BaseTexture is carried into the new material, so only the
                    // shader setup changes and not the picture.
                    Texture previousTexture = materials[i].GetTexture(BaseTexture);
                    materials[i] = Object.Instantiate(replacement);
                    materials[i].SetTexture(BaseTexture, previousTexture);
                }
                else
                {
                    Log.LogWarning($"Can't find material '{materialName}' in TV materials list. Skipping...");
                }
            }

            // If using rend.materials = materials instead, new materials instances are created.
            // This leaks the new instances and makes the game work harder.
            rend.SetMaterials(new List<Material>(materials));
        }

        // This fixed path into the prefab depends on its child order. GetChild throws if a prefab
        // update leaves fewer children.
        var uiRoot = tvSet.transform.GetChild(7).GetChild(1);
        foreach (TextMeshProUGUI graphic in uiRoot.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            // Only colors equal to Color.white or Color.red are remapped to fixed replacement
            // values, and any other text color is left as it is.
            if (graphic.color == Color.white)
            {
                graphic.color = new Color(0.990566f, 0.9718761f, 0.9485137f, 1f);
            }

            if (graphic.color == Color.red)
            {
                graphic.color = new Color(0.870f, 0.330f, 0.23f, 1f);
            }
        }

        // Each Image gets its own material copy, because the stencil and mask values copied below
        // differ per Image and a shared material would hold only one set.
        foreach (Image graphic in uiRoot.GetComponentsInChildren<Image>(true))
        {
            // Upgrade UI to the new UI
            Material mat = Object.Instantiate(UIMaterial);

            mat.SetFloat("_StencilComp", graphic.material.GetFloat("_StencilComp"));
            mat.SetFloat("_AlphaClip", graphic.material.GetFloat("_AlphaClip"));
            mat.SetFloat("_AlphaToMask", graphic.material.GetFloat("_AlphaToMask"));
            mat.SetFloat("_StencilOp", graphic.material.GetFloat("_StencilOp"));
            mat.SetFloat("_StencilReadMask", graphic.material.GetFloat("_StencilReadMask"));
            mat.SetFloat("_StencilWriteMask", graphic.material.GetFloat("_StencilWriteMask"));
            mat.SetFloat("_Stencil", graphic.material.GetFloat("_Stencil"));
            mat.SetFloat("_ColorMask", graphic.material.GetFloat("_ColorMask"));
            mat.SetFloat("_UseUIAlphaClip", graphic.material.GetFloat("_UseUIAlphaClip"));

            if (graphic.color == Color.white)
            {
                graphic.color = new Color(0.990566f, 0.9718761f, 0.9485137f, 1f);
            }

            if (graphic.color == Color.red)
            {
                graphic.color = new Color(0.870f, 0.330f, 0.23f, 1f);
            }

            // A near-match test with a distance below 0.001 is used here instead of ==, so a color
            // stored with tiny float differences from the constant is still recolored.
            if (Vector4.Distance(ExtColor
                    .PToVec4(graphic.color), new Color(0, 0.1493f, 1, 1)) < 0.001f)
            {
                graphic.color = new Color(0.33f, 0.27f, 0.58f, 1);
            }

            // The material is assigned after the color changes, so the Image ends up with both the
            // new color and its own stencil-matched material.
            graphic.material = mat;
        }
    }

    /// <summary>
    /// Works like the TV swap, but the old texture may come from _BaseTexture or, failing that,
    /// _BaseMap. Either way it is written to the new material's _BaseTexture.
    /// </summary>
    private void ReplaceTapeMaterials(GameObject tape)
    {
        foreach (Renderer rend in tape.GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = rend.materials;
            for (int i = 0, l = materials.Length; i < l; i++)
            {
                Material mat = materials[i];
                string materialName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(materialName, out Material replacement))
                {
                    Texture previousTexture = null!;
                    if (materials[i].HasTexture(BaseTexture))
                    {
                        previousTexture = materials[i].GetTexture(BaseTexture);
                    }
                    else if (materials[i].HasTexture(BaseMap))
                    {
                        previousTexture = materials[i].GetTexture(BaseMap);
                    }

                    materials[i] = Object.Instantiate(replacement);

                    // Unity's bool conversion is false for a null or destroyed texture, so a
                    // source with neither property keeps the replacement's own texture.
                    if (previousTexture)
                    {
                        materials[i].SetTexture(BaseTexture, previousTexture);
                    }
                }
                else
                {
                    Log.LogWarning($"Can't find material '{materialName}' in Tape materials list. Skipping...");
                }
            }

            // If using rend.materials = materials instead, new materials instances are created.
            // This leaks the new instances and makes the game work harder.
            rend.SetMaterials(new List<Material>(materials));
        }
    }

    /// <summary>
    /// Runs over every PeakThings prefab, not only the three patched ones. Each prefab that has an
    /// Item component gets a PhotonCleanupHelper and an ItemOptimizer. GetOrAddComponent means a
    /// repeated run does not stack duplicates.
    /// </summary>
    private void OptimizePeakThingsItems()
    {
        foreach (var pair in PeakThings.Instance.prefabs)
        {
            if (PeakThings.Instance.prefabs.TryGetValue(pair.Key, out var item) && item is not null &&
                item.TryGetComponent<Item>(out var itemBase) && itemBase is not null)
            {
                item.GetOrAddComponent<PhotonCleanupHelper>();
                ItemOptimizer optimizer = item.GetOrAddComponent<ItemOptimizer>();
                optimizer.item = itemBase;

                var renderers = new HashSet<Renderer>();
                foreach (var rend in item.GetComponentsInChildren<Renderer>(true))
                {
                    // A renderer is kept only if it is a MeshRenderer or SkinnedMeshRenderer and
                    // is neither the main renderer nor named "Hand". Its material's shader must
                    // also be none of the four excluded shaders, and the material must expose a
                    // _Tint color. The && chain short-circuits, so the shader and _Tint checks run
                    // only for the first two renderer types.
                    if (itemBase.mainRenderer != rend && rend.name != "Hand"
                                                      && (rend is MeshRenderer or SkinnedMeshRenderer) &&
                                                      rend.material.shader.name !=
                                                      "NickPost/Anti" &&
                                                      rend.material.shader.name !=
                                                      "GD/ScreenFog" &&
                                                      rend.material.shader.name !=
                                                      "GD/SphereFog" &&
                                                      rend.material.shader.name !=
                                                      "Screen_Scanline" &&
                                                      rend.material.HasColor(Tint))
                    {
                        renderers.Add(rend);
                    }
                }

                // The HashSet removes duplicates before the set is copied into the item's extra
                // renderer array, which replaces whatever array was there before.
                itemBase.addtlRenderers = [.. renderers];
                Log.LogInfo($"Optimized {itemBase.name}");
            }
        }
    }

    /// <summary>
    /// Copies occlusion culling, volume and color or depth texture settings from the main camera to
    /// the camcorder camera, and only if both cameras carry UniversalAdditionalCameraData. The same
    /// call then makes the overlay clones that are still missing. It passes vidc as the second
    /// target, so this already-spawned camera also gets its own copies.
    /// </summary>
    public static void SetupCamera(VideoCamera vidc)
    {
        Camera? vanillaCam = MainCamera.instance.cam;
        if (vanillaCam is not null && vanillaCam.TryGetComponent<UniversalAdditionalCameraData>(out var vanillaData) &&
            vidc.m_camera.TryGetComponent<UniversalAdditionalCameraData>(out var vidcData))
        {
            vidc.m_camera.useOcclusionCulling = vanillaCam.useOcclusionCulling;
            vidcData.volumeLayerMask = vanillaData.volumeLayerMask;
            vidcData.volumeStack = vanillaData.volumeStack;
            vidcData.requiresColorOption = vanillaData.requiresColorOption;
            vidcData.requiresColorTexture = vanillaData.requiresColorTexture;
            vidcData.requiresDepthOption = vanillaData.requiresDepthOption;
            vidcData.requiresDepthTexture = vanillaData.requiresDepthTexture;

            // Force fog to be displayed
            if (!_fogQuadInitialized)
            {
                InitializeFogQuad(vidc);
            }

            if (!_fogSphereInitialized)
            {
                InitializeFogSphere(vidc);
            }

            if (!_windStormInitialized)
            {
                InitializeWindStorm(vidc);
            }

            if (!_rainStormInitialized)
            {
                InitializeRainStorm(vidc);
            }
        }
    }

    /// <summary>
    /// The clone's FogSphere component is replaced by a FogSphereCloner. The cloner draws with the
    /// quad's renderer and takes the live scene sphere as the one to copy from.
    /// </summary>
    private static void InitFogSphereCloner(VideoCameraQuad vidq,
        OrbFogHandler inst)
    {
        FogSphere originalSphere = vidq.GetComponent<FogSphere>();
        FogSphere newSphere = inst.sphere;
        FogSphereCloner cloner =
            vidq.gameObject.GetOrAddComponent<FogSphereCloner>();
        cloner.rend = vidq.GetComponent<Renderer>();
        cloner.toClone = newSphere;

        Object.Destroy(originalSphere);
    }

    /// <summary>
    /// The copied ScreenVFX's renderer and the GUIManager's antiSVFX go to an AntiFXCloner.
    /// Object.Destroy is deferred to the end of the frame, so originalAntiFX.gameObject can still
    /// be reached on the line after it.
    /// </summary>
    private static void UpgradeAntiFX(VideoCameraQuad vidq, GUIManager inst)
    {
        // I gave up on finding out what sets _MainTex in AntiSVFX for the base effect and just copied it
        ScreenVFX originalAntiFX = vidq.GetComponent<ScreenVFX>();
        AntiFXCloner cloner =
            vidq.gameObject.GetOrAddComponent<AntiFXCloner>();

        cloner.rend = originalAntiFX.renderer;


        cloner.antiSVFX = inst.antiSVFX;
        Object.Destroy(originalAntiFX);

        // Re-enables the effect
        originalAntiFX.gameObject.SetActive(true);
    }

    private static void UpdateCullingMasks(VideoCamera vcam)
    {
        // Remove layer for normal Camera
        if ((MainCamera.instance.cam.cullingMask & (1 << 26)) == 0)
        {
            MainCamera.instance.cam.cullingMask &= ~(1 << 26);
        }

        // Add layer for cameraquad backing camera
        if ((vcam.m_camera.cullingMask & (1 << 26)) != 0)
        {
            vcam.m_camera.cullingMask |= (1 << 26);
        }
    }

    /// <summary>
    /// Turns a cloned overlay object into a VideoCameraQuad that follows the given camera. The quad
    /// copies the old CameraQuad's distance and is parented with worldPositionStays false, so its
    /// local transform now counts from the video camera. The whole hierarchy is moved to layer 26,
    /// which UpdateLayers adds to every renderer data mask. quadHolder must carry a CameraQuad,
    /// because its distance is read before the CameraQuad is destroyed.
    /// </summary>
    private static VideoCameraQuad UpgradeCameraQuad(GameObject quadHolder,
        VideoCamera vcam)
    {
        var originalQuad = quadHolder.GetComponent<CameraQuad>();

        var quad = quadHolder.GetOrAddComponent<VideoCameraQuad>();
        quad.distance = originalQuad.distance;
        quad.vcam = vcam;
        quad.transform.SetParent(vcam.m_camera.transform, false);
        quad.cam = vcam.m_camera;
        quad.gameObject.SetLayerRecursivly(26);

        Object.Destroy(originalQuad);

        return quad;
    }

    /// <summary>
    /// Three things are needed: the OrbFogHandler singleton, a FogSphere on it or a child that
    /// carries a CameraQuad, and the camcorder prefab's VideoCamera. The first clone is parented
    /// under the prefab's camera, so it becomes part of the prefab hierarchy. The optional second
    /// clone serves a camera that already exists in the scene. Without these prerequisites only a
    /// log line is written.
    /// </summary>
    public static void InitializeFogSphere(VideoCamera? initialCamera = null)
    {
        if (!_fogSphereInitialized)
        {
            var inst = Singleton<OrbFogHandler>.Instance;
            if (inst is not null)
            {
                FogSphere? sphere = inst.sphere ?? inst.GetComponentInChildren<FogSphere>();
                if (sphere is not null && sphere.TryGetComponent<CameraQuad>(out var originalFogQuad) &&
                    PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var item) &&
                    item is not null &&
                    item.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                {
                    var cameraFogSphere = Object.Instantiate(originalFogQuad.gameObject);

                    VideoCameraQuad quad = UpgradeCameraQuad(cameraFogSphere, vcam);
                    InitFogSphereCloner(quad, inst);

                    // In the case we have more subjects than the base view
                    // We produce a second "base" match for it. 
                    if (initialCamera != null)
                    {
                        var dupeCameraFogSphere = Object.Instantiate(originalFogQuad.gameObject);
                        VideoCameraQuad dupeQuad = UpgradeCameraQuad(dupeCameraFogSphere, initialCamera);
                        InitFogSphereCloner(dupeQuad, inst);
                    }


                    _fogSphereInitialized = true;
                    return;
                }
            }

            Log.LogInfo("Can't find any fog spheres. Waiting for any spheres to exists before instantiating...");
        }
    }

    /// <summary>
    /// The source is whichever FogShaderParams FindAnyObjectByType returns first, and its whole
    /// GameObject is cloned once for the prefab camera and once for initialCamera if one is given.
    /// </summary>
    public static void InitializeFogQuad(VideoCamera? initialCamera = null)
    {
        if (!_fogQuadInitialized)
        {
            if (PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var item) && item is not null &&
                item.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
            {
                var fogParam = Object.FindAnyObjectByType<FogShaderParams>();
                if (fogParam is not null)
                {
                    // Copy FogShaderParams with VideoCameraQuad
                    var cameraFogQuad = Object.Instantiate(fogParam.gameObject);
                    UpgradeCameraQuad(cameraFogQuad, vcam);

                    // In the case we have more subjects than the base view
                    // We produce a second "base" match for it. 
                    if (initialCamera != null)
                    {
                        var dupeCameraFogQuad = Object.Instantiate(fogParam.gameObject);
                        UpgradeCameraQuad(dupeCameraFogQuad, initialCamera);
                    }


                    _fogQuadInitialized = true;
                    return;
                }
            }

            Log.LogInfo("Can't find any fog quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// GetComponentInChildren also checks the RootsWind object itself. By default it skips inactive
    /// children, so an inactive wind quad counts as missing and the attempt is repeated on a later
    /// call.
    /// </summary>
    public static void InitializeWindStorm(VideoCamera? initialCamera = null)
    {
        if (!_windStormInitialized)
        {
            var rootsWind = RootsWind.instance;
            if (rootsWind is not null)
            {
                var windQuad = rootsWind.GetComponentInChildren<CameraQuad>();
                if (windQuad is not null &&
                    PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var item) &&
                    item is not null &&
                    item.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                {
                    var cameraWind = Object.Instantiate(windQuad.gameObject);
                    UpgradeCameraQuad(cameraWind, vcam);

                    // In the case we have more subjects than the base view
                    // We produce a second "base" match for it. 
                    if (initialCamera != null)
                    {
                        var dupeCameraWind = Object.Instantiate(windQuad.gameObject);
                        UpgradeCameraQuad(dupeCameraWind, initialCamera);
                    }

                    _windStormInitialized = true;
                    return;
                }
            }

            Log.LogInfo("Can't find any Wind quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// The GUIManager's antiSVFX object is cloned, turned into a quad and then given an
    /// AntiFXCloner through UpgradeAntiFX. As with the other overlays, initialCamera gets a second,
    /// independent copy.
    /// </summary>
    public static void InitializeAntiFX(VideoCamera? initialCamera = null)
    {
        if (!_antiFXInitialized)
        {
            var inst = GUIManager.instance;
            if (inst is not null)
            {
                ScreenVFX? antiSVFX = inst.antiSVFX;
                if (antiSVFX is not null && PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var item) &&
                    item is not null &&
                    item.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                {
                    var cameraAntiFX = Object.Instantiate(antiSVFX.gameObject);
                    var vidq = UpgradeCameraQuad(cameraAntiFX, vcam);
                    UpgradeAntiFX(vidq, inst);

                    if (initialCamera != null)
                    {
                        var duplicateCameraAntiFX = Object.Instantiate(antiSVFX.gameObject);
                        var duplicateVidq = UpgradeCameraQuad(duplicateCameraAntiFX, initialCamera);
                        UpgradeAntiFX(duplicateVidq, inst);
                    }


                    _antiFXInitialized = true;
                    return;
                }
            }

            Log.LogInfo("Can't find any Wind quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// Runs only when the active WindChillZone is named exactly "RainStorm". Any other zone leaves
    /// the flag false, so a later call can still succeed.
    /// </summary>
    public static void InitializeRainStorm(VideoCamera? initialCamera = null)
    {
        if (!_rainStormInitialized)
        {
            var windChillZone = WindChillZone.instance;
            if (windChillZone is not null && windChillZone.name == "RainStorm")
            {
                var rainQuad = windChillZone.GetComponentInChildren<CameraQuad>();
                if (rainQuad is not null &&
                    PeakThings.Instance.prefabs.TryGetValue("CamcorderItem", out var item) &&
                    item is not null &&
                    item.TryGetComponent<VideoCamera>(out var vcam) && vcam is not null)
                {
                    var cameraRain = Object.Instantiate(rainQuad.gameObject);
                    UpgradeCameraQuad(cameraRain, vcam);

                    // In the case we have more subjects than the base view
                    // We produce a second "base" match for it. 
                    if (initialCamera != null)
                    {
                        var dupeCameraRain = Object.Instantiate(rainQuad.gameObject);
                        UpgradeCameraQuad(dupeCameraRain, initialCamera);
                    }

                    _rainStormInitialized = true;
                    return;
                }
            }

            Log.LogInfo("Can't find any rain quad. Waiting for any quads to exists before instantiating...");
        }
    }

    /// <summary>
    /// Unlike the TV and tape swaps, no texture is carried over: each matched slot takes a plain
    /// copy of the replacement. The method then wires the camera's effects and UI to the new
    /// materials. It assumes the prefab has Item and VideoCamera components and a fixed child
    /// layout under child 3.
    /// </summary>
    private void ReplaceCameraMaterials(GameObject camera)
    {
        Item itemComponent = camera.GetComponent<Item>();
        VideoCamera vcamComponent = camera.GetComponent<VideoCamera>();

        foreach (Renderer rend in camera.GetComponentsInChildren<Renderer>(true))
        {
            Material[] materials = rend.materials;
            for (int i = 0, l = materials.Length; i < l; i++)
            {
                Material mat = materials[i];
                string materialName = CleanedName(mat.name);
                if (_newCameraMaterialList.TryGetValue(materialName, out Material replacement))
                {
                    materials[i] = Object.Instantiate(replacement);
                }
                else
                {
                    Log.LogWarning($"Can't find material '{materialName}' in camera materials list. Skipping...");
                }
            }

            // If using rend.materials = materials instead, new materials instances are created.
            // This leaks the new instances and makes the game work harder.
            rend.SetMaterials(new List<Material>(materials));
        }

        // The volume trigger is set to the camera's parent transform, so the URP volumes that
        // apply are chosen by that parent's position and not by the camera's own.
        var urpData = vcamComponent.m_camera.GetComponent<UniversalAdditionalCameraData>();
        urpData.volumeTrigger = vcamComponent.m_camera.transform.parent;

        // This will blink the lightbulb
        var blipper = camera.GetOrAddComponent<BlipperController>();
        blipper.findMeLight = vcamComponent.findMeLight;
        blipper.findCameraSounds = vcamComponent.findCameraSounds;
        blipper.bleepInterval = vcamComponent.bleepInterval;
        blipper.dontBeepUntil = vcamComponent.dontBeepUntil;
        blipper.item = itemComponent;

        // Apply the viewfinder screen
        if (_newCameraMaterialList.TryGetValue("_ScreenMat", out Material screenMaterial))
        {
            // The fixed child path 3/1/4/2 leads to the viewfinder screen renderer, which gets its
            // own copy of the screen material.
            camera.transform.GetChild(3).GetChild(1).GetChild(4).GetChild(2).GetComponent<Renderer>().material =
                Object.Instantiate(screenMaterial);
        }

        var glowHud =
            camera.transform.GetChild(3).GetChild(1).GetChild(4).GetChild(0).GetChild(0).GetChild(0).gameObject
                .GetOrAddComponent<CameraBlipsController>();
        // Each controller lights up its parent's renderer. The scale factor comes from that
        // renderer's base color at patch time.
        glowHud.RendererToLightUp = glowHud.transform.parent.GetComponent<Renderer>();
        glowHud.intensityAdjustments = CalculateIntensityAdjustments(glowHud.RendererToLightUp.material);

        var glow =
            camera.transform.GetChild(3).GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject
                .GetOrAddComponent<CameraBlipsController>();
        glow.RendererToLightUp = glow.transform.parent.GetComponent<Renderer>();
        glow.intensityAdjustments = CalculateIntensityAdjustments(glow.RendererToLightUp.material);

        var findMe =
            camera.transform.GetChild(3).GetChild(1).GetChild(0).GetChild(1).GetChild(0).GetChild(0).gameObject
                .GetOrAddComponent<FindMeBlipsController>();
        findMe.RendererToLightUp = findMe.transform.parent.GetComponent<Renderer>();
        // The find-me controller also needs the Light on its own object, taken from the same deep
        // child path under child 3/1/0.
        findMe.lightToCheck = findMe.GetComponent<Light>();
        findMe.intensityAdjustments = CalculateIntensityAdjustments(findMe.RendererToLightUp.material);


        // Same UI upgrade as on the TV, except that there is no near-blue remap. The root is child
        // 4 of the VideoCamera's transform.
        var uiRoot = vcamComponent.transform.GetChild(4);
        foreach (Image graphic in uiRoot.gameObject.GetComponentsInChildren<Image>(true))
        {
            // Upgrade UI to the new UI
            Material mat = Object.Instantiate(UIMaterial);

            mat.SetFloat("_StencilComp", graphic.material.GetFloat("_StencilComp"));
            mat.SetFloat("_AlphaClip", graphic.material.GetFloat("_AlphaClip"));
            mat.SetFloat("_AlphaToMask", graphic.material.GetFloat("_AlphaToMask"));
            mat.SetFloat("_StencilOp", graphic.material.GetFloat("_StencilOp"));
            mat.SetFloat("_StencilReadMask", graphic.material.GetFloat("_StencilReadMask"));
            mat.SetFloat("_StencilWriteMask", graphic.material.GetFloat("_StencilWriteMask"));
            mat.SetFloat("_Stencil", graphic.material.GetFloat("_Stencil"));
            mat.SetFloat("_ColorMask", graphic.material.GetFloat("_ColorMask"));
            mat.SetFloat("_UseUIAlphaClip", graphic.material.GetFloat("_UseUIAlphaClip"));

            if (graphic.color == Color.white)
            {
                graphic.color = new Color(0.990566F, 0.9718761F, 0.9485137F, 1f);
            }

            if (graphic.color == Color.red)
            {
                graphic.color = new Color(0.870f, 0.330f, 0.23f, 1f);
            }

            graphic.material = mat;
        }

        foreach (TextMeshProUGUI graphic in uiRoot.gameObject.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            if (graphic.color == Color.white)
            {
                graphic.color = new Color(0.990566F, 0.9718761F, 0.9485137F, 1f);
            }

            if (graphic.color == Color.red)
            {
                graphic.color = new Color(0.870f, 0.330f, 0.23f, 1f);
            }
        }

        // Reached only if every step above completed without throwing.
        _initialized = true;
    }

    /// <summary>
    /// Calculates how the light will affect the viewfinder so it doesn't blind it too much.
    /// </summary>
    private float CalculateIntensityAdjustments(Material mat)
    {
        // Returns 1 plus how far the RGB length of _BaseColor falls below 1, ignoring alpha, so
        // the result lies between 1 and 2. For example, RGB (0.3, 0.4, 0) has length 0.5, which
        // gives 1 + 0.5 = 1.5. White has length about 1.73, so the max clamps the gap to 0 and the
        // result is 1. Black gives 2.
        var color = mat.GetColor(BaseColor).PToVec4();
        var v3color = new Vector3(color.x, color.y, color.z);
        var colorIntensity = v3color.magnitude;

        var colorFormulatedIntensity = Mathf.Max(1 - colorIntensity, 0);

        return 1 + colorFormulatedIntensity;
    }

    /// <summary>
    /// Loads a material by asset name from the bundle and logs it. The shader is then looked up
    /// again with Shader.Find under the same name, so the material uses the shader already loaded
    /// under that name instead of the one stored with the bundle.
    /// </summary>
    private Material LoadMaterial(PeakBundle bundle, string matName)
    {
        
        var mat = bundle.LoadAsset<Material>(matName);
        Log.LogInfo($"Loaded material {matName}.");

         // Set new Shaders
         mat.shader = Shader.Find(mat.shader.name);

        return mat;
    }
}
