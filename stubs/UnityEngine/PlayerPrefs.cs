// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keys kept in <persistentDataPath>/PlayerPrefs.json, written on Save() and on quit.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's PlayerPrefs, this class has a Reload method; it reads the file again, so any
    /// key set or deleted since the last Save is lost.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Keys;
        static readonly object s_Lock = new object();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        // loaded on first use
        static Dictionary<string, string> Keys { get { if (s_Keys == null) Reload(); return s_Keys; } }
        public static void Reload()
        {
            lock (s_Lock)
                s_Keys = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }
        public static void Save()
        {
            lock (s_Lock)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Keys, Formatting.Indented));
            }
        }

        public static void SetString(string key, string value) { lock (s_Lock) Keys[key] = value ?? ""; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Keys.TryGetValue(key, out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { lock (s_Lock) return Keys.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) Keys.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Keys.Clear(); }
    }
}
