// Stand-in for the PeakThings mod, which can't be had here: its plugin, which registers its prefabs
// when its own bundle loads, the camcorder's VideoCamera and the helpers its items carry. The
// prefabs are shaped as this plugin expects them; their materials come from peakthings.peakbundle.
using System;
using System.Collections.Generic;
using BepInEx;
using Evaisa.PeakThings.MonoBehaviours;
using PEAKLib.Core;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using static HostWorld;

namespace Evaisa.PeakThings
{
    [BepInPlugin("evaisa.PeakThings", "PeakThings", "1.0.0")]
    public class PeakThings : BaseUnityPlugin
    {
        public static PeakThings Instance { get; private set; }
        public Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        private void Awake() => Instance = this;

        // The mod's bundle finishes loading after every plugin's Awake.
        private void Start() => BundleLoader.LoadBundleWithName(this, "peakthings.peakbundle", RegisterPrefabs);

        private void RegisterPrefabs(PeakBundle bundle)
        {
            Material Mat(string name) => bundle.LoadAsset<Material>(name + ".mat");
            foreach (var name in new[] { "Mat.3", "Mat.2", "Brass", "Glass", "Smoke" })
            {
                Mat(name).SetColor(Shader.PropertyToID("_Tint"), Color.white);
            }

            foreach (var name in new[] { "TV_Body", "Pillow1", "Pillow2", "Pillow3", "Pillow4", "Box", "Tape" })
            {
                Mat(name).SetTexture(Shader.PropertyToID("_BaseTexture"), new Texture { name = name + "_Albedo" });
            }

            Mat("decal").SetTexture(Shader.PropertyToID("_BaseMap"), new Texture { name = "decal_Albedo" });
            var ui = Mat("UIStencil");
            ui.SetFloat("_Stencil", 1);
            ui.SetFloat("_StencilComp", 3);
            ui.SetFloat("_StencilReadMask", 255);
            ui.SetFloat("_ColorMask", 15);

            prefabs["CamcorderItem"] = Camcorder(Mat, ui);
            prefabs["TVSet"] = TV(Mat, ui);
            var tape = Prefab("TapeRecording");
            tape.AddComponent<Item>().mainRenderer = Mesh<MeshRenderer>("Tape", tape, Mat("Tape"), Mat("decal"), Mat("hamisdecal")).GetComponent<Renderer>();
            prefabs["TapeRecording"] = tape;
            prefabs["Lantern"] = Lantern(Mat);
        }

        private static GameObject Camcorder(Func<string, Material> mat, Material ui)
        {
            var root = Prefab("CamcorderItem");
            var item = root.AddComponent<Item>();
            var video = root.AddComponent<VideoCamera>();
            video.findCameraSounds = new SoundEffect { name = "FindCameraBleep" };
            video.bleepInterval = 1f;
            video.dontBeepUntil = 0.5f;
            Mesh<SkinnedMeshRenderer>("Hand", root, mat("Glass"));
            video.m_camera = Node("Camera", Node("CameraHolder", root)).AddComponent<Camera>();
            video.m_camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
            item.mainRenderer = Mesh<MeshRenderer>("Body", root, mat("Mat.3")).GetComponent<Renderer>();
            var model = Node("Model", root);
            Node("Strap", model);
            var parts = Node("Parts", model);
            var lights = Node("Lights", parts);
            Node("RecordLight", Mesh<MeshRenderer>("RecordBulb", lights, mat("Mat.5"))).AddComponent<Light>().enabled = false;
            var findMeBulb = Mesh<MeshRenderer>("FindMeBulb", Node("FindMe", lights), mat("FindMeLight"));
            video.findMeLight = Node("FindMeLight", findMeBulb).AddComponent<Light>();
            video.findMeLight.enabled = false;
            Mesh<MeshRenderer>("Lens", parts, mat("Mat"));
            Mesh<MeshRenderer>("Frame", parts, mat("Mat.2"));
            Mesh<MeshRenderer>("Flash", parts, mat("Mat.4"));
            var viewfinder = Node("Viewfinder", parts);
            Node("ViewfinderLight", Mesh<MeshRenderer>("ViewfinderBulb", Node("Hud", viewfinder), mat("Mat.5"))).AddComponent<Light>().enabled = false;
            Mesh<MeshRenderer>("Hinge", viewfinder, mat("Mat.2"));
            Mesh<MeshRenderer>("Screen", viewfinder, mat("Screen"));
            Ui(root, ui);
            return root;
        }

        private static GameObject TV(Func<string, Material> mat, Material ui)
        {
            var root = Prefab("TVSet");
            Mesh<MeshRenderer>("Body", root, mat("TV_Body"));
            Mesh<MeshRenderer>("Pillows", root, mat("Pillow1"), mat("Pillow2"), mat("Pillow3"), mat("Pillow4"));
            Mesh<MeshRenderer>("Box", root, mat("Box"));
            foreach (var name in new[] { "Antenna", "Stand", "Knobs", "Cable" }) Node(name, root);
            var screen = Node("Screen", root);
            Node("Glass", screen);
            Ui(screen, ui);
            return root;
        }

        // The one item that the plugin optimises but does not restyle.
        private static GameObject Lantern(Func<string, Material> mat)
        {
            var root = Prefab("Lantern");
            root.AddComponent<Item>().mainRenderer = Mesh<MeshRenderer>("Body", root, mat("Brass")).GetComponent<Renderer>();
            Mesh<MeshRenderer>("Glass", root, mat("Glass"));
            Mesh<SkinnedMeshRenderer>("Flame", root, mat("Glass"));
            Mesh<SkinnedMeshRenderer>("Hand", root, mat("Brass"));
            Mesh<MeshRenderer>("Smoke", root, mat("Smoke"));
            Mesh<MeshRenderer>("Handle", root, mat("Wood"));
            return root;
        }
    }
}

namespace Evaisa.PeakThings.MonoBehaviours
{
    public class VideoCamera : MonoBehaviour
    {
        public Camera m_camera;
        public Light findMeLight;
        public SoundEffect findCameraSounds;
        public float bleepInterval;
        public float dontBeepUntil;

        // The mod sets its camcorder up here; Patchers.CameraPatcher runs after it.
        private void Start() { }
    }

    public class ItemOptimizer : MonoBehaviour
    {
        public Item item;
    }

    public class PhotonCleanupHelper : MonoBehaviour { }
}
