// Stand-in for the Unity engine, not the engine: asset bundles read from the stand-in's text format, and
// the manifest that the platform bundle holds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        readonly string[] m_Entries;

        internal AssetBundle(string[] entries)
        {
            m_Entries = entries;
            s_Loaded.Add(this);
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            if (type == typeof(AssetBundleManifest))
                return new AssetBundleRequest(new AssetBundleManifest(m_Entries));
            if (Array.IndexOf(m_Entries, name) < 0)
                return new AssetBundleRequest(null);
            // Any name listed in the bundle gives a new, empty instance of the requested type,
            // unlike Unity, which returns the asset stored in the bundle.
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return new AssetBundleRequest(asset);
        }

        /// <summary>
        /// The flag is ignored here, unlike Unity, where true also destroys the objects already
        /// loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
        }

        internal static bool AnyLoadedHolds(string name)
        {
            return s_Loaded.Exists(x => Array.IndexOf(x.m_Entries, name) >= 0);
        }
    }

    // Each entry reads "<bundle> <hash> [<direct dependency> ...]".
    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> m_Bundles = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string[] entries)
        {
            foreach (string entry in entries)
            {
                string[] parts = entry.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                m_Bundles[parts[0]] = parts;
            }
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> found = new List<string>();
            Stack<string> open = new Stack<string>();
            open.Push(assetBundleName);
            while (open.Count > 0)
            {
                string[] parts;
                if (!m_Bundles.TryGetValue(open.Pop(), out parts))
                    continue;
                for (int i = 2; i < parts.Length; i++)
                {
                    if (parts[i] != assetBundleName && !found.Contains(parts[i]))
                    {
                        found.Add(parts[i]);
                        open.Push(parts[i]);
                    }
                }
            }
            return found.ToArray();
        }

        public string[] GetAllAssetBundlesWithVariant()
        {
            List<string> names = new List<string>();
            foreach (string name in m_Bundles.Keys)
            {
                if (name.Contains('.'))
                    names.Add(name);
            }
            return names.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            string[] parts;
            return new Hash128(m_Bundles.TryGetValue(assetBundleName, out parts) && parts.Length > 1 ? parts[1] : "");
        }
    }

    public struct Hash128
    {
        readonly string m_Hash;

        public Hash128(string hash)
        {
            m_Hash = hash;
        }
    }
}
