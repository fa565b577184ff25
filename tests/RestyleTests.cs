/*
 * Tests on the shared Host check what the plugin set up when it started. It loaded the UI material
 * and patched VideoCamera.Start and CameraQuad.Start. Renderer layer masks gain layers 26 and 28
 * on each level load. The camcorder patch waits for its prefab and runs once. The tests also check
 * how the camcorder, TV and tape are restyled and which items get an ItemOptimizer. Counts and
 * order are read from the console log the Host captures, so repeated work shows up as repeated
 * lines.
 */
using System.Linq;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using HarmonyLib;
using PEAKLib.Core;
using PeakThingsCameraMaterialPatch;
using PeakThingsCameraMaterialPatch.Behaviour;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Host;

[Collection("Host")]
public class RestyleTests(Host host)
{
    private static readonly int BaseTexture = Shader.PropertyToID("_BaseTexture");

    [Fact]
    public void StartLoadsTheBundleRegistersBothPatchesAndSaysSo()
    {
        // The UI material must be NewUI drawn with Unity's UI/Default shader.
        Assert.Equal("NewUI", Plugin.UIMaterial.name);
        Assert.Same(Shader.Find("UI/Default"), Plugin.UIMaterial.shader);
        // Owners lists the Harmony IDs that patched a method, so the plugin's Id must appear for
        // both Start methods.
        Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(VideoCamera), "Start")).Owners);
        Assert.Contains(Plugin.Id, Harmony.GetPatchInfo(AccessTools.Method(typeof(CameraQuad), "Start")).Owners);
        // Exactly one load message shows Start ran once despite several level loads.
        Assert.Equal(1, host.Count("Plugin PeakThingsCameraMaterialPatch is loaded!"));
    }

    [Fact]
    public void EachLevelLoadAddsLayers26And28ToEveryRendererMask()
    {
        // Assert.Single also requires exactly one renderer data asset to exist.
        var data = Assert.Single(Resources.FindObjectsOfTypeAll<UniversalRendererData>());
        // Resetting all masks to 1 isolates what one level load adds: 1 | 1 << 26 | 1 << 28 is 1 +
        // 67108864 + 268435456 = 335544321.
        data.opaqueLayerMask = data.transparentLayerMask = data.prepassLayerMask = 1;
        HostWorld.LoadRainStorm();
        Assert.All(new[] { data.opaqueLayerMask, data.transparentLayerMask, data.prepassLayerMask },
            mask => Assert.Equal(1 | 1 << 26 | 1 << 28, mask.value));
    }

    [Fact]
    public void ThePatchWaitsForTheCamcorderPrefabAndRunsOnce()
    {
        int waiting = host.Log.IndexOf("Waiting for the prefab to load...");
        // InRange needs the waiting line to be present (index at least 0) and to come no later
        // than the replacement line.
        Assert.InRange(waiting, 0, host.Log.IndexOf("Replacing the prefab's material."));
        // Reloading the bundle and loading another level must not trigger a second replacement.
        BundleLoader.LoadBundleWithName(PeakThings.Instance, "peakthings.peakbundle", _ => { });
        HostWorld.LoadRainStorm();
        Assert.Equal(1, host.Count("Replacing the prefab's material."));
    }

    [Fact]
    public void TheCamcorderIsRestyledAndWired()
    {
        var prefab = Prefab("CamcorderItem");
        var parts = prefab.transform.GetChild(3).GetChild(1);
        // Reading .material returns an instance, which is where the "(Clone)" suffix comes from.
        Assert.Equal("NewCameraBody(Clone)", prefab.GetComponent<Item>().mainRenderer.material.name);
        Assert.Equal("NewCameraViewfinder(Clone)", parts.GetChild(4).GetChild(2).GetComponent<Renderer>().material.name);
        // A missing Screen material is logged once and skipped, and the rest of the restyle still
        // runs.
        Assert.Equal(1, host.Count("Can't find material 'Screen' in camera materials list. Skipping..."));

        var images = prefab.transform.GetChild(4).GetComponentsInChildren<Image>(true);
        // The four images keep this order, and each one gets its own NewUI instance with these
        // stencil values.
        Assert.Equal([OffWhite, Orange, Blue, Grey], images.Select(i => i.color));
        Assert.All(images, i => Assert.Equal(("NewUI(Clone)", 1f, 3f, 15f),
            (i.material.name, i.material.GetFloat("_Stencil"), i.material.GetFloat("_StencilComp"), i.material.GetFloat("_ColorMask"))));
        Assert.Equal([OffWhite, Orange], prefab.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.color));

        var video = prefab.GetComponent<VideoCamera>();
        // The camera's volume trigger is set to its parent transform.
        Assert.Same(video.m_camera.transform.parent, video.m_camera.GetComponent<UniversalAdditionalCameraData>().volumeTrigger);
        var blipper = prefab.GetComponent<BlipperController>();
        // BlipperController must mirror VideoCamera's find-me fields and hold the prefab's Item.
        Assert.Equal((video.findMeLight, video.findCameraSounds, video.bleepInterval, video.dontBeepUntil, prefab.GetComponent<Item>()),
            (blipper.findMeLight, blipper.findCameraSounds, blipper.bleepInterval, blipper.dontBeepUntil, blipper.item));
        foreach (var bulb in new[] { parts.GetChild(0).GetChild(0), parts.GetChild(4).GetChild(0).GetChild(0) })
        {
            // Each record bulb's renderer is wired to the CameraBlipsController on its first
            // child.
            Assert.Same(bulb.GetComponent<Renderer>(), bulb.GetChild(0).GetComponent<CameraBlipsController>().RendererToLightUp);
        }

        var findMe = video.findMeLight.GetComponent<FindMeBlipsController>();
        Assert.Same(video.findMeLight, findMe.lightToCheck);
        Assert.Same(video.findMeLight.transform.parent.GetComponent<Renderer>(), findMe.RendererToLightUp);
        // The find-me intensity is compared within 0.001.
        Assert.Equal(1.134f, findMe.intensityAdjustments, 0.001f);
    }

    [Fact]
    public void TheTvIsRestyledKeepingItsTextures()
    {
        var pillows = host.TV.transform.GetChild(1).GetComponent<Renderer>().materials;
        // Pillows switch to the New materials but keep their original albedo textures under
        // _BaseTexture.
        Assert.Equal(["NewPillow1", "NewPillow2", "NewPillow3", "NewPillow4"], pillows.Select(m => Plugin.CleanedName(m.name)));
        Assert.Equal(["Pillow1_Albedo", "Pillow2_Albedo", "Pillow3_Albedo", "Pillow4_Albedo"], pillows.Select(m => m.GetTexture(BaseTexture).name));

        var ui = host.TV.transform.GetChild(7).GetChild(1);
        var images = ui.GetComponentsInChildren<Image>(true);
        // The TV's third image gets its own colour, unlike the camcorder's blue.
        Assert.Equal([OffWhite, Orange, new Color(0.33f, 0.27f, 0.58f, 1), Grey], images.Select(i => i.color));
        Assert.All(images, i => Assert.Equal(("NewUI(Clone)", 1f), (i.material.name, i.material.GetFloat("_Stencil"))));
        Assert.Equal([OffWhite, Orange], ui.GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.color));
    }

    [Fact]
    public void TheTapeKeepsItsBaseTextureElseItsBaseMap()
    {
        var materials = host.Tape.GetComponent<Item>().mainRenderer.materials;
        Assert.Equal(["NewTape", "NewTapeDecal", "NewTapeHamisDecal"], materials.Select(m => Plugin.CleanedName(m.name)));
        // The null-conditional turns a material with no _BaseTexture into a null entry, which the
        // third position expects.
        Assert.Equal(["Tape_Albedo", "decal_Albedo", null], materials.Select(m => m.GetTexture(BaseTexture)?.name));
    }

    [Fact]
    public void EveryItemIsOptimisedWithItsTintRenderersOnly()
    {
        var lantern = Prefab("Lantern");
        var item = lantern.GetComponent<Item>();
        Assert.NotNull(lantern.GetComponent<PhotonCleanupHelper>());
        Assert.Same(item, lantern.GetComponent<ItemOptimizer>().item);
        // The names are sorted so the check doesn't depend on the order of addtlRenderers.
        Assert.Equal(["Flame", "Glass"], item.addtlRenderers.Select(r => r.name).OrderBy(n => n));
        Assert.All(new[] { "CamcorderItem", "TapeRecording" }, name => Assert.NotNull(Prefab(name).GetComponent<ItemOptimizer>()));
        // The TV set gets no ItemOptimizer, unlike the camcorder and tape.
        Assert.Null(Prefab("TVSet").GetComponent<ItemOptimizer>());
    }
}
