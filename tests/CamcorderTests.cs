/*
 * Tests on the one shared Host check the camcorder's own camera. It must copy the main camera's
 * culling and URP settings. Its overlay quads are cloned as their scene quads start, and rain
 * arrives only with the storm level. The clones must follow the camcorder's camera and mirror the
 * live fog and anti-VFX effects. A lying camcorder blinks and bleeps while a held one stays quiet,
 * and bulbs glow only while their lights are on. Most tests change shared objects, step HostWorld
 * so Update-driven copying runs, and then read the result.
 */
using System.Linq;
using Evaisa.PeakThings.MonoBehaviours;
using PeakThingsCameraMaterialPatch.Behaviour;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Zorro.Core;
using static Host;

/// <summary>
/// The collection gives every test the same Host instance, so changes one test makes to the
/// camcorder or scene objects stay visible to the others.
/// </summary>
[Collection("Host")]
public class CamcorderTests(Host host)
{
    private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    [Fact]
    public void AStartingCamcorderTakesTheMainCameraSettingsAndTheOverlays()
    {
        var main = MainCamera.instance.cam;
        var mainData = main.GetComponent<UniversalAdditionalCameraData>();
        var camera = host.Carried.GetComponent<VideoCamera>().m_camera;
        var data = camera.GetComponent<UniversalAdditionalCameraData>();
        Assert.Equal(main.useOcclusionCulling, camera.useOcclusionCulling);
        // Comparing two tuples checks all six URP fields in one assert; VolumeStack has no
        // equality of its own, so the camcorder must hold the very same stack object as the main
        // camera.
        Assert.Equal((mainData.volumeLayerMask.value, mainData.volumeStack, mainData.requiresColorOption, mainData.requiresColorTexture, mainData.requiresDepthOption, mainData.requiresDepthTexture),
            (data.volumeLayerMask.value, data.volumeStack, data.requiresColorOption, data.requiresColorTexture, data.requiresDepthOption, data.requiresDepthTexture));

        // The camcorder carried since before the level load holds only the first three overlays;
        // the next assert ties these to the prefab's own order.
        Assert.Equal(["FogQuad(Clone)", "FogSphere(Clone)", "WindQuad(Clone)"], Overlays(host.Carried));
        // Every cloned quad must sit on layer 26 and render for this camcorder's camera rather
        // than the main one.
        Assert.All(camera.GetComponentsInChildren<VideoCameraQuad>(true), quad => Assert.Equal((26, camera), (quad.gameObject.layer, quad.cam)));
        Assert.Equal(["FogQuad(Clone)", "FogSphere(Clone)", "WindQuad(Clone)"], host.PrefabOverlaysBeforeStorm.Take(3));
    }

    [Fact]
    public void OverlaysComeWhenTheirQuadsStartAndOnlyTheRainStormBringsRain()
    {
        // The rain lookup fails and is logged at least once before the storm level brings a rain
        // quad.
        Assert.True(host.Count("Can't find any rain quad.") > 0);
        Assert.Equal(["FogQuad(Clone)", "FogSphere(Clone)", "WindQuad(Clone)", "AntiSVFX(Clone)"], host.PrefabOverlaysBeforeStorm);
        // The storm only appends RainStormQuad; the spread keeps the earlier four in their order.
        Assert.Equal([.. host.PrefabOverlaysBeforeStorm, "RainStormQuad(Clone)"], host.PrefabOverlaysAfterStorm);
        Assert.Equal(host.PrefabOverlaysAfterStorm, Overlays(host.Camcorder));
        var camera = host.Camcorder.GetComponent<VideoCamera>().m_camera;
        Assert.All(camera.GetComponentsInChildren<VideoCameraQuad>(true), quad => Assert.Equal((26, camera), (quad.gameObject.layer, quad.cam)));
        // None of the clones may keep a CameraQuad component, only VideoCameraQuad.
        Assert.Empty(camera.GetComponentsInChildren<CameraQuad>(true));
    }

    [Fact]
    public void OverlaysFollowTheCamcorderCameraAndTheLiveEffects()
    {
        var camera = host.Camcorder.GetComponent<VideoCamera>().m_camera;
        camera.transform.position = new Vector3(1, 2, 3);
        // With forward along +Y, a quad placed at its distance ahead lands at (1, 2 + distance,
        // 3), e.g. distance 5 gives (1, 7, 3).
        camera.transform.forward = new Vector3(0, 1, 0);
        // Changing the scene sphere's shared material must show up in the clone's material after
        // one step.
        Singleton<OrbFogHandler>.Instance.sphere.GetComponent<Renderer>().sharedMaterial.SetFloat("_Density", 0.8f);
        var antiSVFX = GUIManager.instance.antiSVFX;
        var mainTexture = new Texture();
        antiSVFX.renderer.sharedMaterial.SetTexture(MainTex, mainTexture);
        antiSVFX.gameObject.SetActive(true);
        HostWorld.Step();

        Assert.All(camera.GetComponentsInChildren<VideoCameraQuad>(true),
            quad => Assert.Equal((1f, 2 + quad.distance, 3f), (quad.transform.position.x, quad.transform.position.y, quad.transform.position.z)));
        Assert.Equal(0.8f, camera.GetComponentInChildren<FogSphereCloner>().rend.material.GetFloat("_Density"));
        var antiFX = camera.GetComponentInChildren<AntiFXCloner>().rend;
        Assert.Equal((mainTexture, true), (antiFX.material.GetTexture(MainTex), antiFX.enabled));
        // Hiding the source must disable the clone's renderer on the next step.
        antiSVFX.gameObject.SetActive(false);
        HostWorld.Step();
        Assert.False(antiFX.enabled);
    }

    [Fact]
    public void AnUnheldCamcorderBlinksAndBleepsFromDontBeepUntilOnAndAHeldOneDoesNot()
    {
        var lying = Spawn("CamcorderItem");
        var held = Spawn("CamcorderItem");
        // Different x positions let playedAt tell which camcorder bleeped.
        lying.transform.position = new Vector3(5, 0, 0);
        held.transform.position = new Vector3(6, 0, 0);
        held.GetComponent<Item>().isHeld = true;
        lying.GetComponent<BlipperController>().dontBeepUntil = Time.time + 0.1f;
        var findMeLight = lying.GetComponent<VideoCamera>().findMeLight;
        var played = lying.GetComponent<VideoCamera>().findCameraSounds.playedAt;
        int Bleeps(float x) => played.Count(at => at.x == x);

        // Four steps stay before dontBeepUntil and six pass it, so the first bleep and light come
        // between them; ten more steps turn the light off, and forty-five more bring a second
        // bleep.
        HostWorld.Step(4);
        Assert.Equal((0, false), (Bleeps(5), findMeLight.enabled));
        HostWorld.Step(2);
        Assert.Equal((1, true), (Bleeps(5), findMeLight.enabled));
        HostWorld.Step(10);
        Assert.Equal((1, false), (Bleeps(5), findMeLight.enabled));
        HostWorld.Step(45);
        Assert.Equal(2, Bleeps(5));
        // The held camcorder never bleeps or lights its find-me bulb.
        Assert.Equal((0, false), (Bleeps(6), held.GetComponent<VideoCamera>().findMeLight.enabled));
    }

    [Fact]
    public void BulbsGlowWhileTheirLightsAreOn()
    {
        var camcorder = Spawn("CamcorderItem");
        // The blipper is disabled so it can't toggle the find-me light while the test sets it by
        // hand.
        camcorder.GetComponent<BlipperController>().enabled = false;
        var parts = camcorder.transform.GetChild(3).GetChild(1);
        // Two record lights reached by child indices plus the find-me light; each bulb is the
        // renderer on its light's parent.
        var lights = new[] { parts.GetChild(0).GetChild(0).GetChild(0), parts.GetChild(4).GetChild(0).GetChild(0).GetChild(0) }
            .Select(t => t.GetComponent<Light>()).Append(camcorder.GetComponent<VideoCamera>().findMeLight).ToArray();
        var bulbs = lights.Select(light => light.transform.parent.GetComponent<Renderer>().material).ToArray();
        bulbs[0].SetColor(BaseColor, new Color(0.5f, 0, 0, 1));
        var record = lights[0].GetComponent<CameraBlipsController>();

        foreach (var light in lights) light.enabled = true;
        HostWorld.Step();
        Assert.All(bulbs, bulb => Assert.True(bulb.IsKeywordEnabled("_EMISSION")));
        // Emission is base colour times intensityAdjustments; Color times a float scales alpha
        // too, so (0.5, 0, 0, 1) * 2 gives (1, 0, 0, 2).
        Assert.Equal(new Color(0.5f, 0, 0, 1) * record.intensityAdjustments, bulbs[0].GetColor(EmissionColor));
        Assert.Equal(2, record.intensityAdjustments);

        foreach (var light in lights) light.enabled = false;
        HostWorld.Step();
        Assert.All(bulbs, bulb => Assert.False(bulb.IsKeywordEnabled("_EMISSION")));
    }
}
