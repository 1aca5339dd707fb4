// Stands in for the Unity engine: Resources (text assets read from src/Resources; other assets are blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
        static string folder;

        // $GAME_RESOURCES_DIR, else src/Resources found by walking up from the current directory and from the program's directory.
        internal static string Folder
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(env)) return env;
                if (folder != null) return folder;
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "src", "Resources"))) return folder = Path.Combine(d.FullName, "src", "Resources");
                return folder = "";
            }
        }

        internal static void Forget() { placeholders.Clear(); }

        static string TextFile(string path)
        {
            if (Folder == "") return null;
            string basePath = Path.Combine(Folder, path.Replace('\\', '/'));
            return textExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
        }

        static string NameOf(string path) => path.Replace('\\', '/').Split('/').Last();

        static Object Placeholder(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (placeholders.TryGetValue(key, out Object made) && made) return made;
            string n = NameOf(path);
            Object asset;
            if (type == typeof(Sprite)) { var sprite = Sprite.Blank(); sprite.texture.name = n; asset = sprite; }
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = new Texture2D(64, 64);
            else if (type == typeof(AudioClip)) asset = AudioClip.Blank(n);
            else if (type == typeof(Font)) asset = new Font(n);
            else if (type == typeof(Material)) asset = new Material((Shader)null);
            else if (type == typeof(GameObject) || type == typeof(Object)) asset = EngineHost.MakePrefab(n);
            else if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)Placeholder(path, typeof(GameObject))).GetComponent(type);
            else return null;
            asset.name = n;
            placeholders[key] = asset;
            return asset;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                string file = TextFile(path);
                // Each call builds a new TextAsset, unlike Unity, which returns the same instance
                // for a path while it stays loaded.
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = NameOf(path) };
                if (systemTypeInstance == typeof(TextAsset)) return null;
            }
            // Any path without a text file gets a blank placeholder for the types Placeholder
            // knows, unlike Unity, which returns null when nothing exists at the path.
            return Placeholder(path, systemTypeInstance);
        }
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The load runs at once and the request is already complete on return, unlike Unity,
            // which finishes it over later frames.
            var request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }

        // Every file in the folder src/Resources/<path> gives one asset: a text asset or a placeholder named after the file.
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Folder == "" ? null : Path.Combine(Folder, path.Replace('\\', '/'));
            if (dir == null || !Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.Combine(path, Path.GetRelativePath(dir, f)))
                .Select(p => Load(p.Substring(0, p.Length - Path.GetExtension(p).Length), systemTypeInstance))
                .Where(o => o != null && systemTypeInstance.IsInstanceOfType(o)).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType(typeof(T), true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
