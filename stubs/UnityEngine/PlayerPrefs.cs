// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keys kept in <persistentDataPath>/PlayerPrefs.json, written on Save() and on quit.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Keys;
        static readonly object s_Lock = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Keys { get { if (s_Keys == null) Reload(); return s_Keys; } }
        public static void Reload()
        {
            lock (s_Lock)
            {
                s_Keys = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return;
                foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                    s_Keys[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.ToObject<int>()
                        : p.Value.Type == JTokenType.Float ? (object)p.Value.ToObject<float>() : p.Value.ToString();
            }
        }
        public static void Save()
        {
            lock (s_Lock)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Keys, Formatting.Indented));
            }
        }

        static void Set(string key, object v) { lock (s_Lock) Keys[key] = v; }
        static object Get(string key) { lock (s_Lock) return Keys.TryGetValue(key, out var v) ? v : null; }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key) is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
        public static bool HasKey(string key) => Get(key) != null;
        public static void DeleteKey(string key) { lock (s_Lock) Keys.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Keys.Clear(); }
    }
}
