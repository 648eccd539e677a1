// Stand-in for UnityEngine.Resources (Unity engine): text files from <app>/Resources/<path>.*; any other asset is a blank open placeholder
// (with the children listed, one path a line, in <path>.prefab.txt where the game counts a prefab's children; "-path": inactive, "path +Type": with that component).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static string FindFile(string path)
        {
            var full = Path.Combine(Root, path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            string key = type.Name + ":" + path;
            if (s_Loaded.TryGetValue(key, out var o) && o) return o;
            // Unlike Unity, which returns null when no asset is at the path, only text assets need
            // a file here; GameObjects, components, textures and materials are made blank whether
            // or not a file exists.
            var file = FindFile(path);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            else if (type.IsAssignableFrom(typeof(GameObject)))
            {
                var go = new GameObject(Path.GetFileName(path), true) { IsOpen = true };
                var listing = Path.Combine(Root, path + ".prefab.txt");
                if (File.Exists(listing))
                    foreach (var line in File.ReadAllLines(listing))
                        if (line.Trim().Length > 0 && !line.StartsWith("//"))
                        {
                            // "-path": the object starts inactive in the prefab; "path +Type": it carries that component
                            var parts = line.Trim().TrimStart('-').Split(" +");
                            var child = go.transform.Find(parts[0].Trim());
                            if (line.StartsWith("-")) child.gameObject.SetActive(false);
                            foreach (var typeName in parts.Skip(1))
                                child.gameObject.AddComponent(AppDomain.CurrentDomain.GetAssemblies()
                                    .Select(a => a.GetType(typeName.Trim())).First(t => t != null));
                        }
                o = go;
            }
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                o = new GameObject(Path.GetFileName(path), true) { IsOpen = true }.GetComponent(type);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(2, 2) { name = Path.GetFileName(path) };
            else if (type == typeof(Material)) o = new Material { name = Path.GetFileName(path) };
            else return null;
            s_Loaded[key] = o;
            return o;
        }
        /// <summary>
        /// Nothing is unloaded, and the cache keeps every loaded object; Unity frees unreferenced
        /// assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }
}
