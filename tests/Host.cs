using System;
using System.IO;
using System.Linq;
using Evaisa.PeakThings;
using Evaisa.PeakThings.MonoBehaviours;
using PeakThingsCameraMaterialPatch;
using PeakThingsCameraMaterialPatch.Behaviour;
using PEAKLib.Core;
using UnityEngine;
using Object = UnityEngine.Object;

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<Host> { }

/// <summary>
/// The plugin's statics make it loadable once a process, so every test shares this one load: the
/// host loads PeakThings and the plugin, a carried camcorder starts as the level loads, a rain storm
/// comes with a later level, and then a camcorder, a TV and a tape are spawned.
/// </summary>
public sealed class Host
{
    public static readonly Color OffWhite = new(0.990566f, 0.9718761f, 0.9485137f, 1f);
    public static readonly Color Orange = new(0.870f, 0.330f, 0.23f, 1f);
    public static readonly Color Blue = new(0, 0.1493f, 1, 1);
    public static readonly Color Grey = new(0.5f, 0.5f, 0.5f, 1);

    private readonly StringWriter _log = new();
    public readonly GameObject Carried, Camcorder, TV, Tape;
    public readonly string[] PrefabOverlaysBeforeStorm, PrefabOverlaysAfterStorm;

    public Host()
    {
        Console.SetOut(_log);
        HostWorld.StartGame();
        HostWorld.LoadPlugin<PeakThings>();
        // The plug-in's find-me bulb is grey, unlike its other bulbs, so each bulb's glow comes from its own colour.
        BundleLoader.OnBundleLoaded += bundle => bundle.LoadAsset<Material>("NewCameraFindMe.mat")?.SetColor(Shader.PropertyToID("_BaseColor"), Grey);
        HostWorld.LoadPlugin<Plugin>();
        HostWorld.Step();
        Carried = Spawn("CamcorderItem");
        HostWorld.LoadLevel();
        HostWorld.Step();
        PrefabOverlaysBeforeStorm = Overlays(Prefab("CamcorderItem"));
        HostWorld.LoadRainStorm();
        HostWorld.Step();
        PrefabOverlaysAfterStorm = Overlays(Prefab("CamcorderItem"));
        Camcorder = Spawn("CamcorderItem");
        TV = Spawn("TVSet");
        Tape = Spawn("TapeRecording");
        HostWorld.Step();
    }

    public string Log => _log.ToString();

    public int Count(string line) => Log.Split(line).Length - 1;

    public static GameObject Prefab(string name) => PeakThings.Instance.prefabs[name];

    public static GameObject Spawn(string name) => Object.Instantiate(Prefab(name));

    public static string[] Overlays(GameObject camcorder) =>
        camcorder.GetComponent<VideoCamera>().m_camera.GetComponentsInChildren<VideoCameraQuad>(true).Select(q => q.name).ToArray();
}
