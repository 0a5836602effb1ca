// Stand-in for the Unity engine: Application, Screen, PlayerPrefs and Resources (headless).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android }

    public enum NetworkReachability { NotReachable }

    public static class Application
    {
        internal static readonly List<string> OpenedUrls = new List<string>();
        internal static bool QuitRequested;

        /// <summary>
        /// The platform is fixed at Android in this stub, while Unity reports the platform the game
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        // This machine has no network.
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }

        // The level changes at the end of the frame.
        public static void LoadLevel(int index) { World.PendingLevel = index; }

        /// <summary>
        /// The link is only recorded for the host here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); }

        // The engine saves the settings as it quits.
        public static void Quit()
        {
            QuitRequested = true;
            PlayerPrefs.Save();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is a fixed 1920 by 1080 here, unlike Unity, which reports the real display.
        /// </summary>
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        internal static string FilePath;

        public static bool HasKey(string key) { return _values.ContainsKey(key); }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue) { return _values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }

        public static void SetInt(string key, int value) { _values[key] = value; }

        public static string GetString(string key) { return GetString(key, string.Empty); }

        public static string GetString(string key, string defaultValue) { return _values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }

        public static void SetString(string key, string value) { _values[key] = value; }

        // One setting a line: key, type and value separated by tabs.
        public static void Save()
        {
            if (FilePath == null) return;
            File.WriteAllLines(FilePath, _values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p =>
                p.Key + "\t" + (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" +
                Convert.ToString(p.Value, CultureInfo.InvariantCulture).Replace("\n", " ")));
        }

        internal static void Load(string path)
        {
            FilePath = path;
            _values.Clear();
            if (path == null || !File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3) continue;
                string text = string.Join("\t", parts.Skip(2));
                if (parts[1] == "int") _values[parts[0]] = int.Parse(text, CultureInfo.InvariantCulture);
                else if (parts[1] == "float") _values[parts[0]] = float.Parse(text, CultureInfo.InvariantCulture);
                else _values[parts[0]] = text;
            }
        }

        internal static IEnumerable<KeyValuePair<string, object>> All() { return _values.OrderBy(p => p.Key, StringComparer.Ordinal); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        // The prefab the host registered at that path, or null.
        public static Object Load(string path) { return Assets.TryGetValue(path, out Object asset) ? asset : null; }
    }
}
