// The host's part, as BepInEx and the game play it around the plugin: loads PeakThings and then the
// plugin, loads the level, spawns a camcorder, a TV and a tape, steps frames and prints what the
// plugin changed.
using System;
using System.Linq;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using PeakThingsCameraMaterialPatch;
using PeakThingsCameraMaterialPatch.Behaviour;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

HostWorld.StartGame();
HostWorld.LoadPlugin<PeakThings>();
HostWorld.LoadPlugin<Plugin>();
HostWorld.Step();

// The player's camcorder starts as the level loads; a rain storm comes with a later level.
var prefabs = PeakThings.Instance.prefabs;
var carried = Object.Instantiate(prefabs["CamcorderItem"]);
HostWorld.LoadLevel();
HostWorld.Step();
HostWorld.LoadRainStorm();
HostWorld.Step();

var camcorder = Object.Instantiate(prefabs["CamcorderItem"]);
var tv = Object.Instantiate(prefabs["TVSet"]);
var tape = Object.Instantiate(prefabs["TapeRecording"]);
HostWorld.Step();

var baseTexture = Shader.PropertyToID("_BaseTexture");
foreach (var data in Resources.FindObjectsOfTypeAll<UniversalRendererData>())
{
    Console.WriteLine($"\n{data.name}: opaque {data.opaqueLayerMask.value:X8}, transparent {data.transparentLayerMask.value:X8}, prepass {data.prepassLayerMask.value:X8}");
}

foreach (var item in new[] { camcorder, tv, tape })
{
    Console.WriteLine($"\n{item.name}");
    foreach (var rend in item.GetComponentsInChildren<Renderer>(true))
    {
        var materials = rend.materials.Select(m => $"{m.name} [{m.shader.name}] {m.GetTexture(baseTexture)?.name}");
        Console.WriteLine($"  {rend.name}: {string.Join(", ", materials)}");
    }

    foreach (var image in item.GetComponentsInChildren<Image>(true))
    {
        Console.WriteLine($"  Image {image.color} {image.material.name}, stencil {image.material.GetFloat("_Stencil")}");
    }

    foreach (var text in item.GetComponentsInChildren<TextMeshProUGUI>(true)) Console.WriteLine($"  Text {text.color}");
}

Console.WriteLine();
foreach (var pair in prefabs.Where(p => p.Value.GetComponent<Item>() is not null))
{
    Console.WriteLine($"{pair.Key} addtlRenderers: {string.Join(", ", pair.Value.GetComponent<Item>().addtlRenderers.Select(r => r.name))}");
}

var mainCamera = MainCamera.instance.cam;
foreach (var video in new[] { carried, camcorder }.Select(c => c.GetComponent<VideoCamera>()))
{
    video.m_camera.transform.position = new Vector3(1, 2, 3);
    video.m_camera.transform.forward = new Vector3(1, 0, 0);
}

HostWorld.Step();
foreach (var (label, video) in new[] { ("Carried camcorder", carried), ("Spawned camcorder", camcorder) }.Select(p => (p.Item1, p.Item2.GetComponent<VideoCamera>())))
{
    Console.WriteLine($"\n{label}: occlusion culling {video.m_camera.useOcclusionCulling} (main camera {mainCamera.useOcclusionCulling})");
    foreach (var quad in video.m_camera.GetComponentsInChildren<VideoCameraQuad>(true))
    {
        Console.WriteLine($"  overlay {quad.name} on layer {quad.gameObject.layer} at {quad.transform.position}, {quad.distance} in front");
    }
}

// The player holds the carried camcorder; the spawned one lies on the ground and blinks. Its record
// light goes on after a second, as when recording starts.
carried.GetComponent<Item>().isHeld = true;
var lying = camcorder.GetComponent<VideoCamera>();
var findMeBulb = lying.findMeLight.transform.parent.GetComponent<Renderer>();
var recordLight = camcorder.transform.GetChild(3).GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Light>();
var recordBulb = recordLight.transform.parent.GetComponent<Renderer>();
var bleeps = lying.findCameraSounds.playedAt;
var bleepsBefore = bleeps.Count;
Console.WriteLine();
for (int frame = 0; frame < 120; frame += 5)
{
    recordLight.enabled = frame >= 60;
    Console.WriteLine($"t={Time.time:F2}s find-me light {(lying.findMeLight.enabled ? "on " : "off")}, bulb glowing {findMeBulb.material.IsKeywordEnabled("_EMISSION"),-5}, " +
                      $"record bulb glowing {recordBulb.material.IsKeywordEnabled("_EMISSION"),-5}, bleeps {bleeps.Count - bleepsBefore}");
    HostWorld.Step(5);
}
