// Stand-in for UnityEngine's runtime services: Time (simulated), Debug, Application, PlayerPrefs (a file under
// persistentDataPath), Resources (files under the game's Resources folders; art is a blank placeholder), Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float levelStart;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = Engine.FrameTime;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => time - levelStart;
        /// <summary>
        /// Returns the simulated game clock moved on by Advance, unlike Unity, where it is
        /// wall-clock time that runs regardless of frames.
        /// </summary>
        public static float realtimeSinceStartup => time;
        internal static void Advance(float dt) { deltaTime = dt; time += dt; frameCount++; }
        internal static void LevelLoaded() => levelStart = time;
        internal static void Reset() { time = 0; levelStart = 0; frameCount = 0; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text, string stack)
        {
            Engine.Log((type == LogType.Log ? "" : "[" + type + "] ") + text);
            Application.Raise(text, stack, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace ?? "");
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string condition, string stack, LogType type) => logMessageReceived?.Invoke(condition, stack, type);

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "baloot-data");
        public static string dataPath => AppContext.BaseDirectory;
        public static string version => "1.0.0";
        /// <summary>
        /// Only logs the URL; nothing is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log("[Application] open URL: " + url);
        public static void Quit()
        {
            Engine.Log("[Application] quit");
            Engine.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
        }
    }

    public class PlayerPrefsException : Exception { public PlayerPrefsException(string message) : base(message) { } }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Load()
        {
            values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath));
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                string kind = p.Value.GetProperty("t").GetString();
                JsonElement v = p.Value.GetProperty("v");
                values[p.Name] = kind == "i" ? v.GetInt32() : (object)v.GetString();
            }
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using var stream = File.Create(FilePath);
            using var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true });
            w.WriteStartObject();
            foreach (var kv in values)
            {
                w.WriteStartObject(kv.Key);
                if (kv.Value is int i) { w.WriteString("t", "i"); w.WriteNumber("v", i); }
                else { w.WriteString("t", "s"); w.WriteString("v", (string)kv.Value); }
                w.WriteEndObject();
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Writes the whole file on every set, unlike Unity, which holds changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue ?? "";
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    public static class Resources
    {
        static Dictionary<string, string> files;
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        internal static void ClearCache() { prefabs.Clear(); }

        // name without extension (relative to its Resources folder, '/' separated) -> file
        static Dictionary<string, string> Files()
        {
            if (files != null) return files;
            files = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (string dir in Directory.GetDirectories(AppContext.BaseDirectory, "Resources", SearchOption.AllDirectories))
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
                    string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    if (!files.ContainsKey(key)) files[key] = file;
                }
            return files;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            // Sprites, textures and audio clips are made up for any path, so these loads never
            // give null, unlike Unity, which returns null for a missing asset.
            if (type == typeof(Sprite)) return Sprite.Placeholder(path);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = path };
            if (type == typeof(AudioClip)) return new AudioClip { name = path };
            if (Files().TryGetValue(path, out string file) && (type == typeof(TextAsset) || type == typeof(Object)))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
            if (type == typeof(TextAsset)) return null;
            // Untyped, neither a file here nor a prefab: missing art that the game loads untyped, its sounds.
            return (Object)Prefab(path) ?? (type == typeof(Object) ? new AudioClip { name = path } : null);
        }

        // A prefab named like one of the game's MonoBehaviours carries that component.
        static GameObject Prefab(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject cached) && cached != null) return cached;
            string typeName = path.Split('/').Last();
            Type t = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Engine).Assembly)
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                .FirstOrDefault(x => x.Name == typeName && typeof(MonoBehaviour).IsAssignableFrom(x));
            if (t == null) return null;
            GameObject go = new GameObject(typeName);
            Engine.MakePrefab(go);
            Engine.Fill(go.AddComponent(t));
            return prefabs[path] = go;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size, unlike Unity, which reports the real window or display size;
        /// RectTransform.rect uses it for root objects.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string deviceModel => "Desktop";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        /// <summary>
        /// Every Java call here does nothing and returns default, unlike Unity on Android, which
        /// calls into the Java class.
        /// </summary>
        public T Call<T>(string method, params object[] args) => default;
        public void Call(string method, params object[] args) { }
        public T GetStatic<T>(string field) => default;
        public T CallStatic<T>(string method, params object[] args) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
