// Stand-in for PEAKLib.Core's bundle loading, which can't be had here. A bundle is a text file beside
// the plugin's assembly, one material asset a line: "<asset file name><tab><shader name>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PEAKLib.Core
{
    public class PeakBundle
    {
        private readonly Dictionary<string, Object> _assets;

        internal PeakBundle(string path) =>
            _assets = File.ReadLines(path).Select(line => line.Split('\t')).ToDictionary(
                fields => fields[0],
                fields => (Object)new Material(new Shader(fields[1])) { name = Path.GetFileNameWithoutExtension(fields[0]) });

        // An asset that the bundle lacks loads as null.
        public T LoadAsset<T>(string name) where T : Object => _assets.TryGetValue(name, out var asset) ? asset as T : null;
    }

    public static class BundleLoader
    {
        public static event Action<PeakBundle> OnBundleLoaded;

        public static void LoadBundleWithName(BaseUnityPlugin plugin, string fileName, Action<PeakBundle> onLoaded)
        {
            var bundle = new PeakBundle(Path.Combine(Path.GetDirectoryName(plugin.GetType().Assembly.Location), fileName));
            onLoaded(bundle);
            OnBundleLoaded?.Invoke(bundle);
        }
    }
}
