// Stand-in for UnityEngine.PlayerPrefs (Unity core): typed keys kept in <Host.DataPath>/playerprefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Read on first use, written on every change; Host.Reset drops the cache so the next use reads the file again.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static PlayerPrefs()
        {
            StandIn.Host.OnReset += () => s_values = null;
        }

        static string FilePath { get { return Path.Combine(StandIn.Host.DataPath, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        JObject root = JObject.Parse(File.ReadAllText(FilePath));
                        foreach (JProperty p in root.Properties())
                        {
                            switch (p.Value.Type)
                            {
                                case JTokenType.Integer: s_values[p.Name] = p.Value.Value<int>(); break;
                                case JTokenType.Float: s_values[p.Name] = p.Value.Value<float>(); break;
                                default: s_values[p.Name] = p.Value.ToString(); break;
                            }
                        }
                    }
                }
                return s_values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Every change is written to disk at once here; Unity keeps changes in memory and
            // writes them on Save or when the application quits.
            Save();
        }

        static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            JObject root = new JObject();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                root[kv.Key] = JToken.FromObject(kv.Value);
            }
            Directory.CreateDirectory(StandIn.Host.DataPath);
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, root.ToString(Formatting.Indented));
            File.Move(tmp, FilePath, true);
        }
    }
}
