// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity core): assets from files under Host.ResourcesPath and prefab builders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            World.SendAssetAwake(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public byte[] bytes { get { return m_bytes; } }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
    }

    public static class Resources
    {
        // Loaded assets stay cached (Unity returns the same asset object on each load) until Host.Reset or UnloadAsset.
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_cache.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
            {
                return cached;
            }
            Object asset = LoadUncached(path, systemTypeInstance);
            if (asset != null && !(asset is GameObject) && !(asset is Component))
            {
                s_cache[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // The asset is loaded during this call, before the request is returned, unlike Unity,
            // which loads it in the background while frames run.
            ResourceRequest request = new ResourceRequest { m_asset = Load<T>(path) };
            AsyncOperation.NextFrame(request);
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<string> paths = new List<string>();
            string dir = Path.Combine(Host.ResourcesPath, path);
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(Host.ResourcesPath, file).Replace('\\', '/');
                    paths.Add(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length));
                }
            }
            foreach (string prefab in World.PrefabPaths)
            {
                if (prefab.StartsWith(path.TrimEnd('/') + "/", StringComparison.Ordinal))
                {
                    paths.Add(prefab);
                }
            }
            paths.Sort(StringComparer.Ordinal);
            List<T> result = new List<T>();
            foreach (string p in paths)
            {
                if (Load(p, typeof(T)) is T asset && !result.Contains(asset))
                {
                    result.Add(asset);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Nothing is unloaded here and the cache is untouched; Unity frees assets that nothing
        /// references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.NextFrame(new AsyncOperation()); }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entries that point at the object are dropped; it is not marked
            // destroyed and stays non-null, whereas Unity unloads it from memory.
            foreach (KeyValuePair<(string, Type), Object> entry in new List<KeyValuePair<(string, Type), Object>>(s_cache))
            {
                if (ReferenceEquals(entry.Value, assetToUnload))
                {
                    s_cache.Remove(entry.Key);
                }
            }
        }

        internal static void Clear() { s_cache.Clear(); }

        static Object LoadUncached(string path, Type type)
        {
            string assetName = path.Substring(path.LastIndexOf('/') + 1);
            GameObject template = World.GetTemplate(path);
            if (template != null)
            {
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    return template;
                }
                return typeof(Component).IsAssignableFrom(type) ? World.GetComponent(template, type) : null;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                // Any component type gets a component on a blank template even with no prefab at
                // the path; Unity returns null for a missing asset.
                return World.GetComponent(World.GetBlankTemplate(path, type), type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                string file = Path.Combine(Host.ResourcesPath, path + ".json");
                if (!File.Exists(file))
                {
                    return null;
                }
                ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = assetName;
                World.SendAssetAwake(so);
                return so;
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindFile(path);
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = assetName };
            }
            if (type == typeof(GameObject))
            {
                Host.WriteLog("prefab " + path + " has no builder");
                return null;
            }
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
            {
                return null;
            }
            // An instance is made even when no file exists, unlike Unity, which returns null.
            Object placeholder = (Object)Activator.CreateInstance(type);
            placeholder.name = assetName;
            return placeholder;
        }

        // The file at path with any extension.
        static string FindFile(string path)
        {
            string full = Path.Combine(Host.ResourcesPath, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            string fileName = Path.GetFileName(full);
            foreach (string file in Directory.GetFiles(dir, fileName + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) == fileName && !file.EndsWith(".meta", StringComparison.Ordinal))
                {
                    return file;
                }
            }
            return null;
        }
    }
}
