// Stand-in for Unity's settings and services (UnityEngine): PlayerPrefs kept in a file, Application,
// SystemInfo, Screen, QualitySettings, RenderSettings, Cursor, LayerMask and tags, Debug, Resources,
// and the reader of the ProjectSettings/*.asset files copied beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ProjectSettings
    {
        // The "key: value" lines of one of Unity's YAML settings files, in order.
        internal static IEnumerable<(string, string)> Read(string file)
        {
            foreach (var raw in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", file)))
            {
                var line = raw.Trim();
                bool item = line == "-" || line.StartsWith("- ");
                if (item) line = line.Substring(1).Trim();
                int colon = line.IndexOf(": ");
                // A list item without a key is a plain value, such as a tag or a layer name.
                if (item && colon < 0) yield return ("-", line);
                else if (colon > 0) yield return (line.Substring(0, colon), line.Substring(colon + 2).Trim());
                else if (line.EndsWith(":")) yield return (line.TrimEnd(':'), "");
            }
        }
    }

    internal static class TagManager
    {
        static readonly string[] builtIn = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        static List<string> tags, layers;

        static void Load()
        {
            if (tags != null) return;
            tags = new List<string>(builtIn);
            layers = new List<string>();
            string section = "";
            foreach (var (key, value) in ProjectSettings.Read("TagManager.asset"))
            {
                if (key != "-") { section = key; continue; }
                if (section == "tags") tags.Add(value);
                if (section == "layers") layers.Add(value);
            }
        }

        internal static void CheckTag(string tag)
        {
            Load();
            if (!tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }
        internal static int Layer(string name) { Load(); return name == "" ? -1 : layers.IndexOf(name); }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => TagManager.Layer(name);
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        // The file's path comes from the UNITY_PLAYERPREFS setting, else playerprefs.json here.
        static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is string p && p != "" ? p : "playerprefs.json";

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var e in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                        prefs[e.Key] = e.Value.ValueKind == JsonValueKind.String ? e.Value.GetString()
                            : e.Value.TryGetInt32(out int i) && !e.Value.GetRawText().Contains('.') ? i : (object)e.Value.GetSingle();
                return prefs;
            }
        }

        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() { prefs = new Dictionary<string, object>(); if (File.Exists(FilePath)) File.Delete(FilePath); }

        public static void Save()
        {
            // Floats keep a decimal point so they read back as floats.
            var json = new StringBuilder("{");
            foreach (var e in Prefs)
            {
                if (json.Length > 1) json.Append(',');
                json.Append(JsonSerializer.Serialize(e.Key)).Append(':');
                json.Append(e.Value is float f ? (float.IsFinite(f) ? f.ToString("0.0#######", System.Globalization.CultureInfo.InvariantCulture) : "0.0") : JsonSerializer.Serialize(e.Value));
            }
            File.WriteAllText(FilePath, json.Append('}').ToString());
        }

        // Host's, not Unity's: forgets what is in memory, so the next read loads the file as a new run would.
        public static void Reload() { prefs = null; }
    }

    public static class Application
    {
        internal static bool quitRequested;
        static string versionValue;
        public static string version => versionValue ??= ProjectSettings.Read("ProjectSettings.asset").First(e => e.Item1 == "bundleVersion").Item2;
        /// <summary>
        /// Gives the working directory, unlike Unity, whose player returns the game's data folder.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
        public static bool isEditor => false;

        public static void Quit()
        {
            if (quitRequested) return;
            Engine.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            quitRequested = true;
        }

        /// <summary>
        /// Prints the redirected address instead of opening it, unlike Unity, which opens it in the
        /// default browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + Networking.WebRedirect.Apply(url));
    }

    public static class SystemInfo
    {
        static string id;
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id != null) return id;
                string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id") : Environment.MachineName;
                return id = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
            }
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution { public int width, height; }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// A fixed 1920 by 1080, unlike Unity, which reports the display's actual resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        static (int, int, FullScreenMode)? pending;
        // As in Unity, the change takes effect when the frame ends.
        public static void SetResolution(int w, int h, FullScreenMode mode) => pending = (w, h, mode);

        internal static void EndFrame()
        {
            if (pending is (int w, int h, FullScreenMode mode)) { width = w; height = h; fullScreenMode = mode; }
            pending = null;
        }

        // A new run starts in its window.
        internal static void Reset() { width = 1280; height = 720; fullScreenMode = FullScreenMode.Windowed; pending = null; }
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static int vSyncCount { get; set; }
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; }
        public static Color fogColor { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Resources
    {
        // Every object of the type in the scene, inactive ones included.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            // Only scene objects are searched, unlike Unity, which also returns loaded assets such
            // as materials and prefabs that are not in any scene.
            var found = new List<Object>();
            foreach (var g in Engine.Objects())
            {
                if (type.IsInstanceOfType(g)) found.Add(g);
                found.AddRange(g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            }
            return found.ToArray();
        }
    }
}
